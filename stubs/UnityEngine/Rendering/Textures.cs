// Stand-in for UnityEngine (Unity engine core, ImageConversionModule): Texture2D with a real pixel array, raw data, a small PNG encoder/decoder; RenderTexture and Sprite as state.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, DefaultHDR = 9, R8 = 16 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
    }

    public class Texture2D : Texture
    {
        int w, h;
        Color[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            w = Math.Max(1, width); h = Math.Max(1, height); format = textureFormat;
            pixels = new Color[w * h];
        }

        public override int width { get => w; set => throw new InvalidOperationException("Texture2D width is set by Reinitialize"); }
        public override int height { get => h; set => throw new InvalidOperationException("Texture2D height is set by Reinitialize"); }

        bool EightBit => format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.RGB24 || format == TextureFormat.BGRA32 || format == TextureFormat.Alpha8 || format == TextureFormat.R8;

        // Stored values behave like the format: 8-bit formats clamp and round to 1/255 steps.
        Color Store(Color c)
        {
            if (!EightBit) return c;
            return new Color(Q(c.r), Q(c.g), Q(c.b), format == TextureFormat.RGB24 ? 1f : Q(c.a));
        }
        static float Q(float v) => Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;

        int Wrap(int v, int size)
        {
            if (v >= 0 && v < size) return v;
            if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
            return v < 0 ? 0 : size - 1;
        }

        public Color GetPixel(int x, int y) => pixels[Wrap(y, h) * w + Wrap(x, w)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = Store(color);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// The mip level is ignored and the full-size pixel array comes back; in Unity, a level
        /// above zero returns the smaller array for that mip.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int k = j * blockWidth + i;
                    if (k < colors.Length) SetPixel(x + i, y + j, colors[k]);
                }
        }

        public Color32[] GetPixels32()
        {
            var r = new Color32[pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = pixels[i];
            return r;
        }
        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = Store(colors[i]);
        }

        /// <summary>
        /// Apply does nothing because pixels are read straight from the array; in Unity it uploads
        /// the changes to the GPU, and passing true for makeNoLongerReadable makes later pixel
        /// reads throw, which this stub never does.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, false);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            w = Math.Max(1, width); h = Math.Max(1, height); this.format = format;
            pixels = new Color[w * h];
            return true;
        }
        public bool Resize(int width, int height) => Reinitialize(width, height);

        // Copies nothing (there is no frame buffer); the texture keeps its size and pixels.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        /// <summary>
        /// Every format besides RGB24, Alpha8 and R8 counts four bytes a pixel and is packed as
        /// 8-bit channels. Half, float, 16-bit and compressed formats therefore get a raw layout
        /// and size unlike Unity's. Raw data never holds mip levels here either, though Unity
        /// includes them when the texture has a mip chain.
        /// </summary>
        int BytesPerPixel => format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : 4;

        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel;
            var data = new byte[pixels.Length * bpp];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.Alpha8: data[o] = c.a; break;
                    case TextureFormat.R8: data[o] = c.r; break;
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
                    default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            if (data == null || data.Length < pixels.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * bpp;
                Color32 c;
                switch (format)
                {
                    case TextureFormat.RGB24: c = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.Alpha8: c = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: c = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.ARGB32: c = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: c = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    default: c = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
                pixels[i] = c;
            }
        }

        internal void SetAll(int width, int height, Color32[] rgba)
        {
            w = width; h = height; format = TextureFormat.RGBA32;
            pixels = new Color[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = rgba[i];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth;
        public RenderTextureFormat format;
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public RenderTexture() : this(256, 256, 24) { }

        /// <summary>
        /// Create and Release only flip a flag; no GPU memory is allocated or freed, unlike Unity.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() => created = false;
        public bool IsCreated() => created;
        /// <summary>
        /// Does nothing, so the target texture is left unchanged; Unity renders the cubemap into
        /// it.
        /// </summary>
        public void ConvertToEquirect(RenderTexture equirect, Camera.MonoOrStereoscopicEye eye = Camera.MonoOrStereoscopicEye.Mono) { }

        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            for (int i = 0; i < pool.Count; i++)
                if (pool[i].width == width && pool[i].height == height && pool[i].depth == depthBuffer) { var r = pool[i]; pool.RemoveAt(i); return r; }
            return new RenderTexture(width, height, depthBuffer);
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null && !pool.Contains(temp)) pool.Add(temp); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Rect textureRect => rect;
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// Only 8-bit RGB or RGBA non-interlaced PNG data loads; other PNG kinds and JPG return
        /// false, while Unity decodes both. markNonReadable is ignored, whereas Unity leaves the
        /// texture unreadable when it is true.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || !Png.TryDecode(data, out int w, out int h, out Color32[] px)) return false;
            tex.SetAll(w, h, px);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex) => Png.Encode(tex.width, tex.height, tex.GetPixels32());
    }

    // PNG, 8-bit RGB/RGBA, non-interlaced. Texture rows run bottom-up, PNG rows top-down.
    static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        static uint Crc(byte[] type, byte[] data)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in type) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteU32(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static uint ReadU32(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            WriteU32(s, (uint)data.Length); s.Write(t, 0, 4); s.Write(data, 0, data.Length); WriteU32(s, Crc(t, data));
        }

        public static byte[] Encode(int w, int h, Color32[] px)
        {
            var raw = new byte[h * (1 + w * 4)];
            int o = 0;
            for (int row = h - 1; row >= 0; row--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++) { Color32 c = px[row * w + x]; raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a; }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var ihdr = new MemoryStream();
            WriteU32(ihdr, (uint)w); WriteU32(ihdr, (uint)h);
            ihdr.WriteByte(8); ihdr.WriteByte(6); ihdr.WriteByte(0); ihdr.WriteByte(0); ihdr.WriteByte(0);
            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static bool TryDecode(byte[] data, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int colorType = -1, depth = 0, interlace = 0;
            var idat = new MemoryStream();
            int p = 8;
            while (p + 8 <= data.Length)
            {
                int len = (int)ReadU32(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int body = p + 8;
                if (len < 0 || body + len > data.Length) return false;
                if (type == "IHDR")
                {
                    w = (int)ReadU32(data, body); h = (int)ReadU32(data, body + 4);
                    depth = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12];
                }
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                p = body + len + 4;
            }
            if (w <= 0 || h <= 0 || depth != 8 || interlace != 0 || (colorType != 6 && colorType != 2)) return false;
            int bpp = colorType == 6 ? 4 : 3, stride = w * bpp;
            var raw = new byte[h * (stride + 1)];
            try
            {
                idat.Position = 0;
                using var zs = new ZLibStream(idat, CompressionMode.Decompress);
                int read = 0, n;
                while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return false;
            }
            catch (InvalidDataException) { return false; }
            var cur = new byte[stride]; var prev = new byte[stride];
            px = new Color32[w * h];
            for (int row = 0; row < h; row++)
            {
                int filter = raw[row * (stride + 1)];
                Buffer.BlockCopy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add = filter switch { 1 => a, 2 => b, 3 => (a + b) >> 1, 4 => Paeth(a, b, c), _ => 0 };
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    int o = x * bpp;
                    px[y * w + x] = new Color32(cur[o], cur[o + 1], cur[o + 2], bpp == 4 ? cur[o + 3] : (byte)255);
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
