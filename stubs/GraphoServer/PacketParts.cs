// Stand-in for the game's servers, written for this project: the parts of the game's packet
// classes (compiled here by link) that only a server uses: reading a request from its bytes and
// writing a response, in the format of GraphoPacketFormat.
using System.IO;
using QuateVia.NetworkPacket;

namespace QuateVia.connection
{
    public partial class GraphoRequestPacket
    {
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

    public partial class GraphoResponsePacket
    {
        /// <summary>
        /// An empty response to write.
        /// </summary>
        public GraphoResponsePacket(GraphoServerCommands command, GraphoStatusCode serverResult)
        {
            this.command = command;
            this.serverResult = serverResult;
            IsValid = true;
        }

        /// <summary>
        /// Adds a parameter (see GraphoPacketValue's conversions).
        /// </summary>
        public void AddParameter(GraphoPacketValue value)
        {
            parameters.Add(value);
        }

        public byte[] GetPacket(int protocolVersion)
        {
            using (MemoryStream s = new MemoryStream())
            {
                GraphoPacketFormat.WriteHeader(s, protocolVersion);
                GraphoPacketFormat.WriteInt(s, (int)command);
                GraphoPacketFormat.WriteInt(s, (int)serverResult);
                GraphoPacketFormat.WriteValues(s, parameters);
                return s.ToArray();
            }
        }
    }
}
