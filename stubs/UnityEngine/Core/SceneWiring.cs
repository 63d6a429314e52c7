// Stand-in for what Unity's scenes and prefabs hold, written for this project. No scene or prefab
// is written here, so their objects are made from class names, and their references are blank
// placeholders. This is the one mechanism for it; two paths use it:
//  - scene objects: SceneWiring.CreateSceneObject(name, classNames), which the host's
//    SceneManager.sceneBuilder calls for the classes that a scene holds;
//  - prefabs from Resources: a component asked from Resources.Load without a file, and a prefab
//    described by a file "<path>.prefab.txt" under the resources folder (format below).
// After a component of a game class (a class not of this stand-in) is created on one of these
// paths, and before its Awake, each of its serialized fields (public or [SerializeField], not
// static, readonly or [NonSerialized]) that is null gets what Unity's serializer would give it:
//  - a Component type: a child object named after the field carrying that component (a UI type
//    gets a RectTransform; for an abstract type a concrete one: Graphic -> Image, TMP_Text ->
//    TextMeshProUGUI, else the first concrete class of its assembly; an interface gets nothing);
//    a child of that name already holding the type (from a prefab file) is used instead;
//  - a GameObject: a blank active child object named after the field;
//  - a field whose name says "prefab" or "template": an asset instead (an object in no scene, not
//    updated, used only to be copied by Instantiate), holding the component for a Component type;
//  - ScriptableObject, AudioClip, Sprite, Texture, Material and other assets: a blank instance;
//  - arrays and List<T>: empty; strings: ""; [Serializable] classes: a new instance, filled too.
// Placeholders of game classes are filled in turn, down to MaxDepth; placeholders of the stand-in's
// own classes (Image, Text, ...) keep their defaults. Missing art is a blank placeholder.
//
// Prefab description file "<resource path>.prefab.txt": one entry per line, '#' starts a comment.
//   ClassName           a component on the current object (full or short class name)
//   - ChildName         a child object; the lines indented deeper below it describe it
// The root is the prefab itself. A class not in the build is logged and left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Makes scene objects and prefabs from class names and fills their references with placeholders.</summary>
    public static class SceneWiring
    {
        /// <summary>How deep placeholders of game classes are filled in turn (the created components are depth 0).</summary>
        public const int MaxDepth = 2;

        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly s_StandIn = typeof(Object).Assembly;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        /// <summary>
        /// Creates a root object in the scene being loaded (else the active one) holding the named
        /// classes in order, fills their references, then activates it (Awake, OnEnable). A class
        /// not in the build is logged and left out.
        /// </summary>
        public static GameObject CreateSceneObject(string name, params string[] classNames)
        {
            var go = new GameObject(name, SceneManager.SceneForNewObjects);
            go.m_ActiveSelf = false;
            foreach (var className in classNames) AddNamed(go, className, name);
            WireTree(go.m_Transform);
            go.SetActive(true);
            return go;
        }

        /// <summary>A class by full name ("QuateVia.EkapeliInitializer") or short name, game classes first.</summary>
        public static Type FindType(string name)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var known)) return known;
            }
            Type found = null, standIn = null;
            foreach (var asm in Assemblies())
            {
                Type t = asm.GetType(name, false);
                if (t == null)
                {
                    try
                    {
                        foreach (var e in asm.GetTypes()) if (e.Name == name && !e.IsNested) { t = e; break; }
                    }
                    catch (ReflectionTypeLoadException) { }
                }
                if (t == null) continue;
                if (asm == s_StandIn) standIn = t;
                else { found = t; break; }
            }
            found = found ?? standIn;
            if (found != null) lock (s_Types) s_Types[name] = found;
            return found;
        }

        /// <summary>The loaded assemblies that may hold components (the game's references loaded first).</summary>
        static IEnumerable<Assembly> Assemblies()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                foreach (var r in entry.GetReferencedAssemblies())
                {
                    try { Assembly.Load(r); } catch (IOException) { } catch (BadImageFormatException) { }
                }
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                string n = asm.GetName().Name;
                if (asm.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit")) continue;
                yield return asm;
            }
        }

        static void AddNamed(GameObject go, string className, string where)
        {
            Type t = FindType(className);
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
            {
                Debug.LogWarning(where + ": class " + className + " is not in the build; left out");
                return;
            }
            go.AddComponent(t);
        }

        /// <summary>Reads a prefab description file into a template object (an asset in no scene).</summary>
        internal static GameObject LoadPrefabFile(string file, string assetName)
        {
            var root = GameObject.NewAsset(assetName);
            var stack = new List<(int indent, GameObject go)> { (-1, root) };
            foreach (var raw in File.ReadAllLines(file))
            {
                int hash = raw.IndexOf('#');
                string line = (hash >= 0 ? raw.Substring(0, hash) : raw).TrimEnd();
                string entry = line.Trim();
                if (entry.Length == 0) continue;
                int indent = line.Length - line.TrimStart().Length;
                while (stack.Count > 1 && stack[stack.Count - 1].indent >= indent) stack.RemoveAt(stack.Count - 1);
                var owner = stack[stack.Count - 1].go;
                if (entry.StartsWith("-"))
                    stack.Add((indent, NewChild(owner, entry.Substring(1).Trim(), owner.m_Transform is RectTransform)));
                else
                    AddNamed(owner, entry, "Prefab " + assetName);
            }
            WireTree(root.m_Transform);
            return root;
        }

        /// <summary>Fills the references of every game component that the hierarchy holds now (depth 0).</summary>
        internal static void WireTree(Transform t)
        {
            var found = new List<Component>();
            Collect(t, found);
            foreach (var c in found) Wire(c, c.m_GameObject, 0);
        }

        static void Collect(Transform t, List<Component> found)
        {
            foreach (var c in t.m_GameObject.m_Components) if (IsGameClass(c.GetType())) found.Add(c);
            foreach (var child in t.m_Children) Collect(child, found);
        }

        static bool IsGameClass(Type t) { return t.Assembly != s_StandIn; }

        /// <summary>Fills the null serialized fields of the object (a component or a serializable value).</summary>
        internal static void Wire(object target, GameObject owner, int depth)
        {
            for (var t = target.GetType(); t != null && t.Assembly != s_StandIn && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0 || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                    object value = f.GetValue(target);
                    if (value != null && !(value is Object o && !o)) continue;
                    object blank = Blank(f.FieldType, f.Name, owner, depth);
                    if (blank != null) f.SetValue(target, blank);
                }
            }
        }

        /// <summary>What the serializer gives a field of this type that nothing set; null for types it does not keep.</summary>
        static object Blank(Type type, string fieldName, GameObject owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type)) return Placeholder(type, fieldName, owner, depth);
            if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(IEnumerable).IsAssignableFrom(type) && !type.Assembly.GetName().Name.StartsWith("System") && type.Assembly != typeof(object).Assembly
                && type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
            {
                // Unity's serializer stops nesting plain classes at a depth of about 7.
                if (depth > 6) return null;
                object value = Activator.CreateInstance(type, true);
                if (IsGameClass(type)) Wire(value, owner, depth + 1);
                return value;
            }
            return null;
        }

        static bool LooksLikePrefab(string fieldName)
        {
            return fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || fieldName.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static Object Placeholder(Type type, string fieldName, GameObject owner, int depth)
        {
            string name = fieldName.TrimStart('_');
            if (type == typeof(GameObject) || type == typeof(Object))
                return LooksLikePrefab(fieldName) ? GameObject.NewAsset(name) : NewChild(owner, name, owner.m_Transform is RectTransform);

            if (typeof(Component).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type);
                if (concrete == null) return null;
                var existing = owner.m_Transform.Find(name);
                if (existing != null && existing.m_GameObject.GetComponent(concrete) is Component found) return found;
                bool rect = type == typeof(RectTransform) || owner.m_Transform is RectTransform;
                var go = LooksLikePrefab(fieldName) ? GameObject.NewAsset(name) : NewChild(owner, name, rect);
                var c = go.AddComponent(concrete);
                if (c != null && IsGameClass(concrete) && depth < MaxDepth) Wire(c, go, depth + 1);
                return c;
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type);
                if (concrete == null) return null;
                var so = ScriptableObject.CreateInstance(concrete);
                so.name = name;
                if (IsGameClass(concrete) && depth < MaxDepth) Wire(so, owner, depth + 1);
                return so;
            }

            Object asset = null;
            if (type == typeof(Material)) asset = new Material((Shader)null);
            else if (type == typeof(Texture)) asset = new Texture2D();
            else if (!type.IsAbstract && type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
                asset = (Object)Activator.CreateInstance(type, true);
            if (asset != null) asset.name = name;
            return asset;
        }

        /// <summary>The type itself, or for an abstract class the first concrete class of its assembly deriving from it.</summary>
        static Type Concrete(Type type)
        {
            if (type.IsInterface) return null;
            if (!type.IsAbstract) return type;
            if (type == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
            if (type == typeof(UI.Graphic) || type == typeof(UI.MaskableGraphic)) return typeof(UI.Image);
            try
            {
                foreach (var t in type.Assembly.GetTypes())
                {
                    if (!t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t)) return t;
                }
            }
            catch (ReflectionTypeLoadException) { }
            return null;
        }

        /// <summary>A child object (in the parent's scene, or an asset child) linked under the parent.</summary>
        static GameObject NewChild(GameObject parent, string name, bool rect)
        {
            var scene = parent.RootScene;
            var go = new GameObject(name, (SceneData)null, rect);
            go.m_Transform.m_Parent = parent.m_Transform;
            parent.m_Transform.m_Children.Add(go.m_Transform);
            if (scene != null) EngineLoop.Register(go);
            return go;
        }
    }
}
