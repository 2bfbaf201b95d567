// Stand-in for Unity's ImageConversion: PNG bytes to and from a texture's texels (8-bit, non-interlaced PNG is decoded; JPEG gives its size only).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// <summary>
        /// markNonReadable is ignored in this stub, so the texels stay readable, unlike Unity,
        /// which drops the CPU copy when it is true.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null) return false;
            try
            {
                if (data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') return DecodePng(tex, data);
                if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8) return JpegSize(tex, data);
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException) { }
            return false;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.Pixels;
            var raw = new byte[h * (w * 4 + 1)];
            for (int row = 0; row < h; row++)
            {
                int o = row * (w * 4 + 1) + 1, y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    var c = px[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var ihdr = new byte[13];
            PutInt(ihdr, 0, w); PutInt(ihdr, 4, h);
            // The PNG is always written as 8-bit RGBA in this stub, whatever the texture's format,
            // unlike Unity, which leaves out the alpha channel for formats such as RGB24.
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(ms, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static bool DecodePng(Texture2D tex, byte[] d)
        {
            int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = GetInt(d, pos);
                string name = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int body = pos + 8;
                if (name == "IHDR") { w = GetInt(d, body); h = GetInt(d, body + 4); depth = d[body + 8]; type = d[body + 9]; interlace = d[body + 12]; }
                else if (name == "PLTE") palette = d.AsSpan(body, len).ToArray();
                else if (name == "tRNS") trns = d.AsSpan(body, len).ToArray();
                else if (name == "IDAT") idat.Write(d, body, len);
                else if (name == "IEND") break;
                pos = body + len + 4;
            }
            if (w <= 0 || h <= 0) return false;
            tex.Reinitialize(w, h);
            // Other bit depths and interlaced images keep the size with blank texels.
            if (depth != 8 || interlace != 0) return true;
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (type == 3 && palette == null)) return false;
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
            var data = raw.GetBuffer();
            int stride = w * channels;
            var prev = new byte[stride];
            var cur = new byte[stride];
            var px = tex.Pixels;
            for (int row = 0; row < h; row++)
            {
                int o = row * (stride + 1);
                int filter = data[o];
                Array.Copy(data, o + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p = filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                    cur[i] = (byte)(cur[i] + p);
                }
                int y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    int i = x * channels;
                    px[y * w + x] = type switch
                    {
                        0 => new Color32(cur[i], cur[i], cur[i], 255),
                        2 => new Color32(cur[i], cur[i + 1], cur[i + 2], 255),
                        3 => new Color32(palette[cur[i] * 3], palette[cur[i] * 3 + 1], palette[cur[i] * 3 + 2], trns != null && cur[i] < trns.Length ? trns[cur[i]] : (byte)255),
                        4 => new Color32(cur[i], cur[i], cur[i], cur[i + 1]),
                        _ => new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]),
                    };
                }
                (prev, cur) = (cur, prev);
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        // The frame size from the first start-of-frame marker.
        static bool JpegSize(Texture2D tex, byte[] d)
        {
            int pos = 2;
            while (pos + 9 < d.Length)
            {
                if (d[pos] != 0xFF) { pos++; continue; }
                int marker = d[pos + 1];
                int len = (d[pos + 2] << 8) | d[pos + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    tex.Reinitialize((d[pos + 7] << 8) | d[pos + 8], (d[pos + 5] << 8) | d[pos + 6]);
                    return true;
                }
                pos += 2 + len;
            }
            return false;
        }

        static int GetInt(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        static void PutInt(byte[] d, int i, int v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }

        static void Chunk(Stream s, string name, byte[] data)
        {
            var head = new byte[8];
            PutInt(head, 0, data.Length);
            System.Text.Encoding.ASCII.GetBytes(name, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            PutInt(c, 0, (int)crc);
            s.Write(c);
        }

        static uint[] s_crcTable;

        static uint Crc(uint crc, byte[] d, int start, int count)
        {
            if (s_crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_crcTable = t;
            }
            for (int i = start; i < start + count; i++) crc = s_crcTable[(crc ^ d[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
