using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DataServer
{
    /// <summary>
    /// The wire format: each frame is a 4-byte big-endian length of the rest, a kind byte
    /// (1 request, 2 cancel, 3 reply), a 4-byte big-endian message id, and then for a request a
    /// 4-byte count of key/value pairs (each a length-prefixed UTF-8 key and a length-prefixed
    /// value) and for a reply the body. A reply carries its request's id.
    /// </summary>
    public static class Frames
    {
        public const byte REQUEST = 1;
        public const byte CANCEL = 2;
        public const byte REPLY = 3;

        /// <summary>Reads one frame; false at the end of the stream.</summary>
        public static bool Read(Stream stream, out byte kind, out int id, out byte[] rest)
        {
            kind = 0;
            id = 0;
            rest = null;
            byte[] header = ReadExactly(stream, 4);
            if (header == null)
                return false;
            int length = GetInt(header, 0);
            if (length < 5)
                return false;
            byte[] frame = ReadExactly(stream, length);
            if (frame == null)
                return false;
            kind = frame[0];
            id = GetInt(frame, 1);
            rest = new byte[length - 5];
            System.Buffer.BlockCopy(frame, 5, rest, 0, rest.Length);
            return true;
        }

        /// <summary>The key/value pairs of a request frame.</summary>
        public static Dictionary<string, byte[]> Fields(byte[] rest)
        {
            Dictionary<string, byte[]> fields = new Dictionary<string, byte[]>();
            int offset = 0;
            int count = GetInt(rest, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                int keyLength = GetInt(rest, offset);
                string key = Encoding.UTF8.GetString(rest, offset + 4, keyLength);
                offset += 4 + keyLength;
                int valueLength = GetInt(rest, offset);
                byte[] value = new byte[valueLength];
                System.Buffer.BlockCopy(rest, offset + 4, value, 0, valueLength);
                offset += 4 + valueLength;
                fields[key] = value;
            }
            return fields;
        }

        /// <summary>A reply frame for the id.</summary>
        public static byte[] Reply(int id, byte[] body)
        {
            byte[] frame = new byte[9 + body.Length];
            PutInt(frame, 0, 5 + body.Length);
            frame[4] = REPLY;
            PutInt(frame, 5, id);
            System.Buffer.BlockCopy(body, 0, frame, 9, body.Length);
            return frame;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0)
                    return null;
                done += read;
            }
            return buffer;
        }

        private static void PutInt(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }

        private static int GetInt(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }
}
