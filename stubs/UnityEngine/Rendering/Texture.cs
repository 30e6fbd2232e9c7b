// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, RenderBuffer and Sprite: textures that keep their size, format, bytes and pixels, never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of every texture: its size and sampling settings.
    /// </summary>
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>
    /// A texture held in memory. It keeps its pixels bottom row first, grey until something
    /// writes them, and the encoded bytes LoadImage was given while the pixels stay untouched.
    /// </summary>
    public class Texture2D : Texture
    {
        private static readonly Color DefaultPixel = new Color(0.5f, 0.5f, 0.5f, 1f);

        private Color[] _pixels;
        private byte[] _encoded;
        private TextureFormat _format;
        private bool _isReadable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            _format = textureFormat;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, mipChain)
        {
        }

        public TextureFormat format
        {
            get { return _format; }
        }

        public bool isReadable
        {
            get { return _isReadable; }
        }

        /// <summary>
        /// The bytes LoadImage kept, while no pixel has been written since.
        /// </summary>
        internal byte[] EncodedBytes
        {
            get { return _pixels == null ? _encoded : null; }
        }

        internal override void OnCloned(Object original)
        {
            _pixels = (Color[])_pixels?.Clone();
        }

        /// <summary>
        /// Takes the size and format of an encoded image, keeps its bytes and drops the pixels.
        /// </summary>
        internal void SetEncoded(byte[] data, int width, int height, TextureFormat textureFormat)
        {
            m_Width = width;
            m_Height = height;
            _format = textureFormat;
            _encoded = data;
            _pixels = null;
        }

        /// <summary>
        /// Nothing is uploaded here and readability is unchanged, whereas Unity copies the pending
        /// pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                _isReadable = false;
            }
        }

        /// <summary>
        /// Compresses to the block format of the platform: DXT5 with alpha, DXT1 without.
        /// </summary>
        public void Compress(bool highQuality)
        {
            _format = _format == TextureFormat.RGB24 || _format == TextureFormat.DXT1 ? TextureFormat.DXT1 : TextureFormat.DXT5;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here and readability is not checked, unlike
        /// Unity, which clamps or repeats them by wrapMode and throws on a texture that is not
        /// readable.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return _pixels == null ? DefaultPixel : _pixels[y * m_Width + x];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f;
            float y = v * m_Height - 0.5f;
            int x0 = (int)System.Math.Floor(x);
            int y0 = (int)System.Math.Floor(y);
            float fx = x - x0;
            float fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0);
        }

        /// <summary>
        /// There is no readability check here, unlike Unity, which throws when isReadable is false;
        /// any level above 0 comes back all grey.
        /// </summary>
        public Color[] GetPixels(int miplevel)
        {
            if (miplevel == 0 && _pixels != null)
            {
                return (Color[])_pixels.Clone();
            }
            int count = System.Math.Max(1, m_Width >> miplevel) * System.Math.Max(1, m_Height >> miplevel);
            var pixels = new Color[count];
            for (int i = 0; i < count; i++)
            {
                pixels[i] = DefaultPixel;
            }
            return pixels;
        }

        public Color32[] GetPixels32()
        {
            Color[] pixels = GetPixels();
            var result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                result[i] = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
            }
            return result;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            WritablePixels()[y * m_Width + x] = color;
        }

        /// <summary>
        /// Levels other than 0 are ignored and an array of any length copies what fits, whereas
        /// Unity writes the given mip level and throws when the array is smaller than that level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel != 0)
            {
                return;
            }
            Color[] pixels = WritablePixels();
            System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length));
        }

        /// <summary>
        /// Reads the active render target into the texture. The renderer draws nothing, so the
        /// pixels keep their values; the kept encoded bytes no longer stand for them.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            WritablePixels();
        }

        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            _pixels = null;
            _encoded = null;
            return true;
        }

        private Color[] WritablePixels()
        {
            if (_pixels == null || _pixels.Length != m_Width * m_Height)
            {
                _pixels = GetPixels(0);
            }
            return _pixels;
        }

        private static byte ToByte(float value)
        {
            return (byte)System.Math.Round(Mathf.Clamp01(value) * 255f);
        }
    }

    /// <summary>
    /// A render target: its size, depth and format, and whether it is created. Temporary targets
    /// come from a pool and go back to it when released.
    /// </summary>
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> _temporaryPool = new List<RenderTexture>();
        private readonly int _depth;
        private readonly RenderTextureFormat _format;
        private bool _created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            _depth = depth;
            _format = format;
        }

        public static RenderTexture active { get; set; }

        public RenderBuffer colorBuffer
        {
            get { return new RenderBuffer(); }
        }

        public RenderBuffer depthBuffer
        {
            get { return new RenderBuffer(); }
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            _temporaryPool.RemoveAll(rt => rt == null);
            RenderTexture texture = _temporaryPool.Find(rt => rt.m_Width == width && rt.m_Height == height
                && rt._depth == depthBuffer && rt._format == format);
            if (texture != null)
            {
                _temporaryPool.Remove(texture);
                return texture;
            }
            texture = new RenderTexture(width, height, depthBuffer, format);
            texture.Create();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !_temporaryPool.Contains(temp))
            {
                _temporaryPool.Add(temp);
            }
        }

        public bool Create()
        {
            _created = true;
            return true;
        }

        public bool IsCreated()
        {
            return _created;
        }

        public void Release()
        {
            _created = false;
        }

        public void DiscardContents()
        {
        }
    }

    /// <summary>
    /// The colour or depth buffer of a render target; nothing is drawn into it.
    /// </summary>
    public struct RenderBuffer
    {
    }

    /// <summary>
    /// A region of a texture, in texture pixels.
    /// </summary>
    public class Sprite : Object
    {
        private Texture2D _texture;
        private Rect _rect;
        private float _pixelsPerUnit;

        private Sprite()
        {
        }

        public Texture2D texture
        {
            get { return _texture; }
        }

        public Rect rect
        {
            get { return _rect; }
        }

        public Rect textureRect
        {
            get { return _rect; }
        }

        public float pixelsPerUnit
        {
            get { return _pixelsPerUnit; }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// The pivot is dropped in this stub; Unity keeps it as the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                _texture = texture,
                _rect = rect,
                _pixelsPerUnit = pixelsPerUnit
            };
        }

        /// <summary>
        /// Extrude, meshType and border are ignored here, so no border is kept as Unity's
        /// Sprite.border would keep it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border)
        {
            return Create(texture, rect, pivot, pixelsPerUnit);
        }
    }
}
