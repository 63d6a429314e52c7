using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.files
{
    /// <summary>
    /// How a file is written: CreateDirs makes the missing folders of the path first, FlushToDisk
    /// waits until the operating system has put the bytes on the disk.
    /// </summary>
    [Flags]
    public enum FileFlags
    {
        None = 0,
        CreateDirs = 1,
        FlushToDisk = 2
    }

    /// <summary>
    /// Thrown when a write fails because the disk is full. handled is true when the
    /// DiskFullListener was told, so the caller only needs to log it.
    /// </summary>
    public class DiskFullException : IOException
    {
        public bool handled;

        public DiskFullException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Reading and writing the game's files. The "Auto" calls keep save data safe: the bytes go
    /// first to a .tmp file behind a small header (magic, length, CRC-32), which then replaces the
    /// file and leaves the old one as .bak; reading checks the header and falls back to the .bak
    /// copy when the file is damaged, and reads a file without the header as plain bytes. The
    /// "Raw" calls read and write the bytes as they are.
    /// </summary>
    public static class FileOperations
    {
        public const FileFlags DefaultFileFlags = FileFlags.CreateDirs;

        private static readonly byte[] AUTO_MAGIC = { (byte)'G', (byte)'S', (byte)'A', (byte)'V' };
        private const int AUTO_HEADER_SIZE = 12;

        /// <summary>
        /// Called (on the writing thread) every time a write fails because the disk is full.
        /// </summary>
        public static event Action DiskFullListener;

        public static void WriteBinaryFileAuto(byte[] data, FileInfo file, FileFlags flags)
        {
            string tmp = file.FullName + ".tmp";
            GuardDiskFull(file, tmp, () =>
            {
                PrepareDirectory(file, flags);
                using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write))
                {
                    var header = new byte[AUTO_HEADER_SIZE];
                    Array.Copy(AUTO_MAGIC, header, AUTO_MAGIC.Length);
                    BitConverter.GetBytes(data.Length).CopyTo(header, 4);
                    BitConverter.GetBytes(Crc32(data)).CopyTo(header, 8);
                    fs.Write(header, 0, header.Length);
                    fs.Write(data, 0, data.Length);
                    fs.Flush((flags & FileFlags.FlushToDisk) != 0);
                }
                if (File.Exists(file.FullName))
                {
                    File.Replace(tmp, file.FullName, file.FullName + ".bak");
                }
                else
                {
                    File.Move(tmp, file.FullName);
                }
            });
            file.Refresh();
        }

        /// <summary>
        /// The bytes saved with WriteBinaryFileAuto (or a plain file's bytes). A damaged file
        /// gives the bytes of its .bak copy; with no good copy an IOException is thrown.
        /// </summary>
        public static byte[] ReadBinaryFileBytesAuto(FileInfo file)
        {
            byte[] data;
            if (TryReadAuto(file.FullName, out data))
            {
                return data;
            }
            string bak = file.FullName + ".bak";
            if (TryReadAuto(bak, out data))
            {
                Debug.LogWarning("Damaged or missing file " + file.FullName + ", read its backup instead.");
                return data;
            }
            if (!File.Exists(file.FullName))
            {
                throw new FileNotFoundException("File not found", file.FullName);
            }
            throw new IOException("File " + file.FullName + " is damaged and has no good backup.");
        }

        private static bool TryReadAuto(string path, out byte[] data)
        {
            data = null;
            if (!File.Exists(path))
            {
                return false;
            }
            byte[] bytes = File.ReadAllBytes(path);
            bool hasHeader = bytes.Length >= AUTO_HEADER_SIZE;
            for (int i = 0; hasHeader && i < AUTO_MAGIC.Length; i++)
            {
                hasHeader = bytes[i] == AUTO_MAGIC[i];
            }
            if (!hasHeader)
            {
                data = bytes;
                return bytes.Length > 0;
            }
            int length = BitConverter.ToInt32(bytes, 4);
            if (length < 0 || length != bytes.Length - AUTO_HEADER_SIZE)
            {
                return false;
            }
            var payload = new byte[length];
            Array.Copy(bytes, AUTO_HEADER_SIZE, payload, 0, length);
            if (Crc32(payload) != BitConverter.ToUInt32(bytes, 8))
            {
                return false;
            }
            data = payload;
            return true;
        }

        public static void WriteBinaryFileRaw(FileInfo file, byte[] data, FileFlags flags)
        {
            GuardDiskFull(file, null, () =>
            {
                PrepareDirectory(file, flags);
                using (var fs = new FileStream(file.FullName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Flush((flags & FileFlags.FlushToDisk) != 0);
                }
            });
            file.Refresh();
        }

        public static byte[] ReadBinaryFileRaw(FileInfo file)
        {
            return File.ReadAllBytes(file.FullName);
        }

        /// <summary>
        /// Writes the text as UTF-8, making the missing folders first.
        /// </summary>
        public static void WriteTextFile(FileInfo file, string text)
        {
            WriteBinaryFileRaw(file, Encoding.UTF8.GetBytes(text ?? string.Empty), FileFlags.CreateDirs);
        }

        public static string ReadTextFile(FileInfo file)
        {
            return File.ReadAllText(file.FullName, Encoding.UTF8);
        }

        /// <summary>
        /// The lines of a text file, trimmed; blank lines are left out when skipEmptyLines is set.
        /// </summary>
        public static string[] ReadTextLines(FileInfo file, bool skipEmptyLines)
        {
            var lines = new System.Collections.Generic.List<string>();
            foreach (string line in File.ReadAllLines(file.FullName, Encoding.UTF8))
            {
                string trimmed = line.Trim();
                if (!skipEmptyLines || trimmed.Length > 0)
                {
                    lines.Add(trimmed);
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// A free name ending in ".bak" beside the path (path.bak, path.1.bak, ...) to move a file
        /// or folder aside to.
        /// </summary>
        public static string GetBakFileName(string path)
        {
            path = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string candidate = path + ".bak";
            for (int n = 1; File.Exists(candidate) || Directory.Exists(candidate); n++)
            {
                candidate = path + "." + n + ".bak";
            }
            return candidate;
        }

        /// <summary>
        /// Deletes everything inside the folder, and the folder itself when deleteRoot is set.
        /// Read-only files are deleted too.
        /// </summary>
        public static void DelTree(bool deleteRoot, DirectoryInfo dir)
        {
            dir.Refresh();
            if (!dir.Exists)
            {
                return;
            }
            foreach (FileInfo f in dir.GetFiles())
            {
                f.Attributes = FileAttributes.Normal;
                f.Delete();
            }
            foreach (DirectoryInfo sub in dir.GetDirectories())
            {
                DelTree(true, sub);
            }
            if (deleteRoot)
            {
                dir.Delete(false);
            }
            dir.Refresh();
        }

        private static void PrepareDirectory(FileInfo file, FileFlags flags)
        {
            if ((flags & FileFlags.CreateDirs) != 0 && file.Directory != null && !file.Directory.Exists)
            {
                file.Directory.Create();
            }
        }

        /// <summary>
        /// Runs a write; a full disk removes the half-written temp file, tells the
        /// DiskFullListener and ends in a DiskFullException.
        /// </summary>
        private static void GuardDiskFull(FileInfo file, string tmpPath, Action write)
        {
            try
            {
                write();
            }
            catch (IOException e) when (IsDiskFull(e))
            {
                try
                {
                    if (tmpPath != null && File.Exists(tmpPath)) File.Delete(tmpPath);
                }
                catch (Exception)
                {
                }
                Action listener = DiskFullListener;
                if (listener != null)
                {
                    listener();
                }
                throw new DiskFullException("Disk full while writing " + file.FullName, e) { handled = listener != null };
            }
        }

        /// <summary>
        /// ENOSPC (28) on Linux and macOS; ERROR_HANDLE_DISK_FULL (39) and ERROR_DISK_FULL (112)
        /// on Windows.
        /// </summary>
        private static bool IsDiskFull(IOException e)
        {
            if (e is DiskFullException) return false;
            if (e.HResult == 28) return true;
            uint h = (uint)e.HResult;
            return (h & 0xFFFF0000u) == 0x80070000u && ((h & 0xFFFF) == 39 || (h & 0xFFFF) == 112);
        }

        private static uint[] crcTable;

        private static uint Crc32(byte[] data)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[i] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }
    }
}
