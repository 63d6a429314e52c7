// Stand-in for Unity's GameObject, written for this project: components held on an object,
// activation, tags and layers, component searches, messages and the static finds.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Options of SendMessage: whether a missing receiver is an error.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    /// <summary>
    /// An object in a scene: holds a Transform and the components added to it. Objects made by
    /// Resources (prefab assets) belong to no scene: they are not updated and are only copied.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>The scene of a root object; null for assets. Children use their root's.</summary>
        internal SceneData m_Scene;
        /// <summary>
        /// Made by SceneWiring for content that no scene or prefab gives here: it carries any
        /// component that the game asks of it (GetComponent, GetComponentInChildren).
        /// </summary>
        internal bool m_Placeholder;
        /// <summary>Of a placeholder object: its level below the scene object or prefab copy, and the scene's module class.</summary>
        internal int m_WireDepth;
        internal Type m_WireContext;

        /// <summary>
        /// Any int is stored as the layer in this stub, while Unity accepts only 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag in this stub, while Unity rejects a tag that is not
        /// defined in the project's tag list and reports an error.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, SceneManager.SceneForNewObjects) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, SceneData scene, bool rect = false)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = scene;
            if (scene != null) EngineLoop.Register(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        /// <summary>True when this object and all its parents are active and it lives in a scene.</summary>
        public bool activeInHierarchy { get { return ActiveChain && RootScene != null && !m_Destroyed; } }

        /// <summary>True when this object and all its parents are active (scene or asset alike).</summary>
        internal bool ActiveChain
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                }
                return true;
            }
        }

        public Scene scene { get { return new Scene(RootScene); } }

        internal SceneData RootScene { get { return m_Transform.root.m_GameObject.m_Scene; } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.HierarchyActiveChanged(this, now);
        }

        // ---- Adding components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform)) return EnsureRectTransform();
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add " + componentType.Name + " to " + name);
                return null;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && Existing(componentType) != null)
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because it doesn't allow multiple instances of the same type.");
                return null;
            }
            if (NeedsRectTransform(componentType)) EnsureRectTransform();
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && Existing(t) == null) AddComponent(t);
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Behaviour b && activeInHierarchy) EngineLoop.AwakeAndEnable(b);
            return c;
        }

        static bool NeedsRectTransform(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns.StartsWith("UnityEngine.UI") || ns == "TMPro" || (ns == "UnityEngine" && t.Name == "Canvas");
        }

        /// <summary>Replaces a plain Transform with a RectTransform keeping its place and values.</summary>
        internal RectTransform EnsureRectTransform()
        {
            if (m_Transform is RectTransform rt) return rt;
            var old = m_Transform;
            rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var child in rt.m_Children) child.m_Parent = rt;
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            m_Transform = rt;
            m_Components[0] = rt;
            return rt;
        }

        // ---- Component searches ----

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            var found = Existing(type);
            // On a placeholder object a missing component is supplied by SceneWiring.Supply
            // instead of being absent. Unity's GetComponent gives null when the object has no
            // component of the type.
            return found == null && m_Placeholder ? SceneWiring.Supply(this, type) : found;
        }

        /// <summary>The first component of the type on this object, never supplied (the stand-in's own lookups).</summary>
        internal Component Existing(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal T Existing<T>() { return (T)(object)Existing(typeof(T)); }

        public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, 0)); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var found = Collect(type, includeInactive, 1, true);
            // When nothing is found in the subtree, a placeholder object again gets a component
            // supplied by SceneWiring. Unity gives null in that case.
            return found.Count > 0 ? found[0] : m_Placeholder ? SceneWiring.Supply(this, type) : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Collect(typeof(T), includeInactive, 1)); }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var c in Collect(typeof(T), includeInactive, 1)) results.Add((T)(object)c);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Collect(type, includeInactive, 1).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            var found = Collect(type, includeInactive, -1, true);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Components of <paramref name="type"/> on this object (direction 0), this object and its
        /// descendants depth first (1) or this object and its parents (-1).
        /// </summary>
        internal List<Component> Collect(Type type, bool includeInactive, int direction, bool firstOnly = false)
        {
            var result = new List<Component>();
            if (direction == 0)
            {
                foreach (var c in m_Components) if (type.IsInstanceOfType(c)) result.Add(c);
            }
            else if (direction > 0)
            {
                CollectDown(m_Transform, type, includeInactive, result, firstOnly);
            }
            else
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!includeInactive && !t.m_GameObject.ActiveChain) continue;
                    foreach (var c in t.m_GameObject.m_Components)
                    {
                        if (!type.IsInstanceOfType(c)) continue;
                        result.Add(c);
                        if (firstOnly) return result;
                    }
                }
            }
            return result;
        }

        static bool CollectDown(Transform t, Type type, bool includeInactive, List<Component> result, bool firstOnly)
        {
            var go = t.m_GameObject;
            if (!includeInactive && !go.ActiveChain) return false;
            foreach (var c in go.m_Components)
            {
                if (!type.IsInstanceOfType(c)) continue;
                result.Add(c);
                if (firstOnly) return true;
            }
            for (int i = 0; i < t.m_Children.Count; i++)
            {
                if (CollectDown(t.m_Children[i], type, includeInactive, result, firstOnly)) return true;
            }
            return false;
        }

        static T[] Cast<T>(List<Component> list)
        {
            var result = new T[list.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)(object)list[i];
            return result;
        }

        // ---- Messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (var t = m_Transform; t != null; t = t.m_Parent) received |= Send(t.m_GameObject, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Calls the method on every behaviour of an active object; true if one had it.</summary>
        static bool Send(GameObject go, string methodName, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool found = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour)) continue;
                MethodInfo mi = EngineLoop.FindMessageMethod(c.GetType(), methodName, value);
                if (mi == null) continue;
                found = true;
                EngineLoop.Invoke(mi, c, mi.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return found;
        }

        // ---- Static finds over the live objects ----

        /// <summary>An active object by name, or by path "Parent/Child" (leading '/' = root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rootOnly = name.StartsWith("/");
            string path = rootOnly ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in EngineLoop.LiveObjects())
            {
                if (go.name != first || !go.activeInHierarchy) continue;
                if ((rootOnly || slash >= 0) && go.m_Transform.m_Parent != null) continue;
                if (slash < 0) return go;
                var t = go.m_Transform.Find(path.Substring(slash + 1));
                if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            var all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, or null through
        /// FindGameObjectWithTag. Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var result = new List<GameObject>();
            foreach (var go in EngineLoop.LiveObjects())
            {
                if (go.tag == tag && go.activeInHierarchy) result.Add(go);
            }
            return result.ToArray();
        }
    }
}
