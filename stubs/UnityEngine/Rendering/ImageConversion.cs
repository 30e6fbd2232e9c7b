// Stand-in for UnityEngine.ImageConversion: PNG/JPEG loading by header (size and bytes kept) and PNG encoding of a texture's pixels.
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// LoadImage reads the size from a PNG or JPEG header and keeps the encoded bytes; the pixels
    /// are not decoded. EncodeToPNG gives back the kept PNG bytes while the pixels are untouched,
    /// and otherwise writes the pixels as an 8-bit RGBA PNG.
    /// </summary>
    public static class ImageConversion
    {
        private static uint[] _crcTable;

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int width, height;
            if (data == null)
            {
                return false;
            }
            if (ReadPngSize(data, out width, out height))
            {
                tex.SetEncoded(data, width, height, TextureFormat.ARGB32);
                return true;
            }
            if (ReadJpegSize(data, out width, out height))
            {
                tex.SetEncoded(data, width, height, TextureFormat.RGB24);
                return true;
            }
            return false;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int width, height;
            byte[] kept = tex.EncodedBytes;
            // A PNG that was loaded comes back here as a byte-for-byte copy of the loaded file.
            // Unity always encodes the texture's current pixels, so its output can differ from the
            // input file.
            if (kept != null && ReadPngSize(kept, out width, out height))
            {
                return (byte[])kept.Clone();
            }
            width = tex.width;
            height = tex.height;
            Color32[] pixels = tex.GetPixels32();
            var raw = new MemoryStream();
            using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 4];
                // PNG rows run top to bottom, the texture's bottom to top.
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        int o = 1 + x * 4;
                        row[o] = c.r;
                        row[o + 1] = c.g;
                        row[o + 2] = c.b;
                        row[o + 3] = c.a;
                    }
                    zlib.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            // Colour type 6 is 8-bit RGBA in the PNG standard, and this stub writes it for every
            // texture. Unity writes no alpha channel for an RGB24 texture.
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static bool ReadPngSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G'
                || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
            {
                return false;
            }
            width = ReadBigEndian(data, 16, 4);
            height = ReadBigEndian(data, 20, 4);
            return width > 0 && height > 0;
        }

        /// <summary>
        /// Walks the JPEG segments up to the first start-of-frame marker, which holds the size.
        /// </summary>
        private static bool ReadJpegSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            int i = 2;
            while (i + 3 < data.Length)
            {
                if (data[i] != 0xFF)
                {
                    return false;
                }
                byte marker = data[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                {
                    i += 2;
                    continue;
                }
                int length = ReadBigEndian(data, i + 2, 2);
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame && i + 8 < data.Length)
                {
                    height = ReadBigEndian(data, i + 5, 2);
                    width = ReadBigEndian(data, i + 7, 2);
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }

        private static int ReadBigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        private static void WriteBigEndian(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream stream, string type, byte[] body)
        {
            var bytes = new byte[12 + body.Length];
            WriteBigEndian(bytes, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++)
            {
                bytes[4 + i] = (byte)type[i];
            }
            body.CopyTo(bytes, 8);
            WriteBigEndian(bytes, 8 + body.Length, Crc32(bytes, 4, 4 + body.Length));
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The CRC-32 of the bytes, as PNG chunks and the engine's name hashes use it.
        /// </summary>
        internal static uint Crc32(byte[] data, int offset, int count)
        {
            if (_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                _crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++)
            {
                crc = _crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
