// Stand-in for Unity's player loop, written for this project: the one call that the host and the
// tests use to run frames, the registry of live objects, the life-cycle messages, activation and
// destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the engine's frames on the calling ("main") thread. Each frame: Time advances, Start
    /// runs once on new behaviours, then FixedUpdate, Update, coroutines, LateUpdate, the
    /// end-of-frame coroutines, and the objects destroyed during the frame go.
    /// </summary>
    public static partial class EngineLoop
    {
        /// <summary>Unscaled seconds one frame advances (default 1/60).</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        /// <summary>True once Application.Quit was called; RunFrames then runs nothing until Reset.</summary>
        public static bool Exited { get; private set; }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> s_PendingDestroy = new List<(Object, float)>();
        static readonly List<Action> s_NextFrame = new List<Action>();
        static Thread s_MainThread = Thread.CurrentThread;
        static float s_FixedAccumulator;
        static bool s_Running;

        /// <summary>Runs <paramref name="count"/> frames, stopping early once the application quits.</summary>
        public static void RunFrames(int count)
        {
            if (s_Running) throw new InvalidOperationException("EngineLoop.RunFrames is already running.");
            s_MainThread = Thread.CurrentThread;
            s_Running = true;
            try
            {
                for (int i = 0; i < count && !Exited; i++) Frame();
            }
            finally
            {
                s_Running = false;
            }
        }

        /// <summary>
        /// For tests: destroys every object (also those kept with DontDestroyOnLoad), drops
        /// coroutines, sets time back to 0, clears the exited flag, input and the PlayerPrefs held
        /// in memory, and starts again from one empty scene. SceneManager.sceneBuilder is kept.
        /// </summary>
        public static void Reset()
        {
            s_MainThread = Thread.CurrentThread;
            for (int pass = 0; pass < 3 && s_Objects.Count > 0; pass++)
            {
                foreach (var go in s_Objects.ToArray())
                {
                    if (go.m_Transform.m_Parent == null) DestroyNow(go);
                }
                s_Objects.RemoveAll(g => g.m_Destroyed);
            }
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_Watched.Clear();
            s_PendingDestroy.Clear();
            lock (s_NextFrame) s_NextFrame.Clear();
            s_FixedAccumulator = 0f;
            Time.Reset();
            Exited = false;
            PlayerPrefs.ClearMemory();
            Input.ResetInputAxes();
            Resources.ClearCache();
            SceneManager.ResetScenes();
        }

        internal static bool IsMainThread { get { return Thread.CurrentThread == s_MainThread; } }

        /// <summary>Runs the action on the main thread at the start of the next frame (any thread may call).</summary>
        internal static void RunNextFrame(Action action)
        {
            lock (s_NextFrame) s_NextFrame.Add(action);
        }

        static void Frame()
        {
            // Time moves on by the fixed FrameTime each frame here, not by the time that really
            // passed as in Unity.
            Time.Advance(FrameTime);
            Input.BeginFrame();
            Action[] queued;
            lock (s_NextFrame)
            {
                queued = s_NextFrame.ToArray();
                s_NextFrame.Clear();
            }
            foreach (var a in queued) Guard(a);
            CheckWatched();

            var behaviours = ActiveBehaviours();
            foreach (var b in behaviours)
            {
                if (b.m_Started || !IsRunning(b)) continue;
                b.m_Started = true;
                if (CallMessage(b, Msg.Start) is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine, null);
            }

            s_FixedAccumulator += Time.deltaTime;
            if (Time.fixedDeltaTime > 0f)
            {
                while (s_FixedAccumulator >= Time.fixedDeltaTime)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    Time.s_InFixedStep = true;
                    try
                    {
                        foreach (var b in behaviours) if (b.m_Started && IsRunning(b)) CallMessage(b, Msg.FixedUpdate);
                        StepCoroutines(Phase.Fixed);
                    }
                    finally
                    {
                        Time.s_InFixedStep = false;
                    }
                }
            }

            foreach (var b in behaviours) if (b.m_Started && IsRunning(b)) CallMessage(b, Msg.Update);
            StepCoroutines(Phase.Update);
            foreach (var b in behaviours) if (b.m_Started && IsRunning(b)) CallMessage(b, Msg.LateUpdate);
            StepCoroutines(Phase.EndOfFrame);
            ProcessDestroys();
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static bool IsRunning(Behaviour b)
        {
            return !b.m_Destroyed && b.enabled && b.m_GameObject != null && b.m_GameObject.activeInHierarchy;
        }

        static List<Behaviour> ActiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components)
                {
                    if (c is Behaviour b && b.enabled && b.m_Awoken) list.Add(b);
                }
            }
            return list;
        }

        static void Broadcast(Msg msg, object arg)
        {
            foreach (var b in ActiveBehaviours()) if (IsRunning(b)) CallMessage(b, msg, arg);
        }

        /// <summary>Quits: OnApplicationQuit on the behaviours, Application.quitting, PlayerPrefs saved.</summary>
        internal static void Quit()
        {
            if (Exited) return;
            Broadcast(Msg.OnApplicationQuit, null);
            Application.RaiseQuitting();
            PlayerPrefs.Save();
            // Unlike Unity, quitting here destroys no objects, so OnDisable and OnDestroy are not
            // called on the live behaviours after OnApplicationQuit.
            Exited = true;
        }

        // ---- Registry ----

        internal static void Register(GameObject go) { s_Objects.Add(go); }

        /// <summary>Registers an asset hierarchy that was moved under a live object.</summary>
        internal static void RegisterHierarchy(Transform t)
        {
            if (!s_Objects.Contains(t.m_GameObject)) s_Objects.Add(t.m_GameObject);
            foreach (var c in t.m_Children) RegisterHierarchy(c);
        }

        /// <summary>The live (scene) objects, in creation order.</summary>
        internal static List<GameObject> LiveObjects()
        {
            var list = new List<GameObject>(s_Objects.Count);
            foreach (var go in s_Objects)
            {
                if (!go.m_Destroyed && go.RootScene != null) list.Add(go);
            }
            return list;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            var result = new List<Object>();
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c)) result.Add(c);
                if (firstOnly && result.Count > 0) break;
            }
            return result;
        }

        // ---- Life-cycle messages (found by reflection, cached per type) ----

        internal enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationPause, OnApplicationFocus }

        static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> s_Named = new Dictionary<(Type, string, bool), MethodInfo>();
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static MethodInfo[] MessagesOf(Type type)
        {
            lock (s_Messages)
            {
                if (s_Messages.TryGetValue(type, out var found)) return found;
                var names = (Msg[])Enum.GetValues(typeof(Msg));
                found = new MethodInfo[names.Length];
                foreach (var m in names)
                {
                    var args = m == Msg.OnApplicationPause || m == Msg.OnApplicationFocus ? new[] { typeof(bool) } : Type.EmptyTypes;
                    for (var t = type; t != null && t != typeof(Object) && found[(int)m] == null; t = t.BaseType)
                        found[(int)m] = t.GetMethod(m.ToString(), Declared, null, args, null);
                }
                s_Messages[type] = found;
                return found;
            }
        }

        /// <summary>Calls the life-cycle method if the object's class has one; exceptions are logged.</summary>
        internal static object CallMessage(Object target, Msg msg, object arg = null)
        {
            var mi = MessagesOf(target.GetType())[(int)msg];
            if (mi == null) return null;
            return Invoke(mi, target, mi.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        /// <summary>A method by name taking no argument or one (preferring one when a value is given).</summary>
        internal static MethodInfo FindMessageMethod(Type type, string name, object value)
        {
            var key = (type, name, value != null);
            lock (s_Named)
            {
                if (s_Named.TryGetValue(key, out var found)) return found;
                for (var t = type; t != null && found == null; t = t.BaseType)
                {
                    MethodInfo none = null, one = null;
                    foreach (var mi in t.GetMethods(Declared))
                    {
                        if (mi.Name != name) continue;
                        int n = mi.GetParameters().Length;
                        if (n == 0) none = mi;
                        else if (n == 1 && (value == null || mi.GetParameters()[0].ParameterType.IsInstanceOfType(value))) one = mi;
                    }
                    found = value != null ? one ?? none : none ?? one;
                }
                s_Named[key] = found;
                return found;
            }
        }

        internal static object Invoke(MethodInfo mi, object target, object[] args)
        {
            try
            {
                return mi.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- Activation ----

        /// <summary>Awake (once) and then OnEnable when the behaviour is enabled on an active object.</summary>
        internal static void AwakeAndEnable(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                SceneWiring.BeforeAwake(b);
                CallMessage(b, Msg.Awake);
            }
            if (b.enabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy) CallEnable(b);
        }

        internal static void CallEnable(Behaviour b)
        {
            if (b.m_EnabledCalled) return;
            b.m_EnabledCalled = true;
            CallMessage(b, Msg.OnEnable);
        }

        internal static void CallDisable(Behaviour b)
        {
            if (!b.m_EnabledCalled) return;
            b.m_EnabledCalled = false;
            CallMessage(b, Msg.OnDisable);
        }

        /// <summary>The object's activeInHierarchy just became <paramref name="now"/>: tell its subtree.</summary>
        internal static void HierarchyActiveChanged(GameObject go, bool now)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour b) || b.m_Destroyed) continue;
                if (now)
                {
                    if (!go.activeInHierarchy) return;
                    AwakeAndEnable(b);
                }
                else
                {
                    CallDisable(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, null, null, null, true);
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf) HierarchyActiveChanged(child.m_GameObject, now);
            }
        }

        // ---- Destruction ----

        internal static void QueueDestroy(Object obj, float t)
        {
            foreach (var p in s_PendingDestroy) if (ReferenceEquals(p.obj, obj)) return;
            s_PendingDestroy.Add((obj, t > 0f ? Time.time + t : float.NegativeInfinity));
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = s_PendingDestroy.FindAll(p => p.at <= Time.time);
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.at <= Time.time);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        /// <summary>Destroys at once: OnDisable, OnDestroy, children with their parent.</summary>
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go.m_Transform, all);
                foreach (var g in all)
                {
                    if (!g.activeInHierarchy) continue;
                    foreach (var c in g.m_Components.ToArray()) if (c is Behaviour b) CallDisable(b);
                }
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components.ToArray())
                    {
                        if (!(c is Behaviour b)) continue;
                        if (b is MonoBehaviour mb) StopCoroutines(mb, null, null, null, true);
                        if (b.m_Awoken && !b.m_Destroyed) CallMessage(b, Msg.OnDestroy);
                    }
                }
                var parent = go.m_Transform.m_Parent;
                if (parent != null) parent.m_Children.Remove(go.m_Transform);
                foreach (var g in all)
                {
                    g.m_Destroyed = true;
                    foreach (var c in g.m_Components) c.m_Destroyed = true;
                }
                s_Objects.RemoveAll(g => g.m_Destroyed);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component comp)
            {
                if (comp is Behaviour b)
                {
                    CallDisable(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, null, null, null, true);
                    if (b.m_Awoken) CallMessage(b, Msg.OnDestroy);
                }
                comp.m_GameObject?.m_Components.Remove(comp);
                comp.m_Destroyed = true;
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    CallMessage(obj, Msg.OnDisable);
                    CallMessage(obj, Msg.OnDestroy);
                }
                obj.m_Destroyed = true;
            }
        }

        static void Collect(Transform t, List<GameObject> all)
        {
            all.Add(t.m_GameObject);
            foreach (var c in t.m_Children) Collect(c, all);
        }
    }
}
