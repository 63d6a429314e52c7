// Stand-in for Unity's coroutines and yield instructions, written for this project: coroutines run
// as a stack of enumerators stepped by EngineLoop; the yield instructions say when they go on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the objects a coroutine can yield to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_WaitUntil;
        internal int m_LastStepFrame;
        internal bool m_Done;

        internal Coroutine() { }
    }

    /// <summary>Waits the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Goes on at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Goes on after the next fixed step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A yield instruction that waits while <see cref="keepWaiting"/> is true, checked every frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>Waits the given seconds of unscaled time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_WaitUntil = -1f; }
    }

    /// <summary>
    /// An operation that ends later (scene loads, resource requests, web requests). A coroutine
    /// that yields it waits until <see cref="isDone"/>. Derived stand-ins may override isDone or
    /// call <see cref="Complete"/>, which also raises <see cref="completed"/>.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation() { }

        public virtual bool isDone { get { return m_Done; } }

        public virtual float progress
        {
            get { return isDone ? 1f : m_Progress; }
            protected internal set { m_Progress = value; }
        }

        /// <summary>For scene loads: while false, the load stops at progress 0.9 without activating.</summary>
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// Raised when the operation ends (for an overridden isDone, at the start of the frame
        /// that finds it done); a handler added after the end is called at once.
        /// </summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                    return;
                }
                m_Completed += value;
                EngineLoop.WatchCompletion(this);
            }
            remove { m_Completed -= value; }
        }

        /// <summary>Ends the operation and raises <see cref="completed"/>.</summary>
        public void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            m_Progress = 1f;
            RaiseCompleted();
        }

        internal void RaiseCompleted()
        {
            var handlers = m_Completed;
            m_Completed = null;
            handlers?.Invoke(this);
        }
    }

    public static partial class EngineLoop
    {
        enum Phase { Update, Fixed, EndOfFrame }

        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<AsyncOperation> s_Watched = new List<AsyncOperation>();

        internal static void WatchCompletion(AsyncOperation op)
        {
            if (!s_Watched.Contains(op)) s_Watched.Add(op);
        }

        /// <summary>Raises completed for watched operations whose (overridden) isDone became true.</summary>
        static void CheckWatched()
        {
            foreach (var op in s_Watched.ToArray())
            {
                if (!op.isDone) continue;
                s_Watched.Remove(op);
                Guard(op.RaiseCompleted);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy || owner.m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName, m_LastStepFrame = Time.frameCount };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Stops the owner's coroutines matching the enumerator, the handle or the method name (or all).</summary>
        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine handle, string methodName, bool all = false)
        {
            if (handle != null)
            {
                handle.m_Done = true;
                return;
            }
            foreach (var co in s_Coroutines)
            {
                if (co.m_Owner != (object)owner || co.m_Done) continue;
                if (all || (routine != null && co.m_Root == routine) || (methodName != null && co.m_MethodName == methodName)) co.m_Done = true;
            }
        }

        /// <summary>Runs the coroutine until it waits or ends; a yielded enumerator runs nested.</summary>
        static void Advance(Coroutine co)
        {
            co.m_Wait = null;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) co.m_Done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = y;
                if (y is WaitForSeconds w) co.m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.m_Wait;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (phase != Phase.Update) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_WaitUntil;
            if (w is Coroutine other) return other.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            return Time.frameCount > co.m_LastStepFrame;
        }

        static void StepCoroutines(Phase phase)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                var owner = co.m_Owner;
                if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
                {
                    co.m_Done = true;
                    continue;
                }
                if (!Ready(co, phase)) continue;
                co.m_LastStepFrame = Time.frameCount;
                Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }
    }
}
