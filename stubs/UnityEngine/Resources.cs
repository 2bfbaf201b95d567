// Stand-in for Unity's Resources, ScriptableObject and TextAsset: assets are read from the project's Assets/ folder in plain files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// A path is resolved to a file under Assets and read by its extension into a prefab tree, a
    /// JSON-filled object, a texture, a placeholder font or clip, or text, which is then cached per
    /// file and type. A ScriptableObject gets Awake and OnEnable whether it comes from
    /// CreateInstance or from an .asset file.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.RunAwake();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal void RunAwake()
        {
            var m = Lifecycle.FindMethod(GetType(), "Awake");
            m?.Invoke(this, null);
            Lifecycle.FindMethod(GetType(), "OnEnable")?.Invoke(this, null);
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) => m_bytes = Encoding.UTF8.GetBytes(text ?? "");
        internal TextAsset(byte[] bytes) => m_bytes = bytes;

        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }

        public byte[] bytes => m_bytes;
        public override string ToString() => text;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset => m_asset;
    }

    public static class Resources
    {
        /// <summary>
        /// Only Assets/Resources is searched, whereas Unity loads from every folder named Resources
        /// in the project.
        /// </summary>
        static string Folder => Path.Combine(Application.dataPath, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) => UnityStandIn.AssetFiles.Load(Folder, path, systemTypeInstance);

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load finishes before the request is returned, so it is done at once, unlike
            // Unity, which loads over later frames.
            var req = new ResourceRequest { m_asset = Load(path, type) };
            req.Complete();
            return req;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path)
        {
            // This gives a new empty object of the type, named after the path, not the engine's
            // built-in asset that Unity returns.
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return o;
        }

        /// <summary>
        /// This frees nothing here, while Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}

namespace UnityStandIn
{
    // The stand-in's asset files. Assets are plain files under Assets/: .prefab (a JSON tree of objects and
    // component fields), .asset (JSON of a ScriptableObject's or an engine object's fields), images (blank
    // placeholders of the image's size), fonts, audio, and anything else read as a TextAsset.
    public static class AssetFiles
    {
        static readonly Dictionary<(string, Type), UnityEngine.Object> s_cache = new Dictionary<(string, Type), UnityEngine.Object>();

        public static string Find(string folder, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var full = Path.Combine(folder, path);
            if (File.Exists(full)) return full;
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var stem = Path.GetFileName(full);
            return Directory.GetFiles(dir, stem + ".*").Where(f => !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem);
        }

        public static UnityEngine.Object Load(string folder, string path, Type type)
        {
            var file = Find(folder, path);
            return file == null ? null : LoadFile(file, type);
        }

        public static UnityEngine.Object LoadFile(string file, Type type)
        {
            var key = (file, type);
            if (s_cache.TryGetValue(key, out var cached) && cached) return cached;
            var asset = Read(file, type);
            if (asset != null)
            {
                if (!(asset is Component)) asset.name = Path.GetFileNameWithoutExtension(file);
                s_cache[key] = asset;
            }
            return asset;
        }

        static UnityEngine.Object Read(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            switch (ext)
            {
                case ".prefab":
                {
                    var root = PrefabReader.Read(file);
                    if (type.IsAssignableFrom(typeof(GameObject))) return root;
                    return typeof(Component).IsAssignableFrom(type) ? root.GetComponent(type) : null;
                }
                case ".asset":
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(file));
                    var t = doc.RootElement.TryGetProperty("$type", out var tn) ? TypeFinder.Find(tn.GetString()) : type;
                    if (t == null || t.IsAbstract || !type.IsAssignableFrom(t)) return null;
                    var o = (UnityEngine.Object)Activator.CreateInstance(t, true);
                    FieldJson.Fill(doc.RootElement, o, ObjectRef(null));
                    FieldJson.FillNulls(o);
                    if (o is ScriptableObject so) so.RunAwake();
                    return o;
                }
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd":
                {
                    var (w, h) = ImageSize(file);
                    var tex = new Texture2D(w, h);
                    tex.LoadImage(File.ReadAllBytes(file)); // the art's texels, as Unity imports them
                    if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
                    return type.IsAssignableFrom(typeof(Texture2D)) ? tex : null;
                }
                case ".ttf": case ".otf": return type.IsAssignableFrom(typeof(Font)) ? new Font(Path.GetFileNameWithoutExtension(file)) : null;
                // The clip is made from the file name only (one channel, 44100 samples at 44100
                // Hz), not from the file's sound as Unity imports it.
                case ".wav": case ".mp3": case ".ogg": return type.IsAssignableFrom(typeof(AudioClip)) ? AudioClip.Create(Path.GetFileNameWithoutExtension(file), 44100, 1, 44100, false) : null;
                default:
                    return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) : null;
            }
        }

        static (int, int) ImageSize(string file)
        {
            var b = File.ReadAllBytes(file);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P')
                return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            // Any image other than a PNG is taken as 2 by 2, whereas Unity uses the image's real
            // size.
            return (2, 2);
        }

        // Field values that name another object: {"ref":"Child/Path"} inside the prefab (with "component": that
        // component of the object), {"asset":"Assets/..."} a file.
        internal static Func<JsonElement, Type, object> ObjectRef(GameObject root) => (e, t) =>
        {
            if (e.ValueKind != JsonValueKind.Object) return null;
            if (root != null && e.TryGetProperty("ref", out var r))
            {
                var path = r.GetString();
                var go = string.IsNullOrEmpty(path) ? root : root.transform.Find(path)?.gameObject;
                if (go == null) return null;
                if (e.TryGetProperty("component", out var c)) return go.GetComponent(TypeFinder.Find(c.GetString()));
                if (t.IsAssignableFrom(typeof(GameObject))) return go;
                return go.GetComponent(t);
            }
            if (e.TryGetProperty("asset", out var a))
            {
                var p = a.GetString();
                var folder = Path.GetDirectoryName(Application.dataPath);
                return Load(folder, p, t);
            }
            return null;
        };
    }

    internal static class PrefabReader
    {
        public static GameObject Read(string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var fills = new List<(JsonElement, Component)>();
            var root = Build(doc.RootElement, null, fills);
            var refs = AssetFiles.ObjectRef(root);
            foreach (var (e, c) in fills) FieldJson.Fill(e, c, refs);
            foreach (var c in root.GetComponentsInChildren<Component>(true)) FieldJson.FillNulls(c);
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent, List<(JsonElement, Component)> fills)
        {
            var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject", false) { m_asset = parent == null };
            if (e.TryGetProperty("active", out var act)) go.m_activeSelf = act.GetBoolean();
            if (e.TryGetProperty("layer", out var layer)) go.layer = layer.GetInt32();
            if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (parent != null)
            {
                go.transform.m_parent = parent;
                parent.m_children.Add(go.transform);
            }
            if (e.TryGetProperty("rectTransform", out var rt) && rt.GetBoolean()) go.ReplaceTransform(typeof(RectTransform));
            if (e.TryGetProperty("components", out var comps))
                foreach (var ce in comps.EnumerateArray())
                {
                    var type = TypeFinder.Find(ce.GetProperty("type").GetString());
                    if (type == null) throw new InvalidDataException($"{file(e)}: no component type {ce.GetProperty("type").GetString()}");
                    var c = go.GetComponent(type) ?? go.AddComponent(type);
                    if (ce.TryGetProperty("fields", out var fields)) fills.Add((fields, c));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) Build(ch, go.transform, fills);
            return go;
        }

        static string file(JsonElement e) => e.TryGetProperty("name", out var n) ? n.GetString() : "prefab";
    }
}
