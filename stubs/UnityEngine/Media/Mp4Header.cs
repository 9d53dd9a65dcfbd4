// Engine stand-in: reads a video's length from its MP4 header (moov/mvhd timescale and duration, versions 0 and 1).
using System;
using System.IO;

namespace UnityEngine.Video
{
    internal static class Mp4Header
    {
        // Returns the length in seconds, or null when the stream has no readable moov/mvhd box.
        internal static double? Length(Stream stream)
        {
            long moov = Find(stream, 0, stream.Length, "moov");
            if (moov < 0) return null;
            long end = Math.Min(stream.Length, moov + BoxSize(stream, moov));
            long mvhd = Find(stream, moov + HeaderSize(stream, moov), end, "mvhd");
            if (mvhd < 0) return null;
            stream.Position = mvhd + HeaderSize(stream, mvhd);
            int version = stream.ReadByte();
            if (version < 0) return null;
            stream.Position += 3;
            ulong timescale, duration;
            if (version == 1) { Skip(stream, 16); timescale = Read(stream, 4); duration = Read(stream, 8); }
            else if (version == 0) { Skip(stream, 8); timescale = Read(stream, 4); duration = Read(stream, 4); }
            else return null;
            if (timescale == 0) return null;
            return duration / (double)timescale;
        }

        // Walks the boxes between start and end; returns the position of the first box of that type, or -1.
        static long Find(Stream stream, long start, long end, string type)
        {
            for (long at = start; at + 8 <= end;)
            {
                stream.Position = at + 4;
                var name = new byte[4];
                if (stream.Read(name, 0, 4) != 4) return -1;
                if (System.Text.Encoding.ASCII.GetString(name) == type) return at;
                long size = BoxSize(stream, at);
                if (size < 8) return -1;
                at += size;
            }
            return -1;
        }

        // Box size: 32-bit, 1 means a 64-bit size follows the type, 0 means "to the end of the file".
        static long BoxSize(Stream stream, long at)
        {
            stream.Position = at;
            ulong size = Read(stream, 4);
            if (size == 1) { stream.Position = at + 8; size = Read(stream, 8); }
            else if (size == 0) size = (ulong)(stream.Length - at);
            return size > long.MaxValue ? -1 : (long)size;
        }

        static long HeaderSize(Stream stream, long at) { stream.Position = at; return Read(stream, 4) == 1 ? 16 : 8; }

        static void Skip(Stream stream, int count) => stream.Position += count;

        static ulong Read(Stream stream, int count)
        {
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException("MP4 header is cut short");
                value = value << 8 | (uint)b;
            }
            return value;
        }
    }
}
