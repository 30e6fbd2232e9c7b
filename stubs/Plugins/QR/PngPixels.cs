// Stand-in for the QR-code scanner asset's frame reading: the grey levels of a PNG frame for decoding (8-bit grey, grey+alpha, RGB and RGBA, not interlaced).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

internal static class PngPixels
{
    /// <summary>
    /// Decodes a PNG into one grey byte a pixel, top row first, with transparent pixels shown
    /// on white. Returns null for anything else than the formats named above.
    /// </summary>
    public static byte[] ReadGrey(byte[] png, out int width, out int height)
    {
        width = height = 0;
        if (png == null || png.Length < 33 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G')
        {
            return null;
        }

        int bitDepth = 0, colorType = 0, interlace = 0;
        var idat = new MemoryStream();
        for (int pos = 8; pos + 8 <= png.Length;)
        {
            int length = ReadInt(png, pos);
            string type = Encoding.ASCII.GetString(png, pos + 4, 4);
            int data = pos + 8;
            if (length < 0 || data + length > png.Length)
            {
                return null;
            }
            if (type == "IHDR")
            {
                width = ReadInt(png, data);
                height = ReadInt(png, data + 4);
                bitDepth = png[data + 8];
                colorType = png[data + 9];
                interlace = png[data + 12];
            }
            else if (type == "IDAT")
            {
                idat.Write(png, data, length);
            }
            else if (type == "IEND")
            {
                break;
            }
            pos = data + length + 4;
        }

        int channels = colorType == 0 ? 1 : colorType == 4 ? 2 : colorType == 2 ? 3 : colorType == 6 ? 4 : 0;
        if (bitDepth != 8 || channels == 0 || interlace != 0 || width <= 0 || height <= 0)
        {
            return null;
        }

        int stride = width * channels;
        var raw = new byte[(stride + 1) * height];
        idat.Position = 0;
        using (var zlib = new ZLibStream(idat, CompressionMode.Decompress))
        {
            int read, total = 0;
            while (total < raw.Length && (read = zlib.Read(raw, total, raw.Length - total)) > 0)
            {
                total += read;
            }
        }

        var grey = new byte[width * height];
        var previous = new byte[stride];
        var row = new byte[stride];
        for (int y = 0; y < height; y++)
        {
            int filter = raw[y * (stride + 1)];
            Buffer.BlockCopy(raw, y * (stride + 1) + 1, row, 0, stride);
            for (int i = 0; i < stride; i++)
            {
                int left = i >= channels ? row[i - channels] : 0;
                int up = previous[i];
                int upLeft = i >= channels ? previous[i - channels] : 0;
                int add = filter == 1 ? left : filter == 2 ? up : filter == 3 ? (left + up) / 2 :
                    filter == 4 ? Paeth(left, up, upLeft) : 0;
                row[i] = (byte)(row[i] + add);
            }
            for (int x = 0; x < width; x++)
            {
                int o = x * channels;
                int value = channels >= 3 ? (row[o] * 299 + row[o + 1] * 587 + row[o + 2] * 114) / 1000 : row[o];
                int alpha = channels == 2 ? row[o + 1] : channels == 4 ? row[o + 3] : 255;
                grey[y * width + x] = (byte)((value * alpha + 255 * (255 - alpha)) / 255);
            }
            var swap = previous;
            previous = row;
            row = swap;
        }
        return grey;
    }

    private static int Paeth(int a, int b, int c)
    {
        int p = a + b - c;
        int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
    }

    private static int ReadInt(byte[] bytes, int offset)
    {
        return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
    }
}
