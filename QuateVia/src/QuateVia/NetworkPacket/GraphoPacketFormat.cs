using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QuateVia.NetworkPacket
{
    /// <summary>
    /// One typed parameter of a packet: its type tag and its value (null for a null string or
    /// byte array).
    /// </summary>
    public struct GraphoPacketValue
    {
        public byte tag;
        public object value;

        public GraphoPacketValue(byte tag, object value)
        {
            this.tag = tag;
            this.value = value;
        }

        // A value of each type that a packet carries converts to a parameter with its tag.
        public static implicit operator GraphoPacketValue(string v) { return new GraphoPacketValue(GraphoPacketFormat.TAG_STRING, v); }
        public static implicit operator GraphoPacketValue(int v) { return new GraphoPacketValue(GraphoPacketFormat.TAG_INT, v); }
        public static implicit operator GraphoPacketValue(long v) { return new GraphoPacketValue(GraphoPacketFormat.TAG_LONG, v); }
        public static implicit operator GraphoPacketValue(bool v) { return new GraphoPacketValue(GraphoPacketFormat.TAG_BOOL, v); }
        public static implicit operator GraphoPacketValue(byte v) { return new GraphoPacketValue(GraphoPacketFormat.TAG_BYTE, v); }
        public static implicit operator GraphoPacketValue(byte[] v) { return new GraphoPacketValue(GraphoPacketFormat.TAG_BYTES, v); }
        public static implicit operator GraphoPacketValue(DateTime v) { return new GraphoPacketValue(GraphoPacketFormat.TAG_DATETIME, v); }
    }

    /// <summary>
    /// The binary format shared by the client's packets and the stand-in server. Everything is
    /// big-endian. A packet starts with the magic bytes 'G' 'P' and the protocol version (int32).
    /// A request then holds the command (int32) and the parameter count (int32); a response
    /// holds the command (int32), the status code (int32) and the parameter count (int32).
    /// Each parameter is a type tag byte and its value: a string or a byte array is an int32
    /// length (-1 for null) and its bytes (strings in UTF-8), a DateTime is an int64 of Java
    /// milliseconds since 1970-01-01 (ticks taken as they are, no time zone conversion).
    /// Depends on nothing but the BCL, so the stand-in server compiles this very file.
    /// </summary>
    public static class GraphoPacketFormat
    {
        public const byte MAGIC_0 = (byte)'G';
        public const byte MAGIC_1 = (byte)'P';

        public const byte TAG_STRING = 1;
        public const byte TAG_INT = 2;
        public const byte TAG_LONG = 3;
        public const byte TAG_BOOL = 4;
        public const byte TAG_BYTE = 5;
        public const byte TAG_BYTES = 6;
        public const byte TAG_DATETIME = 7;

        /// <summary>Ticks of 1970-01-01, the zero of Java time.</summary>
        public static readonly long EpochTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

        public static long ToJavaMilliSeconds(DateTime time)
        {
            return (time.Ticks - EpochTicks) / TimeSpan.TicksPerMillisecond;
        }

        public static DateTime FromJavaMilliSeconds(long milliSeconds)
        {
            return new DateTime(EpochTicks + milliSeconds * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        }

        public static void WriteInt(Stream s, int v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }

        public static void WriteLong(Stream s, long v)
        {
            WriteInt(s, (int)(v >> 32));
            WriteInt(s, (int)v);
        }

        public static int ReadInt(Stream s)
        {
            int v = 0;
            for (int i = 0; i < 4; i++)
            {
                int b = s.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                v = (v << 8) | b;
            }
            return v;
        }

        public static long ReadLong(Stream s)
        {
            long high = (uint)ReadInt(s);
            long low = (uint)ReadInt(s);
            return (high << 32) | low;
        }

        static byte ReadByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return (byte)b;
        }

        static byte[] ReadBytes(Stream s, int length)
        {
            if (length < 0 || length > s.Length - s.Position)
                throw new InvalidDataException("Bad length " + length);
            byte[] data = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = s.Read(data, read, length - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return data;
        }

        public static void WriteHeader(Stream s, int protocolVersion)
        {
            s.WriteByte(MAGIC_0);
            s.WriteByte(MAGIC_1);
            WriteInt(s, protocolVersion);
        }

        /// <summary>Reads the magic bytes and returns the protocol version.</summary>
        public static int ReadHeader(Stream s)
        {
            if (ReadByte(s) != MAGIC_0 || ReadByte(s) != MAGIC_1)
                throw new InvalidDataException("Not a packet");
            return ReadInt(s);
        }

        public static void WriteValues(Stream s, List<GraphoPacketValue> values)
        {
            WriteInt(s, values.Count);
            foreach (GraphoPacketValue v in values)
            {
                s.WriteByte(v.tag);
                switch (v.tag)
                {
                    case TAG_STRING:
                        WriteArray(s, v.value == null ? null : Encoding.UTF8.GetBytes((string)v.value));
                        break;
                    case TAG_BYTES:
                        WriteArray(s, (byte[])v.value);
                        break;
                    case TAG_INT:
                        WriteInt(s, (int)v.value);
                        break;
                    case TAG_LONG:
                        WriteLong(s, (long)v.value);
                        break;
                    case TAG_BOOL:
                        s.WriteByte((bool)v.value ? (byte)1 : (byte)0);
                        break;
                    case TAG_BYTE:
                        s.WriteByte((byte)v.value);
                        break;
                    case TAG_DATETIME:
                        WriteLong(s, ToJavaMilliSeconds((DateTime)v.value));
                        break;
                    default:
                        throw new InvalidDataException("Unknown tag " + v.tag);
                }
            }
        }

        static void WriteArray(Stream s, byte[] data)
        {
            if (data == null)
            {
                WriteInt(s, -1);
                return;
            }
            WriteInt(s, data.Length);
            s.Write(data, 0, data.Length);
        }

        public static List<GraphoPacketValue> ReadValues(Stream s)
        {
            int count = ReadInt(s);
            if (count < 0 || count > s.Length - s.Position)
                throw new InvalidDataException("Bad parameter count " + count);
            List<GraphoPacketValue> values = new List<GraphoPacketValue>(count);
            for (int i = 0; i < count; i++)
            {
                byte tag = ReadByte(s);
                object value;
                switch (tag)
                {
                    case TAG_STRING:
                    case TAG_BYTES:
                        int length = ReadInt(s);
                        byte[] data = length < 0 ? null : ReadBytes(s, length);
                        value = (tag == TAG_STRING && data != null) ? (object)Encoding.UTF8.GetString(data) : data;
                        break;
                    case TAG_INT:
                        value = ReadInt(s);
                        break;
                    case TAG_LONG:
                        value = ReadLong(s);
                        break;
                    case TAG_BOOL:
                        value = ReadByte(s) != 0;
                        break;
                    case TAG_BYTE:
                        value = ReadByte(s);
                        break;
                    case TAG_DATETIME:
                        value = FromJavaMilliSeconds(ReadLong(s));
                        break;
                    default:
                        throw new InvalidDataException("Unknown tag " + tag);
                }
                values.Add(new GraphoPacketValue(tag, value));
            }
            if (s.Position != s.Length)
                throw new InvalidDataException("Trailing bytes in packet");
            return values;
        }

        /// <summary>
        /// Converts a read value to the asked type: the same type as written, an enum from its
        /// number, or a number widened or narrowed to another number type. A null string or
        /// byte array gives default(T).
        /// </summary>
        public static T Convert<T>(GraphoPacketValue v)
        {
            if (v.value == null)
                return default(T);
            if (v.value is T)
                return (T)v.value;
            Type t = typeof(T);
            if (t.IsEnum)
                return (T)Enum.ToObject(t, System.Convert.ToInt64(v.value));
            if (v.value is DateTime && t == typeof(long))
                return (T)(object)ToJavaMilliSeconds((DateTime)v.value);
            if (t == typeof(DateTime) && (v.value is long))
                return (T)(object)FromJavaMilliSeconds((long)v.value);
            return (T)System.Convert.ChangeType(v.value, t);
        }
    }
}
