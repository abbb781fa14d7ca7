// Part of the Unity engine stand-in: textures keep their pixels (rows bottom-up, as in Unity); image files go through SkiaSharp. No renderer: render textures are plain pixel buffers.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        internal int w, h;
        internal Color32[] pixels;

        public int width { get { return w; } }
        public int height { get { return h; } }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            pixels = null;
        }
    }

    public class Texture2D : Texture
    {
        TextureFormat format;
        bool mipChain, readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height, textureFormat, mipChain);
        }

        public int mipmapCount { get { return mipChain ? (int)Math.Floor(Math.Log(Math.Max(w, h), 2)) + 1 : 1; } }

        static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24: return 3;
                default: return 4;
            }
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            if (width <= 0 || height <= 0) throw new UnityException("Texture has out of range width / height");
            w = width;
            h = height;
            this.format = format;
            mipChain = hasMipMap;
            pixels = new Color32[width * height];
            return true;
        }

        void CheckReadable()
        {
            if (!readable) throw new UnityException("Texture '" + name + "' is not readable");
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel(format);
            if (data.Length < w * h * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0, o = 0; i < pixels.Length; i++, o += bpp)
            {
                switch (format)
                {
                    case TextureFormat.RGB24: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    default: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        // The first mip level's bytes in the texture's format.
        public byte[] GetRawTextureData()
        {
            CheckReadable();
            int bpp = BytesPerPixel(format);
            var data = new byte[pixels.Length * bpp];
            for (int i = 0, o = 0; i < pixels.Length; i++, o += bpp)
            {
                Color32 c = pixels[i];
                switch (format)
                {
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                }
            }
            return data;
        }

        public Color32[] GetPixels32() { return GetPixels32(0); }

        // A mip level is made from the first by averaging 2x2 blocks, level by level.
        public Color32[] GetPixels32(int miplevel)
        {
            CheckReadable();
            if (miplevel < 0 || miplevel >= mipmapCount) throw new ArgumentException("Invalid mip level " + miplevel);
            // The lower levels are derived from the current pixels on each call, so they follow
            // SetPixels32 at once, unlike Unity, where mip levels change only after Apply with
            // updateMipmaps.
            Color32[] level = (Color32[])pixels.Clone();
            int lw = w, lh = h;
            for (int m = 0; m < miplevel; m++)
            {
                int nw = Math.Max(1, lw / 2), nh = Math.Max(1, lh / 2);
                var next = new Color32[nw * nh];
                for (int y = 0; y < nh; y++)
                    for (int x = 0; x < nw; x++)
                    {
                        int r = 0, g = 0, b = 0, a = 0, n = 0;
                        for (int dy = 0; dy < 2; dy++)
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(lw - 1, x * 2 + dx), sy = Math.Min(lh - 1, y * 2 + dy);
                                Color32 c = level[sy * lw + sx];
                                r += c.r; g += c.g; b += c.b; a += c.a; n++;
                            }
                        next[y * nw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                    }
                level = next;
                lw = nw;
                lh = nh;
            }
            return level;
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, colors.Length);
        }

        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }
        /// <summary>
        /// Apply only drops readability when asked, because pixel writes are already in place and
        /// mips are computed on read; Unity uploads to the GPU and rebuilds mips here.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) readable = false; }

        // Decodes a JPEG or PNG (any format SkiaSharp reads); the texture takes its size (RGB24 for JPEG, RGBA32 otherwise).
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            using (var codec = SKCodec.Create(new SKMemoryStream(data)))
            {
                if (codec == null) return false;
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                using (SKBitmap bmp = SKBitmap.Decode(codec, info))
                {
                    if (bmp == null) return false;
                    bool jpeg = codec.EncodedFormat == SKEncodedImageFormat.Jpeg;
                    Resize(bmp.Width, bmp.Height, jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32, mipChain);
                    ReadOnlySpan<byte> src = bmp.GetPixelSpan();
                    for (int y = 0; y < h; y++)
                        for (int x = 0, o = (h - 1 - y) * bmp.RowBytes; x < w; x++, o += 4)
                            pixels[y * w + x] = new Color32(src[o], src[o + 1], src[o + 2], src[o + 3]);
                }
            }
            readable = true;
            return true;
        }

        public byte[] EncodeToJPG(int quality)
        {
            CheckReadable();
            var info = new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            var data = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0, o = (h - 1 - y) * w * 4; x < w; x++, o += 4)
                {
                    Color32 c = pixels[y * w + x];
                    data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = 255;
                }
            using (SKImage image = SKImage.FromPixelCopy(info, data))
            using (SKData encoded = image.Encode(SKEncodedImageFormat.Jpeg, Math.Max(1, Math.Min(100, quality))))
                return encoded.ToArray();
        }

        // Copies a block of the active render texture (of a black screen when none is active) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    // Pixels falling outside the source or this texture are skipped silently,
                    // where Unity reports reading out of bounds.
                    if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    pixels[dy * w + dx] = rt != null ? rt.pixels[sy * sw + sx] : new Color32(0, 0, 0, 255);
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // The format and read/write mode are ignored, since every render texture in this stub
            // holds Color32 pixels.
            return new RenderTexture(width, height, depthBuffer);
        }

        // Temporary textures are not pooled: the buffer goes with the garbage collector.
        public static void ReleaseTemporary(RenderTexture temp) { }

        internal void Clear(Color c)
        {
            Array.Fill(pixels, (Color32)c);
        }
    }

    // Nothing is drawn: a sprite is only a name the scene's objects share.
    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The texture, rect and pivot are dropped, unlike Unity, where the sprite keeps them
            // (sprite.texture, sprite.rect).
            return new Sprite();
        }
    }
}
