using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// A flat picture standing on the map (a level marker) that always faces the map camera, with
    /// its shadow on the ground.
    /// </summary>
    public class MapBillboard : MonoBehaviour {
        public Transform billboard;
        public Transform shadow;

        private void Awake() {
            if (billboard == null) {
                billboard = transform;
            }
        }

        private void LateUpdate() {
            Camera camera = AdventureMap.HasInstance ? AdventureMap.Instance.MapCamera : Camera.main;
            if (camera != null && billboard != null) {
                billboard.rotation = camera.transform.rotation;
            }
        }
    }
}
