using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.NetworkPacket;

namespace QuateVia.connection
{
    /// <summary>
    /// A server's answer: the command it answers, a status code and typed parameters read in
    /// order with GetNextParameter, built from the bytes that the server sent. Format:
    /// GraphoPacketFormat.
    /// </summary>
    public partial class GraphoResponsePacket
    {
        private readonly List<GraphoPacketValue> parameters = new List<GraphoPacketValue>();
        private int readIndex;
        private readonly GraphoServerCommands command;

        /// <summary>
        /// False when the bytes were not a packet, or answered another command.
        /// </summary>
        public bool IsValid { get; private set; }

        public GraphoStatusCode serverResult;

        public int protocolVersion;

        /// <summary>
        /// Parses a response to the given command.
        /// </summary>
        public GraphoResponsePacket(byte[] bytes, GraphoServerCommands command, int protocolVersion)
        {
            this.command = command;
            this.protocolVersion = protocolVersion;
            if (bytes == null)
                return;
            try
            {
                using (MemoryStream s = new MemoryStream(bytes, false))
                {
                    this.protocolVersion = GraphoPacketFormat.ReadHeader(s);
                    GraphoServerCommands answered = (GraphoServerCommands)GraphoPacketFormat.ReadInt(s);
                    serverResult = (GraphoStatusCode)GraphoPacketFormat.ReadInt(s);
                    parameters.AddRange(GraphoPacketFormat.ReadValues(s));
                    IsValid = answered == command;
                }
            }
            catch (Exception)
            {
                IsValid = false;
                parameters.Clear();
            }
        }

        public bool HasMoreParameters
        {
            get { return readIndex < parameters.Count; }
        }

        /// <summary>
        /// Reads the next parameter as T: the type it was written with, an enum from its number,
        /// or another number type. Throws when none is left.
        /// </summary>
        public T GetNextParameter<T>()
        {
            if (readIndex >= parameters.Count)
                throw new InvalidOperationException("No more parameters in response to " + command);
            return GraphoPacketFormat.Convert<T>(parameters[readIndex++]);
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 (the servers' time stamps) as a DateTime.
        /// </summary>
        public static DateTime ConvertJavaMilliSecondToDateTime(long milliSeconds)
        {
            return GraphoPacketFormat.FromJavaMilliSeconds(milliSeconds);
        }
    }
}
