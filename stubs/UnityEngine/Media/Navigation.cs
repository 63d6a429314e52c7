// Stand-in for Unity's navigation (UnityEngine.AI: NavMesh, agents, paths, obstacles, surfaces), written for this project: it keeps its state and draws/plays/simulates nothing.
// There is no baked mesh: every point is on the mesh and every path is the straight line to its target.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position;
        public Vector3 normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public class NavMeshData : Object { }

    /// <summary>A path as its corner points and status.</summary>
    public class NavMeshPath
    {
        internal Vector3[] _corners = new Vector3[0];

        public Vector3[] corners { get { return (Vector3[])_corners.Clone(); } }
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        internal void SetStraight(Vector3 from, Vector3 to)
        {
            _corners = new[] { from, to };
            status = NavMeshPathStatus.PathComplete;
        }
    }

    public static class NavMesh
    {
        public static float avoidancePredictionTime = 2f;

        static readonly string[] Areas = { "Walkable", "Not Walkable", "Jump" };

        public static int GetAreaFromName(string areaName) { return Array.IndexOf(Areas, areaName); }

        /// <summary>Every point is on the mesh, so the nearest is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = areaMask, hit = true };
            return true;
        }
    }

    /// <summary>
    /// An agent: SetDestination/SetPath make it follow the path's corners at its speed, moving the
    /// transform each frame, until it is within stoppingDistance of the end.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        Vector3[] _corners = new Vector3[0];
        int _next;

        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool isStopped;
        public float height = 2f;
        public Vector3 velocity;

        public bool hasPath { get { return _corners.Length > 0; } }
        public bool isOnNavMesh { get { return enabled && gameObject.activeInHierarchy; } }

        /// <summary>The end of the path, or the agent's position without one.</summary>
        public Vector3 destination
        {
            get { return hasPath ? _corners[_corners.Length - 1] : transform.position; }
            set { SetDestination(value); }
        }

        /// <summary>The corner the agent is heading for.</summary>
        public Vector3 steeringTarget { get { return hasPath ? _corners[Math.Min(_next, _corners.Length - 1)] : transform.position; } }

        /// <summary>Distance along the rest of the path.</summary>
        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                Vector3 p = transform.position;
                float d = 0f;
                for (int i = _next; i < _corners.Length; i++) { d += Vector3.Distance(p, _corners[i]); p = _corners[i]; }
                return d;
            }
        }

        public NavMeshPath path
        {
            get { var p = new NavMeshPath(); if (hasPath) { p._corners = (Vector3[])_corners.Clone(); p.status = NavMeshPathStatus.PathComplete; } return p; }
            set { SetPath(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            var p = new NavMeshPath();
            CalculatePath(target, p);
            return SetPath(p);
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.SetStraight(transform.position, targetPosition);
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path._corners.Length == 0) { ResetPath(); return false; }
            _corners = (Vector3[])path._corners.Clone();
            _next = _corners.Length > 1 ? 1 : 0;
            return true;
        }

        public void ResetPath()
        {
            _corners = new Vector3[0];
            _next = 0;
            velocity = Vector3.zero;
        }

        /// <summary>Puts the agent at the position, dropping its path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            ResetPath();
            transform.position = newPosition;
            return true;
        }

        /// <summary>One frame of movement toward the next corners at speed, turning to face the way it goes.</summary>
        void Update()
        {
            if (!hasPath || isStopped || remainingDistance <= Math.Max(stoppingDistance, 1e-4f)) { velocity = Vector3.zero; return; }
            float move = speed * Time.deltaTime;
            Vector3 pos = transform.position, dir = Vector3.zero;
            while (move > 0f && _next < _corners.Length)
            {
                Vector3 to = _corners[_next] - pos;
                float len = to.magnitude;
                if (len > 1e-6f) dir = to / len;
                if (len <= move) { pos = _corners[_next]; move -= len; _next++; }
                else { pos += dir * move; move = 0f; }
            }
            velocity = dir * speed;
            if (updatePosition) transform.position = pos;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public float height = 2f;
        public Vector3 size = Vector3.one;
    }

    /// <summary>Builds the navigation mesh of its objects: the build makes (empty) mesh data at once.</summary>
    public class NavMeshSurface : MonoBehaviour
    {
        public NavMeshData navMeshData;

        public void BuildNavMesh() { navMeshData = new NavMeshData { name = "NavMesh" }; }

        /// <summary>Updates the data in the background: the operation is already done.</summary>
        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            navMeshData = data ?? new NavMeshData { name = "NavMesh" };
            return new DoneOperation();
        }

        class DoneOperation : AsyncOperation
        {
            public override bool isDone { get { return true; } }
        }
    }
}
