using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Keeps an object standing on the terrain, raised by an offset.
    /// </summary>
    public class PlaceOnTerrain : MonoBehaviour {
        [Tooltip("Added to the terrain point the object is placed on.")]
        public Vector3 offset;

        [Tooltip("Turn the object up along the terrain normal.")]
        public bool alignToNormal;

        private void Start() {
            Place();
        }

        /// <summary>
        /// Moves the object onto the terrain below (or just above) it.
        /// </summary>
        public void Place() {
            Vector3 point, normal;
            int terrainID;
            if (GetTerrainPlacement(transform.position + Vector3.up * 5f, out point, out normal, out terrainID,
                1 << LayerMask.NameToLayer("Terrain"))) {
                transform.position = point + offset;
                if (alignToNormal) {
                    transform.rotation = Quaternion.FromToRotation(Vector3.up, normal) * transform.rotation;
                }
            }
        }

        /// <summary>
        /// Casts down from the position onto the layers of the mask. True when the hit surface is
        /// level (normal within 30 degrees of up); the point, normal and the hit object's instance
        /// ID come out, or the position itself, up and 0 when nothing is hit.
        /// </summary>
        public static bool GetTerrainPlacement(Vector3 position, out Vector3 point, out Vector3 normal, out int terrainID, int layerMask) {
            RaycastHit hit;
            if (Physics.Raycast(position, Vector3.down, out hit, 100f, layerMask)) {
                point = hit.point;
                normal = hit.normal;
                terrainID = hit.collider != null ? hit.collider.GetInstanceID() : 0;
                return Vector3.Angle(normal, Vector3.up) <= 30f;
            }
            point = position;
            normal = Vector3.up;
            terrainID = 0;
            return false;
        }
    }
}
