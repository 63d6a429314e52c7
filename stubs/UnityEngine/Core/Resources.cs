// Stand-in for Unity's Resources and TextAsset, written for this project: assets are read from the
// "Resources" folder beside the program (text files become TextAssets, JSON files fill
// ScriptableObjects and other assets); anything else comes back as a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>A text or binary file asset.</summary>
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        /// <summary>The content as UTF-8 text (a byte-order mark is dropped).</summary>
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return text; }
    }

    /// <summary>A Resources.LoadAsync in progress; the asset is there once it is done.</summary>
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    /// <summary>
    /// Loads assets by path (no extension) from <see cref="rootPath"/>. A .txt/.json/.bytes/.csv/.xml
    /// file is a TextAsset; a .json file asked as a ScriptableObject or another asset type (a
    /// mixer) fills a new instance of it; a "&lt;path&gt;.prefab.txt" file describes a prefab
    /// (SceneWiring). Without a file: null for a TextAsset, a template GameObject (prefab) for
    /// GameObject or untyped loads, one holding the asked component (its references filled by
    /// SceneWiring) for component types, a fresh instance for ScriptableObjects and other classes
    /// with a parameterless constructor; else null. Loaded assets are cached.
    /// </summary>
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml" };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        /// <summary>The resources folder (default: "Resources" beside the program); settable for tests.</summary>
        public static string rootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            string key = path + "|" + type.FullName;
            if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
            var asset = LoadUncached(path, type);
            if (asset != null) s_Cache[key] = asset;
            return asset;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        /// <summary>Loads on the next frame, then completes the request.</summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            EngineLoop.RunNextFrame(() =>
            {
                request.m_Asset = Load(path, type);
                request.Complete();
            });
            return request;
        }

        /// <summary>Drops the asset from the cache; the next Load reads it again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            var keys = new List<string>();
            foreach (var p in s_Cache) if (ReferenceEquals(p.Value, assetToUnload)) keys.Add(p.Key);
            foreach (var k in keys) s_Cache.Remove(k);
        }

        internal static void ClearCache() { s_Cache.Clear(); }

        static Object LoadUncached(string path, Type type)
        {
            string file = FindFile(path);
            string assetName = Path.GetFileName(path);
            string ext = file == null ? "" : Path.GetExtension(file).ToLowerInvariant();

            if (file != null && Array.IndexOf(s_TextExtensions, ext) >= 0 && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(file)) { name = assetName };

            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = assetName;
                if (ext == ".json") FillFromJson(so, file);
                SceneWiring.Wire(so, null, 0);
                EngineLoop.CallMessage(so, EngineLoop.Msg.Awake);
                EngineLoop.CallMessage(so, EngineLoop.Msg.OnEnable);
                return so;
            }

            // A missing text is null, as in Unity (callers test for it).
            if (file == null && type == typeof(TextAsset)) return null;

            bool prefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string description = prefab ? FindFile(path + ".prefab") : null;
            if (description != null)
            {
                var root = SceneWiring.LoadPrefabFile(description, assetName);
                return type == typeof(Object) || type == typeof(GameObject) ? root : (Object)root.GetComponentInChildren(type, true);
            }

            if (type == typeof(Object) || type == typeof(GameObject)) return SceneWiring.NewAsset(assetName, null);

            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
            {
                var component = SceneWiring.NewAsset(assetName, null).AddComponent(type);
                if (component != null) SceneWiring.WireTree(component.transform);
                return component;
            }

            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var obj = (Object)Activator.CreateInstance(type);
                obj.name = assetName;
                if (ext == ".json") FillFromJson(obj, file);
                return obj;
            }
            return null;
        }

        static void FillFromJson(object asset, string file)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                JsonFill.Fill(asset, doc.RootElement);
        }

        /// <summary>The file for a resource path, matched without extension (exact case first).</summary>
        static string FindFile(string path)
        {
            string dir = Path.Combine(rootPath, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string wanted = Path.GetFileName(path);
            string loose = null;
            foreach (var f in Directory.EnumerateFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string n = Path.GetFileNameWithoutExtension(f), full = Path.GetFileName(f);
                if (n == wanted || full == wanted) return f;
                if (loose == null && (string.Equals(n, wanted, StringComparison.OrdinalIgnoreCase) || string.Equals(full, wanted, StringComparison.OrdinalIgnoreCase))) loose = f;
            }
            return loose;
        }
    }

    /// <summary>Fills serialized fields (public or [SerializeField]) of an object from JSON.</summary>
    internal static class JsonFill
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static void Fill(object target, JsonElement json)
        {
            for (var t = target.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!TryGet(json, f.Name, out var value)) continue;
                    try
                    {
                        f.SetValue(target, Convert(value, f.FieldType));
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is ArgumentException || e is OverflowException)
                    {
                        Debug.LogWarning("JSON value of " + t.Name + "." + f.Name + " could not be read: " + e.Message);
                    }
                }
            }
        }

        static bool TryGet(JsonElement json, string name, out JsonElement value)
        {
            if (json.TryGetProperty(name, out value)) return true;
            foreach (var p in json.EnumerateObject())
            {
                if (!string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
                value = p.Value;
                return true;
            }
            return false;
        }

        internal static object Convert(JsonElement v, Type type)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), System.Globalization.CultureInfo.InvariantCulture) : v.GetDouble(), type);
            if (type.IsPrimitive)
                return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? long.Parse(v.GetString()) : v.GetInt64(), type);
            if (typeof(Object).IsAssignableFrom(type))
                return v.ValueKind == JsonValueKind.String ? Resources.Load(v.GetString(), type) : null;
            if (type.IsArray)
            {
                var elem = type.GetElementType();
                var arr = Array.CreateInstance(elem, v.GetArrayLength());
                int i = 0;
                foreach (var e in v.EnumerateArray()) arr.SetValue(Convert(e, elem), i++);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                var elem = type.GetGenericArguments()[0];
                foreach (var e in v.EnumerateArray()) list.Add(Convert(e, elem));
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object) throw new FormatException("expected an object for " + type.Name);
            object obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            Fill(obj, v);
            return obj;
        }
    }
}
