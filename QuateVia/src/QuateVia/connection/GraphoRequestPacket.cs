using System.Collections.Generic;
using System.IO;
using QuateVia.NetworkPacket;

namespace QuateVia.connection
{
    /// <summary>
    /// A request to a server: a command and its typed parameters in the order they are added.
    /// The auth token, when the command needs one, is always parameter 0 (Send replaces it with
    /// SetParameter after a token renewal). GetPacket writes it in the format of
    /// GraphoPacketFormat.
    /// </summary>
    public partial class GraphoRequestPacket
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

        /// <summary>
        /// Adds a parameter: a string, int, long, bool, byte, byte array or DateTime (see
        /// GraphoPacketValue's conversions).
        /// </summary>
        public void AddParameter(GraphoPacketValue value)
        {
            parameters.Add(value);
        }

        /// <summary>
        /// Replaces the string parameter at the index (the auth token at 0 after a renewal).
        /// </summary>
        public void SetParameter(int index, string value)
        {
            parameters[index] = value;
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
    }
}
