using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Keeps the nav mesh built around the avatar: when the avatar is placed far from where the
    /// mesh was last built, the map's nav mesh is built again there.
    /// </summary>
    public class LocalizedNavMesh : MonoBehaviour {
        [Tooltip("Rebuild when the position moves more than this from the last build point.")]
        public float rebuildDistance = 50f;

        private static LocalizedNavMesh _instance;
        private Vector3 lastBuildPosition;
        private bool built;

        /// <summary>
        /// The map's instance; one is made when the map has none.
        /// </summary>
        public static LocalizedNavMesh Instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<LocalizedNavMesh>();
                    if (_instance == null) {
                        _instance = new GameObject("LocalizedNavMesh").AddComponent<LocalizedNavMesh>();
                    }
                }
                return _instance;
            }
        }

        private void Awake() {
            _instance = this;
        }

        private void OnDestroy() {
            if (_instance == this) { _instance = null; }
        }

        public void UpdateNavMeshWithPosition(Vector3 position) {
            if (built && (position - lastBuildPosition).magnitude <= rebuildDistance) { return; }

            lastBuildPosition = position;
            built = true;
            transform.position = position;
            if (AdventureMap.HasInstance) {
                AdventureMap.Instance.PathManager.BakeNavMesh(false);
            }
        }
    }
}
