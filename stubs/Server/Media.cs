// Local stand-in for the remote building API (Solsatra), the weather service, the FCM backoffice and the media host, which can't be had here: the media host (advice images and pages, advice videos, mascot clips), tiny files generated for the names the data file gives.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace Telnorex.Server
{
    public static class Media
    {
        /// <summary>
        /// The file at <c>media/{folder}/{name}</c> when the data names it (advices: image or media;
        /// animations: clip name), else null. Returns its bytes and content type.
        /// </summary>
        public static (byte[] Bytes, string ContentType)? Find(ServerData data, string path)
        {
            var parts = (path ?? string.Empty).Trim('/').Split('/');
            if (parts.Length != 2) return null;
            var folder = parts[0];
            var name = Uri.UnescapeDataString(parts[1]);
            if (folder == "advices")
            {
                foreach (var advice in (data.Advices ?? new System.Collections.Generic.List<AdviceCategoryData>()).SelectMany(c => c.Advices ?? new System.Collections.Generic.List<AdviceData>()))
                {
                    if (advice.Image == name || advice.Media == name) return Make(name, advice.Title, advice.Description);
                }
            }
            else if (folder == "animations")
            {
                var animation = (data.Animations ?? new System.Collections.Generic.List<AnimationData>()).FirstOrDefault(a => a.Name == name);
                if (animation != null) return Make(name, animation.Title, animation.Type);
            }
            return null;
        }

        private static (byte[], string) Make(string name, string title, string text)
        {
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".png":
                    return (Png(name), "image/png");
                case ".mp4":
                    return (Mp4(name), "video/mp4");
                case ".html":
                case ".htm":
                    return (Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1><p>{WebUtility.HtmlEncode(text)}</p></body></html>"), "text/html; charset=utf-8");
                default:
                    return (Encoding.UTF8.GetBytes($"{title}\n{text}\n"), "text/plain; charset=utf-8");
            }
        }

        /// <summary>A 4×4 PNG of one colour taken from the name.</summary>
        public static byte[] Png(string name)
        {
            var hash = name.Aggregate(17u, (h, ch) => h * 31 + ch);
            byte r = (byte)(hash >> 16), g = (byte)(hash >> 8), b = (byte)hash;
            const int size = 4;
            var raw = new MemoryStream();
            for (var y = 0; y < size; y++)
            {
                raw.WriteByte(0);
                for (var x = 0; x < size; x++) { raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b); }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, size);
            BigEndian(ihdr, 4, size);
            ihdr[8] = 8; // bit depth
            ihdr[9] = 2; // truecolour
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        /// <summary>A minimal ISO media file (ftyp box, a free box naming the clip, then a moov box
        /// whose headers give a 4-second 1280x720 clip: mvhd with the duration, tkhd with the size).</summary>
        public static byte[] Mp4(string name)
        {
            var ms = new MemoryStream();
            var ftyp = Encoding.ASCII.GetBytes("isom\0\0\u0002\0isomiso2mp41");
            Box(ms, "ftyp", ftyp);
            Box(ms, "free", Encoding.UTF8.GetBytes(name));
            var mvhd = new byte[100];
            BigEndian(mvhd, 12, 1000); // timescale: milliseconds
            BigEndian(mvhd, 16, 4000); // duration
            var tkhd = new byte[84];
            BigEndian(tkhd, 76, 1280u << 16); // width, 16.16 fixed point
            BigEndian(tkhd, 80, 720u << 16); // height
            var trak = new MemoryStream();
            Box(trak, "tkhd", tkhd);
            var moov = new MemoryStream();
            Box(moov, "mvhd", mvhd);
            Box(moov, "trak", trak.ToArray());
            Box(ms, "moov", moov.ToArray());
            return ms.ToArray();
        }

        private static void Box(Stream s, string type, byte[] payload)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)(payload.Length + 8));
            Encoding.ASCII.GetBytes(type).CopyTo(head, 4);
            s.Write(head);
            s.Write(payload);
        }

        private static void Chunk(Stream s, string type, byte[] payload)
        {
            var len = new byte[4];
            BigEndian(len, 0, (uint)payload.Length);
            s.Write(len);
            var typeAndData = Encoding.ASCII.GetBytes(type).Concat(payload).ToArray();
            s.Write(typeAndData);
            var crc = new byte[4];
            BigEndian(crc, 0, Crc32(typeAndData));
            s.Write(crc);
        }

        private static void BigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
