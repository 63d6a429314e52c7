using System.IO;

namespace Assets.shared.Script.Graphotools
{
    /// <summary>
    /// Big-endian reads, for the servers' byte order.
    /// </summary>
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads four bytes, most significant first. Throws at the end of the stream.
        /// </summary>
        public static int ReadInt32BE(this BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            if (b.Length < 4)
                throw new EndOfStreamException();
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }
    }
}
