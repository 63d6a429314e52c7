// Stand-in for Unity's textures, sprites and screen capture, written for this project: it keeps its state and draws/plays/simulates nothing.
// Texture2D keeps real pixels and writes/reads real PNG files.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>A texture with its pixels (rows from the bottom, as in Unity), made blank.</summary>
    public class Texture2D : Texture
    {
        Color[] _pixels;
        int _w, _h;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _w = Math.Max(1, width); _h = Math.Max(1, height);
            format = textureFormat;
            name = "";
        }

        /// <summary>A blank placeholder (what a missing texture resource becomes).</summary>
        public Texture2D() : this(64, 64) { }

        public override int width { get { return _w; } set { } }
        public override int height { get { return _h; } set { } }

        /// <summary>The pixel array, made (transparent) on first use.</summary>
        Color[] Pixels { get { return _pixels ?? (_pixels = new Color[_w * _h]); } }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge here; Unity clamps or
            // repeats them according to the texture's wrap mode, which repeats by default.
            x = Math.Max(0, Math.Min(x, _w - 1)); y = Math.Max(0, Math.Min(y, _h - 1));
            return Pixels[y * _w + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _w && y < _h) Pixels[y * _w + x] = color;
        }

        /// <summary>The colour at normalized coordinates, blended from the four nearest pixels.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * _w - 0.5f, y = v * _h - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        /// <summary>
        /// Empty here: Unity uploads the changed pixels to the GPU, but there is none here, and
        /// GetPixel already sees every SetPixel.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        /// <summary>Copies the active render target into the texture: nothing is rendered, so the area is filled blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.clear);
        }

        /// <summary>The pixels as a PNG file (8-bit RGBA, top row first).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[_h * (1 + _w * 4)];
            int o = 0;
            for (int y = _h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < _w; x++)
                {
                    Color c = Pixels[y * _w + x];
                    raw[o++] = ToByte(c.r); raw[o++] = ToByte(c.g); raw[o++] = ToByte(c.b); raw[o++] = ToByte(c.a);
                }
            }
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            WriteInt(ihdr, 0, _w); WriteInt(ihdr, 4, _h);
            ihdr[8] = 8; ihdr[9] = 6;
            WriteChunk(ms, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            WriteChunk(ms, "IDAT", z.ToArray());
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        /// <summary>Reads an 8-bit PNG (grey, RGB, palette, grey+alpha or RGBA, not interlaced) into the texture; false if it is not one.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                // Only PNG data load here, and only 8-bit non-interlaced ones; Unity's LoadImage
                // also reads JPG data, for which this returns false.
                if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80) return false;
                int w = 0, h = 0, type = 0, pos = 8;
                byte[] palette = null, alpha = null;
                var idat = new MemoryStream();
                while (pos + 8 <= data.Length)
                {
                    int len = ReadInt(data, pos);
                    string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                    int start = pos + 8;
                    if (kind == "IHDR")
                    {
                        w = ReadInt(data, start); h = ReadInt(data, start + 4); type = data[start + 9];
                        if (data[start + 8] != 8 || data[start + 12] != 0) return false;
                    }
                    else if (kind == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
                    else if (kind == "tRNS") { alpha = new byte[len]; Array.Copy(data, start, alpha, 0, len); }
                    else if (kind == "IDAT") idat.Write(data, start, len);
                    else if (kind == "IEND") break;
                    pos = start + len + 4;
                }
                int bpp = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
                if (w <= 0 || h <= 0 || bpp == 0) return false;
                idat.Position = 0;
                var raw = new MemoryStream();
                using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
                byte[] src = raw.ToArray();
                int stride = w * bpp;
                var prev = new byte[stride];
                var cur = new byte[stride];
                var pixels = new Color[w * h];
                for (int y = 0; y < h; y++)
                {
                    int f = src[y * (stride + 1)];
                    Array.Copy(src, y * (stride + 1) + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        int p = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
                        cur[i] = (byte)(cur[i] + p);
                    }
                    for (int x = 0; x < w; x++)
                    {
                        int i = x * bpp;
                        Color col;
                        if (type == 0) col = Rgba(cur[i], cur[i], cur[i], 255);
                        else if (type == 2) col = Rgba(cur[i], cur[i + 1], cur[i + 2], 255);
                        else if (type == 3) col = Rgba(palette[cur[i] * 3], palette[cur[i] * 3 + 1], palette[cur[i] * 3 + 2], alpha != null && cur[i] < alpha.Length ? alpha[cur[i]] : 255);
                        else if (type == 4) col = Rgba(cur[i], cur[i], cur[i], cur[i + 1]);
                        else col = Rgba(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]);
                        pixels[(h - 1 - y) * w + x] = col;
                    }
                    var t = prev; prev = cur; cur = t;
                }
                _w = w; _h = h; _pixels = pixels;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static Color Rgba(int r, int g, int b, int a) { return new Color(r / 255f, g / 255f, b / 255f, a / 255f); }
        static byte ToByte(float v) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f); }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static int ReadInt(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }
        static void WriteInt(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }

        static uint[] _crcTable;

        static void WriteChunk(Stream s, string kind, byte[] body)
        {
            var head = new byte[8];
            WriteInt(head, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            if (_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                _crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = _crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte b in body) crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4];
            WriteInt(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
            s.Write(tail, 0, 4);
        }
    }

    /// <summary>A render target: its size and format; nothing is drawn into it.</summary>
    public class RenderTexture : Texture
    {
        bool _created;
        public int depth;
        public RenderTextureFormat format;

        /// <summary>The current render target.</summary>
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
            name = "";
        }

        /// <summary>
        /// Only sets a flag; Unity allocates the texture on the GPU here.
        /// </summary>
        public bool Create() { _created = true; return true; }
        public void Release() { _created = false; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // A new texture on every call; Unity may return a pooled one released earlier with
            // matching settings, and ReleaseTemporary here only clears the flag.
            var rt = new RenderTexture(width, height, depthBuffer, format);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) temp.Release();
        }
    }

    /// <summary>A rectangle of a texture shown as a sprite.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>A blank placeholder sprite (what a missing sprite resource becomes).</summary>
        public Sprite() : this(new Texture2D(), new Rect(0, 0, 64, 64), new Vector2(32, 32), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivotPixels, float pixelsPerUnit)
        {
            this.texture = texture; this.rect = rect; pivot = pivotPixels; this.pixelsPerUnit = pixelsPerUnit;
            name = texture != null ? texture.name : "";
        }

        /// <summary>A sprite over the rect of the texture; the pivot is normalized (0.5, 0.5 is the centre).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
        }

        /// <summary>The local box of the sprite in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    /// <summary>Screenshots: nothing is rendered, so a shot is a blank picture of the screen's size.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                // The file is written at once, before this returns; Unity writes it after the
                // current frame has finished rendering.
                File.WriteAllBytes(filename, CaptureScreenshotAsTexture(superSize).EncodeToPNG());
            }
            catch (Exception e)
            {
                Debug.LogError("Screenshot " + filename + " failed: " + e.Message);
            }
        }

        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            int s = Math.Max(1, superSize);
            return new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGBA32, false);
        }
    }
}
