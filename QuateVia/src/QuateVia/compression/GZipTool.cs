using System.IO;
using System.IO.Compression;

namespace QuateVia.compression
{
    /// <summary>
    /// Packs bytes into the gzip format (RFC 1952) and unpacks them, as the game server stores
    /// player progress and analysis data.
    /// </summary>
    public static class GZipTool
    {
        public static byte[] CompressGZip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The bytes packed in the gzip data; throws InvalidDataException for data that is not
        /// gzip.
        /// </summary>
        public static byte[] UncompressBytesGZip(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
