// Stand-in for Unity's object copying (Object.Instantiate), written for this project: copies a
// GameObject with its children and components, and the components' serialized fields; references
// into the copied hierarchy point at the copies, other references are shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Copies objects as Instantiate does. The fields copied are those Unity serializes: public or
    /// [SerializeField], not readonly or [NonSerialized], not delegates or dictionaries-like
    /// collections (those keep the value the new object's constructor gives). Fields of the
    /// stand-in's own classes are all copied. Arrays, lists and [Serializable] classes are copied
    /// deep (up to 10 levels); other objects are shared.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly s_StandIn = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    EngineLoop.CallMessage(copy, EngineLoop.Msg.Awake);
                    EngineLoop.CallMessage(copy, EngineLoop.Msg.OnEnable);
                }
                return copy;
            }

            var pairs = new List<(Component, Component)>();
            Transform src = srcGo.m_Transform, root = CloneTree(src, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map, 0);
            var go = root.m_GameObject;
            go.name = srcGo.name + "(Clone)";
            go.m_Scene = SceneManager.SceneForNewObjects;
            if (parent != null)
            {
                root.m_Parent = parent;
                parent.m_Children.Add(root);
            }
            if (position.HasValue)
            {
                root.position = position.Value;
                root.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                root.position = src.position;
                root.rotation = src.rotation;
            }
            if (go.RootScene != null) EngineLoop.RegisterHierarchy(root);
            if (go.activeInHierarchy) EngineLoop.HierarchyActiveChanged(go, true);
            return map[original] as Object;
        }

        static Transform CloneTree(Transform src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var srcGo = src.m_GameObject;
            var go = new GameObject(srcGo.name, (SceneData)null, src is RectTransform);
            go.layer = srcGo.layer;
            go.tag = srcGo.tag;
            go.hideFlags = srcGo.hideFlags;
            go.m_ActiveSelf = srcGo.m_ActiveSelf;
            go.m_Placeholder = srcGo.m_Placeholder;
            go.m_WireContext = srcGo.m_WireContext;
            var t = go.m_Transform;
            map[srcGo] = go;
            map[src] = t;
            t.m_LocalPosition = src.m_LocalPosition;
            t.m_LocalRotation = src.m_LocalRotation;
            t.m_LocalScale = src.m_LocalScale;
            if (src is RectTransform srt && t is RectTransform rt)
            {
                rt.anchorMin = srt.anchorMin;
                rt.anchorMax = srt.anchorMax;
                rt.sizeDelta = srt.sizeDelta;
                rt.pivot = srt.pivot;
            }
            for (int i = 1; i < srcGo.m_Components.Count; i++)
            {
                var from = srcGo.m_Components[i];
                var to = (Component)New(from.GetType());
                to.m_GameObject = go;
                if (from is Behaviour fb) ((Behaviour)to).SetEnabledSilently(fb.enabled);
                go.m_Components.Add(to);
                map[from] = to;
                pairs.Add((from, to));
            }
            foreach (var child in src.m_Children)
            {
                var c = CloneTree(child, map, pairs);
                c.m_Parent = t;
                t.m_Children.Add(c);
            }
            return t;
        }

        static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            var obj = RuntimeHelpers.GetUninitializedObject(type);
            (obj as Object)?.InitUnconstructed();
            return obj;
        }

        static bool IsCore(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
        }

        /// <summary>The fields of the type (and its bases up to the engine's core classes) that are copied.</summary>
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var found)) return found;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && !IsCore(t); t = t.BaseType)
                {
                    bool standIn = t.Assembly == s_StandIn;
                    foreach (var f in t.GetFields(Declared))
                    {
                        if (f.IsNotSerialized || IsDelegateLike(f.FieldType)) continue;
                        if (standIn || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !IsOtherCollection(f.FieldType)))
                            list.Add(f);
                    }
                }
                found = list.ToArray();
                s_Fields[type] = found;
                return found;
            }
        }

        static bool IsDelegateLike(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsDelegateLike(t.GetElementType());
            if (t.IsGenericType)
            {
                foreach (var a in t.GetGenericArguments()) if (typeof(Delegate).IsAssignableFrom(a)) return true;
            }
            return false;
        }

        static bool IsOtherCollection(Type t)
        {
            return typeof(IEnumerable).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t)
                && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in FieldsOf(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            // Past 10 levels of nesting this stub gives the copy the original's object itself,
            // whereas Unity never lets a plain (non-engine) object be shared between an original
            // and its copy.
            if (t.IsValueType || v is string || depth >= 10) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (var e in list) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (DictionaryEntry e in dict) copy[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            if ((t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == s_StandIn) && !(v is IEnumerable))
            {
                var copy = New(t);
                map[v] = copy;
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            // Objects of any other class are shared with the original here, unlike Unity, which
            // does not copy a field whose class is not [Serializable], so the copy keeps whatever
            // its own constructor set.
            return v;
        }
    }
}
