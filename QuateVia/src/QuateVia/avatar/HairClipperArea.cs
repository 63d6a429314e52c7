/*
 * Tests whether a point, projected onto a clip plane, lies inside a rectangle centered on this
 * transform, with half-sizes along its scaled right and up axes.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class HairClipperArea : MonoBehaviour
    {
        public float areaRadiusX = 1f;
        public float areaRadiusY = 1f;

        public bool TestClipArea(Vector3 worldPos, float dist, Plane clipPlane)
        {
            var posOnPlane = Vector3.ProjectOnPlane(worldPos, clipPlane.normal);
            // Adding back the plane's offset puts the projection on the real plane before
            // measuring from this transform.
            var clipAreaEdge = posOnPlane - clipPlane.normal * clipPlane.distance - transform.position;

            var scale = transform.lossyScale;
            var radiusX = transform.right * areaRadiusX * scale.x;
            var radiusY = transform.up * areaRadiusY * scale.y;

            var dx = Vector3.Project(clipAreaEdge, radiusX);
            var dy = Vector3.Project(clipAreaEdge, radiusY);

            var clipAny = dx.sqrMagnitude <= radiusX.sqrMagnitude && dy.sqrMagnitude <= radiusY.sqrMagnitude;

            return clipAny;
        }
    }
}
