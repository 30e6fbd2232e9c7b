// Stand-in for UnityEngine.Shader and UnityEngine.Material: named shaders, property ids, globals and material values, kept and never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader known by name. Find returns one object per name; property names map to ids that
    /// stay the same for the whole run, and global values are kept by id.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> _propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Shader shader;
            // Any non-null name yields a shader here, so Find gives null only for a null name.
            // Unity returns null when no shader of that name is available.
            if (!_shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                _shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!_propertyIds.TryGetValue(name, out id))
            {
                id = _propertyIds.Count + 1;
                _propertyIds[name] = id;
            }
            return id;
        }

        public static void SetGlobalColor(int nameID, Color value)
        {
            _globals[nameID] = value;
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            _globals[nameID] = value;
        }

        public static void SetGlobalMatrix(int nameID, Matrix4x4 value)
        {
            _globals[nameID] = value;
        }

        public static void SetGlobalTexture(int nameID, Texture value)
        {
            _globals[nameID] = value;
        }

        public static void SetGlobalVector(int nameID, Vector4 value)
        {
            _globals[nameID] = value;
        }
    }

    /// <summary>
    /// A material: its shader, render queue, keywords and property values by id.
    /// </summary>
    public class Material : Object
    {
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private Dictionary<int, object> _properties = new Dictionary<int, object>();
        private HashSet<string> _keywords = new HashSet<string>();
        private Shader _shader;
        private int _renderQueue = -1;

        public Material(Shader shader)
        {
            _shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            _shader = source._shader;
            CopyPropertiesFromMaterial(source);
        }

        internal override void OnCloned(Object original)
        {
            _properties = new Dictionary<int, object>(_properties);
            _keywords = new HashSet<string>(_keywords);
        }

        public Shader shader
        {
            get { return _shader; }
            set { _shader = value; }
        }

        /// <summary>
        /// The enabled keywords.
        /// </summary>
        public string[] shaderKeywords
        {
            get { return new List<string>(_keywords).ToArray(); }
            set { _keywords = new HashSet<string>(value ?? new string[0]); }
        }

        /// <summary>
        /// The queue set on the material, else the opaque geometry queue of the shader.
        /// </summary>
        public int renderQueue
        {
            // When no queue has been set, this stub gives 2000 whatever the shader is. Unity
            // returns the queue the shader declares, such as 3000 for a transparent one.
            get { return _renderQueue >= 0 ? _renderQueue : (int)Rendering.RenderQueue.Geometry; }
            set { _renderQueue = value; }
        }

        public Color color
        {
            get { return Get(ColorId, Color.white); }
            set { _properties[ColorId] = value; }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTexId); }
            set { _properties[MainTexId] = value; }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var pair in mat._properties)
            {
                _properties[pair.Key] = pair.Value;
            }
            _keywords.Clear();
            _keywords.UnionWith(mat._keywords);
            _renderQueue = mat._renderQueue;
        }

        public void EnableKeyword(string keyword)
        {
            _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            _keywords.Remove(keyword);
        }

        /// <summary>
        /// True for a property the material holds a value for.
        /// </summary>
        public bool HasProperty(int nameID)
        {
            // Unity answers by whether the shader declares the property. This stub answers by
            // whether a value was set on the material, so a declared but unset property reads
            // false.
            return _properties.ContainsKey(nameID);
        }

        public float GetFloat(int nameID)
        {
            // An unset float reads 0 here, while Unity falls back to the shader's declared
            // default.
            return Get(nameID, 0f);
        }

        public Texture GetTexture(int nameID)
        {
            return Get<Texture>(nameID, null);
        }

        public void SetColor(int nameID, Color value)
        {
            _properties[nameID] = value;
        }

        public void SetFloat(int nameID, float value)
        {
            _properties[nameID] = value;
        }

        public void SetInt(int nameID, int value)
        {
            _properties[nameID] = (float)value;
        }

        public void SetTexture(int nameID, Texture value)
        {
            _properties[nameID] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            _properties[nameID] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        private T Get<T>(int nameID, T fallback)
        {
            object value;
            return _properties.TryGetValue(nameID, out value) && value is T ? (T)value : fallback;
        }
    }
}
