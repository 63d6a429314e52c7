/*
 * Flattens a hair mesh onto a clipping plane and later puts its original vertices back. Both jobs
 * are deferred to LateUpdate. ClipMesh and RestoreMesh only record a request and enable the
 * component, and LateUpdate carries out that request and disables the component again. DoClip
 * keeps the original vertex array, which DoRestore writes back before ResetHair clears every
 * reference. An optional HairClipperArea on the clip transform limits which vertices move.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class HairClipper : MonoBehaviour
    {
        enum ScheduledClip
        {
            None,
            Clip,
            Restore
        }

        MeshFilter targetMeshFilter;
        Vector3[] sourceVertices = null;
        Vector3[] targetVertices = null;
        Mesh targetMesh = null;
        Transform targetTransform;
        /// <summary>
        /// Starts as None. Only one request is held, and a later request replaces an earlier one.
        /// </summary>
        ScheduledClip scheduledClip = 0;
        Transform clipTransform;
        public bool clipped { get; private set; }

        public void ClipMesh(Transform clipMeshTransform, Transform hairTransform)
        {
            // A pending restore runs immediately so the previously clipped mesh gets its vertices
            // back before the stored references are replaced.
            if (scheduledClip == ScheduledClip.Restore)
            {
                DoRestore();
            }

            scheduledClip = ScheduledClip.Clip;
            clipTransform = clipMeshTransform;
            targetTransform = hairTransform;
            targetMeshFilter = hairTransform.GetComponent<MeshFilter>();
            // Enabling the component lets the next LateUpdate carry out the request.
            enabled = true;
        }

        void LateUpdate()
        {
            switch (scheduledClip)
            {
                case ScheduledClip.Clip:
                    DoClip();
                    // The Clip case clears the request here. The Restore case clears it inside
                    // DoRestore.
                    scheduledClip = ScheduledClip.None;
                    break;
                case ScheduledClip.Restore:
                    DoRestore();
                    break;
                case ScheduledClip.None:
                default:
                    break;
            }

            // The component turns itself off after each pass, so it does nothing until the next
            // request.
            enabled = false;
        }

        void DoRestore()
        {
            if (targetMesh != null)
            {
                // These checks only log. The saved array is assigned to the mesh afterwards either
                // way.
                if (sourceVertices == null || sourceVertices.Length < 3)
                {
                    Debug.LogError("Invalid source vertices, can't restore!");
                }
                else
                {
                    InvalidVertex invalidReason;
                    for (int i = 0; i < sourceVertices.Length; i++)
                    {
                        if (!SanityCheckVertex(sourceVertices[i], out invalidReason))
                        {
                            Debug.LogWarning("Source vertex " + i + "/" + sourceVertices.Length + " on "
                                + targetMesh.name + " is invalid: " + invalidReason);
                        }
                    }
                }
                targetMesh.vertices = sourceVertices;
                targetMesh.RecalculateBounds();
            }

            // The request must be cleared first because ResetHair returns early while a restore is
            // pending, and would otherwise keep all references.
            scheduledClip = ScheduledClip.None;
            ResetHair();
        }

        enum InvalidVertex
        {
            OK,
            NaN,
            PosInf,
            NegInf
        }

        void DoClip()
        {
            // If any needed reference is missing, the clip is abandoned and the clipper returns to
            // its idle state.
            if (clipTransform == null || targetMeshFilter == null || targetMeshFilter.transform == null ||
                targetMeshFilter.mesh == null || targetMeshFilter.mesh.vertices == null)
            {
                Debug.LogWarning("Hair clipper reseted(?) but trying to do a clip.");
                clipped = false;
                enabled = false;
                scheduledClip = ScheduledClip.None;
                return;
            }

            HairClipperArea clipArea = clipTransform.GetComponent<HairClipperArea>();

            // normal for our clipping plane
            Vector3 normal = clipTransform.forward;

            // make sure we're pointing outwards
            if (normal.y > 0)
                normal *= -1;

            // The normal is flipped so its y is never positive. The plane passes through the clip
            // transform's position.
            Plane plane = new Plane(normal, clipTransform.position);
            targetTransform = targetMeshFilter.transform;
            // MeshFilter.mesh gives this renderer its own mesh instance, so the edits leave the
            // shared asset alone. Mesh.vertices returns a copy, which is kept for restoring.
            targetMesh = targetMeshFilter.mesh;
            sourceVertices = targetMesh.vertices;
            targetVertices = new Vector3[sourceVertices.Length];

            Vector3 planeShift = normal * 0.001f; // Magic num

            // For every vertex in the mesh
            for (int i = 0; i < sourceVertices.Length; i++)
            {
                Vector3 lv = sourceVertices[i];
                Vector3 worldVert = targetTransform.TransformPoint(lv);

                // move all vertices in front of the plane to the plane; ones
                // behind the plane can be moved too, but then they're gonna be invisible anyway
                bool point_on_side_clippingplaenormab = plane.GetSide(worldVert);
                // Only vertices on the negative side of the plane, opposite the normal, are moved.
                // Vertices on the positive side are kept as they are.
                if (!point_on_side_clippingplaenormab)
                {
                    // NOTE: Doesn't seem to work when the mesh is behind the clipping plane
                    float distToPlane = plane.GetDistanceToPoint(worldVert);

                    // With an area component, vertices outside its rectangle stay put. Without
                    // one, every negative-side vertex is moved.
                    if (clipArea != null && !clipArea.TestClipArea(worldVert, distToPlane, plane))
                    {
                        targetVertices[i] = lv;
                        continue;
                    }

                    // distToPlane is negative here. For example, -0.05 moves the vertex 0.05 along
                    // the normal onto the plane, and planeShift adds 0.001 more.
                    worldVert -= normal * distToPlane - planeShift;
                    targetVertices[i] = targetTransform.InverseTransformPoint(worldVert);
                }
                else
                {
                    targetVertices[i] = lv;
                }

                InvalidVertex invalidReason;
                // Invalid results are logged but still written to the mesh.
                if (!SanityCheckVertex(targetVertices[i], out invalidReason))
                {
                    Debug.LogWarning("Clipped vertex " + i + "/" + sourceVertices.Length + " on "
                        + targetMesh.name + " is invalid: " + invalidReason);
                }
            }
            targetMesh.vertices = targetVertices;
            targetMesh.RecalculateBounds();
            // clipped stays true until ResetHair runs without a pending restore.
            clipped = true;
        }

        /// <summary>
        /// NaN is checked before negative and then positive infinity, so only the first failing
        /// kind is reported.
        /// </summary>
        static bool SanityCheckVertex(Vector3 v, out InvalidVertex result)
        {
            result = InvalidVertex.OK;

            if (float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z))
            {
                result = InvalidVertex.NaN;
                return false;
            }

            if (float.IsNegativeInfinity(v.x) || float.IsNegativeInfinity(v.y) || float.IsNegativeInfinity(v.z))
            {
                result = InvalidVertex.NegInf;
                return false;
            }

            if (float.IsPositiveInfinity(v.x) || float.IsPositiveInfinity(v.y) || float.IsPositiveInfinity(v.z))
            {
                result = InvalidVertex.PosInf;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces any pending clip, which then never runs. The restore happens in the next
        /// LateUpdate.
        /// </summary>
        public void RestoreMesh()
        {
            scheduledClip = ScheduledClip.Restore;
            enabled = true;
        }

        /// <summary>
        /// Everything is kept while a restore is pending so DoRestore can still write the saved
        /// vertices.
        /// </summary>
        public void ResetHair()
        {
            if (scheduledClip == ScheduledClip.Restore)
            {
                return;
            }
            targetMeshFilter = null;
            targetMesh = null;
            sourceVertices = null;
            targetVertices = null;
            targetTransform = null;
            clipTransform = null;

            clipped = false;
        }
    }
}
