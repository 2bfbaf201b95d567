// Stand-in for Unity's Material, MaterialPropertyBlock and Shader: property values kept per id (names map to stable ids), keywords and tags kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    // The values a material or property block holds, by property id; colours and vectors share a slot, as in Unity.
    internal sealed class ShaderValues
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal readonly Dictionary<int, Vector4> textureST = new Dictionary<int, Vector4>();

        internal bool isEmpty => floats.Count == 0 && vectors.Count == 0 && textures.Count == 0 && textureST.Count == 0;

        internal void Clear() { floats.Clear(); vectors.Clear(); textures.Clear(); textureST.Clear(); }

        internal void CopyTo(ShaderValues to)
        {
            foreach (var kv in floats) to.floats[kv.Key] = kv.Value;
            foreach (var kv in vectors) to.vectors[kv.Key] = kv.Value;
            foreach (var kv in textures) to.textures[kv.Key] = kv.Value;
            foreach (var kv in textureST) to.textureST[kv.Key] = kv.Value;
        }

        internal float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        internal Vector4 GetVector(int id) => vectors.TryGetValue(id, out var v) ? v : Vector4.zero;
        internal Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
        internal Vector4 GetST(int id) => textureST.TryGetValue(id, out var st) ? st : new Vector4(1, 1, 0, 0);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly ShaderValues s_globals = new ShaderValues();

        // Unity numbers property names in the order it first meets them; the same name always has the same id.
        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name ?? "", out var id)) s_ids[name ?? ""] = id = s_ids.Count + 1;
                return id;
            }
        }

        // Shaders are not compiled here: every name finds one shader object, the same each time.
        public static Shader Find(string name)
        {
            // Unity returns null for a shader name it doesn't know, but this stub makes a shader
            // for any name that isn't null or empty.
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_shaders.TryGetValue(name, out var s) || s == null) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        /// <summary>
        /// Always true in this stub, unlike Unity, which gives false for a shader the platform
        /// can't run.
        /// </summary>
        public bool isSupported => true;
        /// <summary>
        /// Fixed at 2000 in this stub, unlike Unity, which takes the queue from the shader's own
        /// settings.
        /// </summary>
        public int renderQueue => 2000;

        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => s_globals.floats[nameID] = value;
        public static void SetGlobalColor(string name, Color value) => SetGlobalVector(PropertyToID(name), value);
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => s_globals.vectors[nameID] = value;
        public static Vector4 GetGlobalVector(int nameID) => s_globals.vectors.TryGetValue(nameID, out var v) ? v : Vector4.zero;
        public static void SetGlobalTexture(string name, Texture value) => s_globals.textures[PropertyToID(name)] = value;
    }

    public class Material : Object
    {
        static readonly int s_mainTex = Shader.PropertyToID("_MainTex");

        ShaderValues m_values = new ShaderValues();
        HashSet<string> m_keywords = new HashSet<string>();
        Dictionary<string, string> m_tags = new Dictionary<string, string>();
        int m_renderQueue = -1;
        object m_owner;

        Material() => m_owner = this;
        public Material(Shader shader) { m_owner = this; this.shader = shader; }
        public Material(Material source)
        {
            m_owner = this;
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            source.m_values.CopyTo(m_values);
            m_keywords = new HashSet<string>(source.m_keywords);
            m_tags = new Dictionary<string, string>(source.m_tags);
            m_renderQueue = source.m_renderQueue;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get => GetTexture(s_mainTex); set => SetTexture(s_mainTex, value); }
        public int renderQueue { get => m_renderQueue >= 0 ? m_renderQueue : shader != null ? shader.renderQueue : 2000; set => m_renderQueue = value; }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Values.floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Values.GetFloat(nameID);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Values.vectors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Values.GetVector(nameID);
        public void SetVector(int nameID, Vector4 value) => Values.vectors[nameID] = value;
        public void SetTexture(int nameID, Texture value) => Values.textures[nameID] = value;
        public Texture GetTexture(int nameID) => Values.GetTexture(nameID);

        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public void SetTextureOffset(int nameID, Vector2 value) { var st = Values.GetST(nameID); Values.textureST[nameID] = new Vector4(st.x, st.y, value.x, value.y); }
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public void SetTextureScale(int nameID, Vector2 value) { var st = Values.GetST(nameID); Values.textureST[nameID] = new Vector4(value.x, value.y, st.z, st.w); }

        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);

        public void SetOverrideTag(string tag, string val) { if (string.IsNullOrEmpty(val)) Tags.Remove(tag); else Tags[tag] = val; }

        // Instantiate copies a material member by member; the copy takes its own tables on first use.
        internal ShaderValues Values { get { Own(); return m_values; } }
        HashSet<string> Keywords { get { Own(); return m_keywords; } set { Own(); m_keywords = value; } }
        Dictionary<string, string> Tags { get { Own(); return m_tags; } }
        void Own()
        {
            if (ReferenceEquals(m_owner, this)) return;
            m_owner = this;
            var values = new ShaderValues();
            m_values.CopyTo(values);
            m_values = values;
            m_keywords = new HashSet<string>(m_keywords);
            m_tags = new Dictionary<string, string>(m_tags);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderValues m_values = new ShaderValues();

        public bool isEmpty => m_values.isEmpty;
        public void Clear() => m_values.Clear();

        /// <summary>
        /// Only floats and colours can be set on this block, and nothing can be read back, unlike
        /// Unity's block, which also sets and gets vectors, textures and matrices.
        /// </summary>
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_values.floats[nameID] = value;
        public void SetColor(int nameID, Color value) => m_values.vectors[nameID] = value;
    }
}
