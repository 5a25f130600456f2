// Unity engine stand-in: textures with real pixels (PNG/JPG through StbImageSharp / StbImageWriteSharp),
// render textures (blank), sprites and Resources (files under Assets/Resources).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20, DXT1 = 10, DXT5 = 12 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9, RFloat = 14 }

    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Reinitialize(width, height);
        }

        /// <summary>
        /// The mipChain and linear arguments are ignored in this stub; no mip levels or color-space
        /// data are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Always true here, since pixels live in managed memory; Unity reports false for textures
        /// made non-readable.
        /// </summary>
        public bool isReadable => true;

        /// <summary>
        /// Unlike Unity's shared built-in texture, each read builds a new 4x4 texture.
        /// </summary>
        public static Texture2D whiteTexture
        {
            get
            {
                var t = new Texture2D(4, 4);
                t.SetPixels32(Fill(16, new Color32(255, 255, 255, 255)));
                return t;
            }
        }

        public static Texture2D blackTexture => new Texture2D(4, 4);

        private static Color32[] Fill(int n, Color32 c)
        {
            var a = new Color32[n];
            for (int i = 0; i < n; i++) a[i] = c;
            return a;
        }

        public bool Reinitialize(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color32[Math.Max(0, w * h)];
            return true;
        }

        public bool Reinitialize(int w, int h, TextureFormat f, bool mipChain)
        {
            format = f;
            return Reinitialize(w, h);
        }

        public bool Resize(int w, int h) => Reinitialize(w, h);

        /// <summary>Decodes PNG or JPG bytes; the rows are stored bottom-up as in Unity.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // Bad data leaves a blank 8x8 texture here, where Unity substitutes its small
                // placeholder image.
                Reinitialize(8, 8);
                return false;
            }
            Reinitialize(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    m_Pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            }
            return true;
        }

        private byte[] TopDownRgba()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var c = m_Pixels[(height - 1 - y) * width + x];
                    int d = (y * width + x) * 4;
                    data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
                }
            }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WriteJpg(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped in this stub; Unity clamps or repeats them
        /// according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color;
        }

        public Color[] GetPixels() => Array.ConvertAll(m_Pixels, c => (Color)c);

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        /// <summary>
        /// No length check, unlike Unity, which rejects an array that does not match width times
        /// height; here a short or long array silently changes the pixel count.
        /// </summary>
        public void SetPixels(Color[] colors) => m_Pixels = Array.ConvertAll(colors, c => (Color32)c);

        public void SetPixels32(Color32[] colors) => m_Pixels = (Color32[])colors.Clone();

        /// <summary>
        /// Always RGBA32 bytes, one level, whatever format says; Unity returns the texture's own
        /// format layout, including its mips.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            var data = new byte[m_Pixels.Length * 4];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                data[i * 4] = m_Pixels[i].r; data[i * 4 + 1] = m_Pixels[i].g; data[i * 4 + 2] = m_Pixels[i].b; data[i * 4 + 3] = m_Pixels[i].a;
            }
            return data;
        }

        /// <summary>
        /// Empty in this stub: SetPixel and SetPixels already change the readable pixels, and there
        /// is no GPU copy to upload.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Reads the active render target: nothing is drawn, so the pixels read are blank (opaque black).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
            }
        }

        internal override void AfterClone() => m_Pixels = (Color32[])m_Pixels.Clone();
    }

    public sealed class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool IsCreated() => true;

        /// <summary>
        /// Create, Release and DiscardContents do nothing here, and IsCreated is fixed at true; no
        /// GPU memory is ever held.
        /// </summary>
        public bool Create() => true;

        public void Release() { }

        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            lock (s_Pool)
            {
                // The depth buffer is not part of the match here, so a pooled texture with another
                // depth can come back.
                var rt = s_Pool.Find(r => r.width == width && r.height == height && r.format == format);
                if (rt != null) { s_Pool.Remove(rt); return rt; }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (s_Pool) s_Pool.Add(temp);
        }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public static class Resources
    {
        /// <summary>Loads Assets/Resources/&lt;path&gt;.png|.jpg as a texture; null when missing.</summary>
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>
        /// Only PNG or JPG files become assets; any type other than Sprite or one assignable from
        /// Texture2D gives null, where Unity loads any asset kind.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            var dir = Path.Combine(Application.dataPath, "Resources");
            foreach (var ext in new[] { ".png", ".jpg" })
            {
                var file = Path.Combine(dir, path + ext);
                if (!File.Exists(file)) continue;
                var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                tex.LoadImage(File.ReadAllBytes(file));
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                if (type.IsAssignableFrom(typeof(Texture2D))) return tex;
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finished before it is returned, with nothing unloaded.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;

        public bool isDone => m_IsDone;

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            m_IsDone = true;
            completed?.Invoke(this);
        }
    }
}
