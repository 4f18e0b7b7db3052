// Stand-in for Unity's textures and sprites (Unity is not on this machine): they hold their size and
// pixels; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Bilinear = 1 }

    public class Texture : Object
    {
        int w, h;
        Color32[] data; // allocated on first write; until then every pixel is clear

        internal Texture(int width, int height) { w = width; h = height; }

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; }

        internal Color32 Pixel(int x, int y) =>
            data == null ? default : data[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];

        internal void SetPixel32(int x, int y, Color32 c)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            if (data == null) data = new Color32[w * h];
            data[y * w + x] = c;
        }

        internal void Clear() => data = null;

        // Copies src into this texture, scaled by nearest sampling.
        internal void CopyFrom(Texture src)
        {
            if (src.data == null) { data = null; return; }
            var d = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) d[y * w + x] = src.Pixel(x * src.w / w, y * src.h / h);
            data = d;
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D black;

        Texture2D() : base(1, 1) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        public static Texture2D blackTexture
        {
            get
            {
                if (black != null) return black;
                black = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                for (int i = 0; i < 16; i++) black.SetPixel32(i % 4, i / 4, Color.black);
                return black;
            }
        }

        public Color GetPixel(int x, int y) => Pixel(x, y);

        // Reads the given rectangle of the active render texture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            // With no active render texture this stub returns and leaves the texture as it was.
            // Unity reads from the screen instead.
            if (rt == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel32(destX + x, destY + y, rt.Pixel((int)source.x + x, (int)source.y + y));
        }

        public void Apply() { }
        /// <summary>
        /// Both overloads do nothing. Unity uploads the pixels to the GPU, and with
        /// makeNoLongerReadable set it drops the CPU copy so that later reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void Compress(bool highQuality) { }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits = 0)
            : this(width, height, GraphicsFormat.R8G8B8A8_UNorm, depthBufferBits) { }
        /// <summary>
        /// The color format and depth bits are ignored and not kept, unlike Unity's descriptor,
        /// which stores them.
        /// </summary>
        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();

        public static RenderTexture active { get; set; }

        RenderTexture() : base(1, 1) { }
        public RenderTexture(int width, int height, int depth) : base(width, height) { }

        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(width, height, RenderTextureFormat.ARGB32);

        // Released temporaries are pooled and handed out again, contents and all, for the same size.
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => GetTemporary(desc.width, desc.height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format) => GetTemporary(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer);
        /// <summary>
        /// A pooled texture is reused on width and height alone, with depth and format ignored.
        /// Unity matches a temporary on its format and depth too.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            var rt = pool.Find(t => t != null && t.width == width && t.height == height);
            if (rt == null) return new RenderTexture(width, height, depthBuffer);
            pool.Remove(rt);
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !pool.Contains(temp)) pool.Add(temp);
        }

        public void DiscardContents(bool discardColor, bool discardDepth) { if (discardColor) Clear(); }
    }

    public class Sprite : Object
    {
        Sprite() { texture = new Texture2D(1, 1, TextureFormat.RGBA32, false); rect = new Rect(0, 0, 1, 1); }

        public Texture2D texture { get; private set; }
        Rect rect;

        // Corners in texture space: top-left, top-right, bottom-left, bottom-right.
        public Vector2[] uv
        {
            get
            {
                var s = new Vector2(texture.width, texture.height);
                return new[] { new Vector2(rect.xMin, rect.yMax) / s, rect.max / s, rect.min / s, new Vector2(rect.xMax, rect.yMin) / s };
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public static class ImageConversion
    {
        // No PNG is made: the game only writes these bytes to a file, so they are the raw RGBA pixels,
        // bottom row first.
        public static byte[] EncodeToPNG(Texture2D tex)
        {
            var bytes = new byte[tex.width * tex.height * 4];
            for (int i = 0; i < bytes.Length / 4; i++)
            {
                Color32 c = tex.Pixel(i % tex.width, i / tex.width);
                bytes[i * 4] = c.r; bytes[i * 4 + 1] = c.g; bytes[i * 4 + 2] = c.b; bytes[i * 4 + 3] = c.a;
            }
            return bytes;
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8A8_UNorm = 8, B8G8R8A8_UNorm = 88 }
}
