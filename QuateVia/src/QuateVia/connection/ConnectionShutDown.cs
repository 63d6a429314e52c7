/*
 * Holds weak references to registered server connections and shuts them down when this component
 * is destroyed. It does this in three passes over all live connections: first each queue is shut
 * down, then it waits for each connection's calls to finish, then each connection's ShutDown runs.
 * So every queue is shut down before any wait begins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.connection
{
    public class ConnectionShutDown : MonoBehaviour {

        /// <summary>
        /// Weak references let a connection be collected; collected ones are skipped at shutdown.
        /// </summary>
        private List<WeakReference> connections;

        void Start() {
            // Survives scene loads, so OnDestroy does not run on a scene change.
            DontDestroyOnLoad(this);
        }

        public void RegisterConnection(GraphoServerConnection connection) {
            if (connections == null) {
                connections = new List<WeakReference>();
            }
            connections.Add(new WeakReference(connection));
        }

        void OnDestroy() {
            if (connections != null) {
                foreach (WeakReference r in connections) {
                    if (r != null && r.IsAlive && r.Target != null) {
                        GraphoServerConnection connection = (GraphoServerConnection)r.Target;
                        connection.ShutDownQueue();
                    }
                }
                foreach (WeakReference r in connections) {
                    if (r != null && r.IsAlive && r.Target != null) {
                        GraphoServerConnection connection = (GraphoServerConnection)r.Target;
                        connection.WaitUntilAllCallsFinish();
                    }
                }
                foreach (WeakReference r in connections) {
                    if (r != null && r.IsAlive && r.Target != null) {
                        GraphoServerConnection connection = (GraphoServerConnection)r.Target;
                        connection.ShutDown();
                    }
                }
                // The list is cleared after the third pass, so a second OnDestroy would find
                // nothing to shut down.
                connections.Clear();
            }
        }
        
    }
}
