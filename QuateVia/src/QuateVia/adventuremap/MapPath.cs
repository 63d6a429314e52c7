using System;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// A path between two map nodes: a cubic curve from one node to the other through two control
    /// points. Level nodes are placed along it when it opens, and its nav path mesh then becomes
    /// walkable.
    /// </summary>
    [Serializable]
    public class MapPath {
        public static readonly Color OPEN_PATH_COLOR = new Color(1f, 0.85f, 0.3f, 1f);
        public static readonly Color CLOSED_PATH_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.6f);

        public int fromID;
        public int toID;
        public MapPathType type;

        [Tooltip("Curve control points, relative to the from and to node.")]
        public Vector3 fromTangent;
        public Vector3 toTangent;

        [NonSerialized]
        public MapNode from;
        [NonSerialized]
        public MapNode to;
        [NonSerialized]
        public LineRenderer pathLineRenderer;

        /// <summary>
        /// The nav path mesh of this path, found when the path is made walkable.
        /// </summary>
        [NonSerialized]
        public MapPathID navMeshModifier;

        private Vector3 FromPosition {
            get { return ResolveFrom() != null ? from.transform.position : Vector3.zero; }
        }

        private Vector3 ToPosition {
            get { return ResolveTo() != null ? to.transform.position : Vector3.zero; }
        }

        private MapNode ResolveFrom() {
            if (from == null && AdventureMap.HasInstance) {
                from = AdventureMap.Instance.NodeManager.FindMapNodeByID(fromID);
            }
            return from;
        }

        private MapNode ResolveTo() {
            if (to == null && AdventureMap.HasInstance) {
                to = AdventureMap.Instance.NodeManager.FindMapNodeByID(toID);
            }
            return to;
        }

        /// <summary>
        /// Puts the control points on the straight line, a third of the way from each end.
        /// </summary>
        public void SetToStraightLine() {
            Vector3 delta = ToPosition - FromPosition;
            fromTangent = delta / 3f;
            toTangent = -delta / 3f;
        }

        /// <summary>
        /// The point at curve parameter t (0 = from node, 1 = to node).
        /// </summary>
        public Vector3 GetPathPoint(float t) {
            t = Mathf.Clamp01(t);
            Vector3 p0 = FromPosition, p3 = ToPosition;
            Vector3 p1 = p0 + fromTangent, p2 = p3 + toTangent;
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        /// <summary>
        /// Length of the curve summed over 32 straight pieces.
        /// </summary>
        public float ApproximateLength() {
            const int pieces = 32;
            float length = 0f;
            Vector3 previous = GetPathPoint(0f);
            for (int i = 1; i <= pieces; i++) {
                Vector3 point = GetPathPoint(i / (float)pieces);
                length += (point - previous).magnitude;
                previous = point;
            }
            return length;
        }

        /// <summary>
        /// The point at the given share (0..1) of the path's length, so evenly spaced times give
        /// evenly spaced points. cachedCorners keeps the running lengths of the samples between
        /// calls; t is the curve parameter of the point.
        /// </summary>
        public Vector3 ComputePathPointEvenly(float time, ref float[] cachedCorners, float length, out float t, int samples) {
            samples = Mathf.Max(1, samples);
            if (cachedCorners == null || cachedCorners.Length != samples + 1) {
                cachedCorners = new float[samples + 1];
                Vector3 previous = GetPathPoint(0f);
                for (int i = 1; i <= samples; i++) {
                    Vector3 point = GetPathPoint(i / (float)samples);
                    cachedCorners[i] = cachedCorners[i - 1] + (point - previous).magnitude;
                    previous = point;
                }
            }

            float total = cachedCorners[samples];
            float wanted = Mathf.Clamp01(time) * (total > 0f ? total : length);
            int index = 1;
            while (index < samples && cachedCorners[index] < wanted) {
                index++;
            }
            float segment = cachedCorners[index] - cachedCorners[index - 1];
            float share = segment > 0f ? (wanted - cachedCorners[index - 1]) / segment : 0f;
            t = (index - 1 + Mathf.Clamp01(share)) / samples;
            return GetPathPoint(t);
        }

        /// <summary>
        /// Makes the path's nav path mesh walkable, so the next bake lets the avatar walk it.
        /// </summary>
        public void SetNavMeshWalkable() {
            if (navMeshModifier == null) {
                MapNode node = ResolveFrom() ?? ResolveTo();
                AdventureMap map = node != null ? node.ParentMap : AdventureMap.Instance;
                Transform holder = map != null ? map.transform.FindTransformInChildren(MapPathManager.NAV_PATH_HOLDER) : null;
                if (holder != null) {
                    foreach (var pathID in holder.GetComponentsInChildren<MapPathID>(true)) {
                        if (pathID.Matches(fromID, toID)) {
                            navMeshModifier = pathID;
                            break;
                        }
                    }
                }
            }
            if (navMeshModifier != null) {
                navMeshModifier.walkable = true;
            }
        }

        public void SetRuntimePathColor(Color color) {
            if (pathLineRenderer != null) {
                pathLineRenderer.startColor = color;
                pathLineRenderer.endColor = color;
            }
        }

        public override string ToString() {
            return "path " + fromID + " - " + toID + " (" + type + ")";
        }
    }
}
