// Stand-in for Unity's rendering types (Texture2D, Sprite, Material, Shader, renderers, Camera, Canvas, CanvasGroup, Light, ...):
// plain holders of the values the code sets and reads; nothing is drawn (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT5 = 12,
        PVRTC_RGBA4 = 33,
        ETC2_RGBA8 = 47,
        ASTC_RGBA_12x12 = 59
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        RGB565 = 4,
        ARGB4444 = 5,
        Default = 7
    }

    public enum SpriteMeshType
    {
        Tight
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperRight,
        MiddleCenter,
        LowerLeft,
        LowerRight
    }

    public class Texture : Object
    {
        protected int m_width;
        protected int m_height;

        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }
    }

    /// <summary>Pixels kept in memory; EncodeToPNG writes a real (uncompressed) PNG of them.</summary>
    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(0, width);
            m_height = Math.Max(0, height);
            format = textureFormat;
            _pixels = new Color32[m_width * m_height];
        }

        public TextureFormat format { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height)
                _pixels[y * m_width + x] = color;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, false);
        }

        /// <summary>Nothing is rendered: the read area becomes the camera's clear colour (black).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (var y = 0; y < (int)source.height; y++)
            {
                for (var x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
            }
        }

        /// <summary>
        /// Does nothing here, since the pixels only live in memory; in Unity this uploads the
        /// SetPixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            return Png.Encode(m_width, m_height, _pixels);
        }
    }

    internal static class Png
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        internal static byte[] Encode(int width, int height, Color32[] pixels)
        {
            var raw = new System.IO.MemoryStream();
            for (var y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (var x = 0; x < width; x++)
                {
                    var p = pixels[y * width + x];
                    raw.WriteByte(p.r);
                    raw.WriteByte(p.g);
                    raw.WriteByte(p.b);
                    raw.WriteByte(p.a);
                }
            }
            var compressed = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(compressed, System.IO.Compression.CompressionLevel.Fastest, true))
                raw.WriteTo(z);
            var output = new System.IO.MemoryStream();
            output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(output, "IHDR", header);
            Chunk(output, "IDAT", compressed.ToArray());
            Chunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        private static void WriteInt(byte[] b, int offset, int v)
        {
            b[offset] = (byte)(v >> 24);
            b[offset + 1] = (byte)(v >> 16);
            b[offset + 2] = (byte)(v >> 8);
            b[offset + 3] = (byte)v;
        }

        private static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typeBytes)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (var b in data)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            crc ^= 0xFFFFFFFFu;
            var c = new byte[4];
            WriteInt(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_width = width;
            m_height = height;
            this.depth = depth;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
    }

    public sealed class Sprite : Object
    {
        private Rect _rect;
        private Vector2 _pivot;
        private float _pixelsPerUnit = 100f;

        public Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0u, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            // The texture, extrude, mesh type and border are ignored, so the sprite keeps no
            // texture; only the rect, the pivot (turned from a 0..1 fraction into pixels, so 0.5
            // on a 64-pixel-wide rect gives 32) and pixelsPerUnit are stored.
            return new Sprite { _rect = rect, _pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), _pixelsPerUnit = pixelsPerUnit };
        }

        public Rect rect { get { return _rect; } }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit, 0f);
                var center = new Vector3(size.x * 0.5f - _pivot.x / _pixelsPerUnit, size.y * 0.5f - _pivot.y / _pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        /// <summary>Any named shader exists (no shader assets are needed to hold material values).</summary>
        public static Shader Find(string name)
        {
            // An unknown name makes a new shader and caches it, unlike Unity, where Find gives
            // null for a shader it does not have.
            Shader s;
            if (!_shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.SetNameInternal(name);
                _shaders[name] = s;
            }
            return s;
        }
    }

    /// <summary>Property values kept by name (shared by Material and MaterialPropertyBlock).</summary>
    internal sealed class PropertyStore
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Set(string name, object value) { Values[name] = value; }

        public T Get<T>(string name, T fallback)
        {
            object v;
            return Values.TryGetValue(name, out v) && v is T t ? t : fallback;
        }

        public PropertyStore Copy()
        {
            var p = new PropertyStore();
            foreach (var kv in Values)
                p.Values[kv.Key] = kv.Value;
            return p;
        }
    }

    public class Material : Object
    {
        [NonSerialized]
        private PropertyStore _props = new PropertyStore();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            _props = source._props.Copy();
            renderQueue = source.renderQueue;
            SetNameInternal(source.name);
        }

        internal Material()
        {
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetFloat(string name, float value) { _props.Set(name, value); }
        public void SetColor(string name, Color value) { _props.Set(name, value); }
        public Color GetColor(string name) { return _props.Get(name, Color.white); }
        /// <summary>
        /// Always true here, whereas Unity answers whether the material's shader declares that
        /// property.
        /// </summary>
        public bool HasProperty(string name) { return true; }

        internal Material CloneForRenderer()
        {
            var m = new Material(this);
            m.SetNameInternal(name + " (Instance)");
            return m;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private PropertyStore _props = new PropertyStore();

        public void Clear() { _props.Values.Clear(); }
        public void SetFloat(string name, float value) { _props.Set(name, value); }
        public void SetColor(string name, Color value) { _props.Set(name, value); }

        internal void CopyFrom(MaterialPropertyBlock other) { _props = other._props.Copy(); }
    }

    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material[] _sharedMaterials = new Material[0];
        [NonSerialized]
        private bool _instanced;
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set { _sharedMaterials = new[] { value }; _instanced = false; }
        }

        /// <summary>As in Unity: the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (_sharedMaterials.Length == 0)
                    _sharedMaterials = new[] { new Material((Shader)null) };
                if (!_instanced)
                {
                    for (var i = 0; i < _sharedMaterials.Length; i++)
                    {
                        if (_sharedMaterials[i] != null)
                            _sharedMaterials[i] = _sharedMaterials[i].CloneForRenderer();
                    }
                    _instanced = true;
                }
                return _sharedMaterials[0];
            }
            set
            {
                _sharedMaterials = new[] { value };
                _instanced = true;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyFrom(_block); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) _block.Clear(); else _block.CopyFrom(properties); }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> _all = new List<Camera>();

        public Camera()
        {
            _all.Add(this);
        }

        /// <summary>The first enabled, active camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in _all.ToArray())
                {
                    if (c.m_destroyed)
                    {
                        _all.Remove(c);
                        continue;
                    }
                    if (c.enabled && c.m_gameObject != null && c.m_gameObject.m_live && c.m_gameObject.CompareTag("MainCamera"))
                        return c;
                }
                return null;
            }
        }

        public static Camera current { get { return main; } }

        /// <summary>
        /// New cameras start orthographic here, whereas a camera added in Unity starts in
        /// perspective mode.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
        /// <summary>
        /// Setting aspect is ignored, unlike Unity, where it overrides the screen-based ratio; the
        /// getter always divides pixelWidth by pixelHeight and gives 1 when the height is zero.
        /// </summary>
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } set { } }

        private float HalfHeight
        {
            // A perspective camera's half height is taken at a fixed distance of 10 units (60
            // degrees gives tan 30 times 10, about 5.77), whereas Unity uses the z of the given
            // point as that distance.
            get { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * 10f; }
        }

        /// <summary>Orthographic mapping: viewport (0..1) to the camera's view rectangle in its local x/y.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var h = HalfHeight;
            var w = h * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z);
            return transform.TransformPoint(local);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var h = HalfHeight;
            var w = h * aspect;
            var local = transform.InverseTransformPoint(position);
            return new Vector3(w == 0f ? 0.5f : local.x / (2f * w) + 0.5f, h == 0f ? 0.5f : local.y / (2f * h) + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(pixelWidth == 0 ? 0f : position.x / pixelWidth, pixelHeight == 0 ? 0f : position.y / pixelHeight, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            // Every ray here runs along the camera's forward axis, which matches Unity only for
            // orthographic cameras; in Unity a perspective ray fans out through the screen point
            // from the camera.
            var p = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(p, transform.forward);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return blocksRaycasts;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
                return false;
            Vector2 local;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local))
                return false;
            return rect.rect.Contains(local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public static class Graphics
    {
        /// <summary>
        /// Does nothing here, so the destination keeps its contents, whereas Unity draws the source
        /// into it through the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            SetNameInternal(name);
        }

        public string[] fontNames { get; set; } = new string[0];

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return new Font(fontname) { fontNames = new[] { fontname } };
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }

        public override string ToString()
        {
            return text;
        }
    }
}
