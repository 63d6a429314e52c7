using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Hands work between threads: QueueOnMainThread, callable from any thread, runs the action
    /// on the main thread in the next frame; RunAsync runs an action on a pool thread. The
    /// queue is drained by the Loom object that Initialize puts on the persistent object.
    /// </summary>
    public class Loom : MonoBehaviour
    {
        private static Loom _current;
        private static readonly object queueLock = new object();
        private static List<Action> queued = new List<Action>();
        private static List<Action> running = new List<Action>();

        /// <summary>
        /// Creates the Loom object if it does not exist (again, after it was destroyed).
        /// </summary>
        public static void Initialize()
        {
            if (_current == null)
            {
                _current = Game.PersistentObject.AddOrGetComponent<Loom>();
            }
        }

        /// <summary>
        /// Queues the action for the main thread; it runs in the next frame, whichever thread
        /// queued it. Actions run in the order they were queued.
        /// </summary>
        public static void QueueOnMainThread(Action action)
        {
            if (action == null)
            {
                return;
            }
            lock (queueLock)
            {
                queued.Add(action);
            }
        }

        /// <summary>
        /// Runs the action on a pool thread; an exception it throws is logged.
        /// </summary>
        public static void RunAsync(Action action)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }

        private void Update()
        {
            // The lists are swapped under the lock, so actions queued while these run (from any
            // thread) wait for the next frame.
            lock (queueLock)
            {
                List<Action> swap = running;
                running = queued;
                queued = swap;
            }

            foreach (Action action in running)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            running.Clear();
        }

        private void OnDestroy()
        {
            if (_current == this)
            {
                _current = null;
            }
        }
    }
}
