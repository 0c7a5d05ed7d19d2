// Stand-in for the game engine's texture types (UnityEngine); written for this project's scripts, draws nothing.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32, RGBA32 }

    public enum FilterMode { Bilinear }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum RenderTextureFormat { ARGB32 }

    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    /// <summary>Base of the texture types: a size in pixels plus sampling settings.</summary>
    public class Texture : Object
    {
        protected Texture()
        {
        }

        public virtual int width => 0;
        public virtual int height => 0;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    /// <summary>
    /// A CPU-side image: pixels are kept as colours, row 0 at the bottom. Can be saved to and loaded
    /// from PNG (8-bit RGBA / RGB, non-interlaced).
    /// </summary>
    public class Texture2D : Texture
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        private int w;
        private int h;
        private Color[] pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>A new texture filled with opaque white; format and mipmap are accepted and ignored.</summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color[w * h];
            Array.Fill(pixels, Color.white);
        }

        public override int width => w;
        public override int height => h;

        /// <summary>The pixel at (x, y), coordinates clamped into the texture; y = 0 is the bottom row.</summary>
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0)
            {
                return Color.clear;
            }
            return pixels[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];
        }

        /// <summary>Sets the pixel at (x, y); coordinates outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h)
            {
                pixels[y * w + x] = color;
            }
        }

        /// <summary>Uploads to the GPU in the engine; nothing to do here.</summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Copies the source rectangle (bottom-left origin) of <see cref="RenderTexture.active"/> into this
        /// texture with its corner at (destX, destY), clipped to both textures. Does nothing when no render
        /// texture is active.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            if (src == null)
            {
                return;
            }
            int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int j = 0; j < sh; j++)
            {
                for (int i = 0; i < sw; i++)
                {
                    int fx = sx + i, fy = sy + j, tx = destX + i, ty = destY + j;
                    if (fx >= 0 && fy >= 0 && fx < src.width && fy < src.height && tx >= 0 && ty >= 0 && tx < w && ty < h)
                    {
                        pixels[ty * w + tx] = src.pixels[fy * src.width + fx];
                    }
                }
            }
        }

        /// <summary>The texture as an 8-bit RGBA PNG file.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[h * (1 + w * 4)];
            int p = 0;
            for (int y = h - 1; y >= 0; y--) // PNG rows run top-down
            {
                raw[p++] = 0; // filter type None
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    raw[p++] = ToByte(c.r);
                    raw[p++] = ToByte(c.g);
                    raw[p++] = ToByte(c.b);
                    raw[p++] = ToByte(c.a);
                }
            }
            var header = new byte[13]; // width, height, bit depth 8, colour type 6, compression/filter/interlace 0
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;
            header[9] = 6;
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                z.Write(raw);
            }
            var png = new MemoryStream();
            png.Write(PngSignature);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        /// <summary>
        /// Replaces the contents (and size) with a decoded PNG: 8-bit RGBA or RGB, non-interlaced. Returns false,
        /// leaving the texture unchanged, for anything else.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(PngSignature))
            {
                return false;
            }
            int pw = 0, ph = 0, channels = 0;
            bool ended = false;
            var idat = new MemoryStream();
            for (int pos = 8; !ended; )
            {
                if (pos + 12 > data.Length)
                {
                    return false;
                }
                int len = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos));
                if (len < 0 || pos + 12L + len > data.Length
                    || BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(pos + 8 + len)) != Crc32(data.AsSpan(pos + 4, 4 + len)))
                {
                    return false;
                }
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                ReadOnlySpan<byte> body = data.AsSpan(pos + 8, len);
                if (type == "IHDR")
                {
                    if (len != 13 || body[8] != 8 || body[10] != 0 || body[11] != 0 || body[12] != 0)
                    {
                        return false;
                    }
                    pw = BinaryPrimitives.ReadInt32BigEndian(body);
                    ph = BinaryPrimitives.ReadInt32BigEndian(body.Slice(4));
                    channels = body[9] == 6 ? 4 : body[9] == 2 ? 3 : 0;
                }
                else if (type == "IDAT")
                {
                    idat.Write(body);
                }
                ended = type == "IEND";
                pos += 12 + len;
            }
            int stride = pw * channels;
            long size = (long)ph * (stride + 1L);
            if (channels == 0 || pw <= 0 || ph <= 0 || size > int.MaxValue)
            {
                return false;
            }
            var raw = new byte[size];
            try
            {
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    z.ReadExactly(raw);
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException)
            {
                return false;
            }
            // Undo the per-row filters in place: a = left, b = above, c = above-left (same channel).
            for (int r = 0; r < ph; r++)
            {
                int row = r * (stride + 1) + 1, above = row - stride - 1;
                int filter = raw[row - 1];
                if (filter > 4)
                {
                    return false;
                }
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? raw[row + i - channels] : 0;
                    int b = r > 0 ? raw[above + i] : 0;
                    int c = r > 0 && i >= channels ? raw[above + i - channels] : 0;
                    int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                    int predictor = filter switch
                    {
                        0 => 0,
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        _ => pa <= pb && pa <= pc ? a : pb <= pc ? b : c, // Paeth
                    };
                    raw[row + i] = (byte)(raw[row + i] + predictor);
                }
            }
            w = pw;
            h = ph;
            pixels = new Color[pw * ph];
            for (int r = 0; r < ph; r++)
            {
                for (int x = 0; x < pw; x++)
                {
                    int o = r * (stride + 1) + 1 + x * channels;
                    pixels[(ph - 1 - r) * pw + x] = new Color(raw[o] / 255f, raw[o + 1] / 255f, raw[o + 2] / 255f,
                        channels == 4 ? raw[o + 3] / 255f : 1f);
                }
            }
            return true;
        }

        private static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);

        /// <summary>Writes length, type, data and the CRC-32 of type + data.</summary>
        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            data.CopyTo(buf, 8);
            BinaryPrimitives.WriteUInt32BigEndian(buf.AsSpan(8 + data.Length), Crc32(buf.AsSpan(4, 4 + data.Length)));
            s.Write(buf);
        }

        /// <summary>The CRC-32 (polynomial 0xEDB88320) that PNG chunks carry, computed bit by bit.</summary>
        private static uint Crc32(ReadOnlySpan<byte> bytes)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }

    /// <summary>
    /// A GPU render target in the engine. Here it only holds a pixel buffer (all clear) that nothing draws
    /// into, for <see cref="Texture2D.ReadPixels"/> to read.
    /// </summary>
    public class RenderTexture : Texture
    {
        private readonly int w;
        private readonly int h;

        /// <summary>width * height pixels, row 0 at the bottom; default(Color) is clear.</summary>
        internal readonly Color[] pixels;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color[w * h];
        }

        public override int width => w;
        public override int height => h;
        public bool isPowerOfTwo { get; set; }
        public int anisoLevel { get; set; }
        public bool generateMips { get; set; }
        public bool useMipMap { get; set; }

        /// <summary>The render target that <see cref="Texture2D.ReadPixels"/> copies from.</summary>
        public static RenderTexture active { get; set; }
    }
}
