using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.NetworkPacket;

namespace QuateVia.connection
{
    /// <summary>
    /// A request to a server: a command and its typed parameters in the order they are added.
    /// The auth token, when the command needs one, is always parameter 0 (Send replaces it with
    /// SetParameter after a token renewal). GetPacket writes it in the format of
    /// GraphoPacketFormat; Read parses such bytes back, as the stand-in server does.
    /// </summary>
    public class GraphoRequestPacket
    {
        private readonly GraphoServerCommands command;
        private readonly List<GraphoPacketValue> parameters = new List<GraphoPacketValue>();

        /// <summary>
        /// The protocol version of the last GetPacket call, or of the bytes read.
        /// </summary>
        public int protocolVersion;

        public GraphoRequestPacket(GraphoServerCommands command)
        {
            this.command = command;
        }

        public GraphoServerCommands GetCommand()
        {
            return command;
        }

        public void AddParameter(string value) { parameters.Add(new GraphoPacketValue(GraphoPacketFormat.TAG_STRING, value)); }
        public void AddParameter(int value) { parameters.Add(new GraphoPacketValue(GraphoPacketFormat.TAG_INT, value)); }
        public void AddParameter(long value) { parameters.Add(new GraphoPacketValue(GraphoPacketFormat.TAG_LONG, value)); }
        public void AddParameter(bool value) { parameters.Add(new GraphoPacketValue(GraphoPacketFormat.TAG_BOOL, value)); }
        public void AddParameter(byte value) { parameters.Add(new GraphoPacketValue(GraphoPacketFormat.TAG_BYTE, value)); }
        public void AddParameter(byte[] value) { parameters.Add(new GraphoPacketValue(GraphoPacketFormat.TAG_BYTES, value)); }
        public void AddParameter(DateTime value) { parameters.Add(new GraphoPacketValue(GraphoPacketFormat.TAG_DATETIME, value)); }

        /// <summary>
        /// Replaces the string parameter at the index (the auth token at 0 after a renewal).
        /// </summary>
        public void SetParameter(int index, string value)
        {
            parameters[index] = new GraphoPacketValue(GraphoPacketFormat.TAG_STRING, value);
        }

        public byte[] GetPacket(int protocolVersion)
        {
            this.protocolVersion = protocolVersion;
            using (MemoryStream s = new MemoryStream())
            {
                GraphoPacketFormat.WriteHeader(s, protocolVersion);
                GraphoPacketFormat.WriteInt(s, (int)command);
                GraphoPacketFormat.WriteValues(s, parameters);
                return s.ToArray();
            }
        }

        public int ParameterCount
        {
            get { return parameters.Count; }
        }

        /// <summary>
        /// The parameter at the index as T (see GraphoPacketFormat.Convert).
        /// </summary>
        public T GetParameter<T>(int index)
        {
            return GraphoPacketFormat.Convert<T>(parameters[index]);
        }

        /// <summary>
        /// True when the parameter at the index was written as a string; lets a reader tell the
        /// packet shapes with and without an optional string apart.
        /// </summary>
        public bool IsStringParameter(int index)
        {
            return index < parameters.Count && parameters[index].tag == GraphoPacketFormat.TAG_STRING;
        }

        /// <summary>
        /// Parses the bytes of GetPacket. Throws InvalidDataException on a malformed packet.
        /// </summary>
        public static GraphoRequestPacket Read(byte[] bytes)
        {
            using (MemoryStream s = new MemoryStream(bytes, false))
            {
                int version = GraphoPacketFormat.ReadHeader(s);
                GraphoRequestPacket packet = new GraphoRequestPacket((GraphoServerCommands)GraphoPacketFormat.ReadInt(s));
                packet.protocolVersion = version;
                packet.parameters.AddRange(GraphoPacketFormat.ReadValues(s));
                return packet;
            }
        }
    }
}
