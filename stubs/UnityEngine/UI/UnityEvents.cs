// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction), written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A call set in the editor (a scene or prefab description): the public method of the target
    /// component, with the event's argument, or with a fixed one when the call names it. A copy
    /// made by Instantiate calls the copy of its target.
    /// </summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;

        internal void Invoke(object[] eventArgs)
        {
            if (!target) return;
            foreach (var m in target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                var ps = m.GetParameters();
                if (m.Name != methodName || ps.Length > 1) continue;
                object[] args = ps.Length == 0 ? new object[0]
                    : argument != null ? new[] { SceneWiring.Parse(ps[0].ParameterType, argument) }
                    : eventArgs.Length == 1 && (eventArgs[0] == null || ps[0].ParameterType.IsInstanceOfType(eventArgs[0])) ? eventArgs : null;
                if (args == null) continue;
                // As Unity's call is a delegate, what the method throws reaches the caller unwrapped.
                m.Invoke(target, System.Reflection.BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
            Debug.LogError("No method " + methodName + " on " + target.GetType().Name + " for the event");
        }
    }

    /// <summary>
    /// The calls set in the editor, then the listeners added at run time, called in the order they
    /// were added; a listener added or removed during Invoke takes effect on the next Invoke.
    /// RemoveAllListeners leaves the editor's calls, as Unity's does.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        internal void Add(Delegate d) { if (d != null) listeners.Add(d); }
        internal void Remove(Delegate d) { listeners.RemoveAll(x => x.Equals(d)); }
        public void RemoveAllListeners() { listeners.Clear(); }
        internal Delegate[] Snapshot(params object[] args)
        {
            foreach (var call in persistentCalls.ToArray()) call.Invoke(args);
            return listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (var d in Snapshot(arg0)) ((UnityAction<T0>)d)(arg0); }
    }
}
