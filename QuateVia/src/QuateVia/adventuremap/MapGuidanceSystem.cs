/*
 * Guides the player on the map in two ways. HighlightMainRoute finds the active start and end
 * portal nodes, passes mainRoute along to the path manager's IsNodeReachable, and recolours the
 * listed paths that the level node holder's LevelPathState marks finished, or every listed path
 * when that state is absent. Each frame, while the arrow setting read in Awake or set by
 * OnGuideArrowsToggled is on, Update moves the arrow to the avatar and turns it flat toward the
 * nearest active level node. The last awakened instance becomes the static one and is cleared when
 * it is destroyed.
 */
using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Guides the player on the map: knows the main route from the start portal to the end portal
    /// (its lines drawn in the route colour) and, when the player's guide arrow setting is on,
    /// keeps an arrow at the avatar pointing to the nearest level node.
    /// </summary>
    public class MapGuidanceSystem : MonoBehaviour {
        public Color routeColor = new Color(1f, 1f, 0.6f, 1f);
        [Tooltip("Arrow kept at the avatar, pointing to the next level node.")]
        public GameObject guideArrow;

        private static MapGuidanceSystem _instance;
        /// <summary>
        /// Reused by every HighlightMainRoute call, which clears it first so paths from an earlier
        /// call don't stay in it.
        /// </summary>
        private readonly List<MapPath> mainRoute = new List<MapPath>();
        private bool arrowsOn;

        public static MapGuidanceSystem Instance {
            get { return _instance; }
        }

        public static bool HasInstance {
            get { return _instance != null; }
        }

        private void Awake() {
            _instance = this;
            var player = PlayerHandler.CurrentPlayer;
            // With no current player the arrow starts hidden; false is also the fallback given to
            // the setting lookup.
            arrowsOn = player != null && player.progress.GetSetting(ProgressID.showAdventureMapGuideArrowsSetting, false);
            if (guideArrow != null) { guideArrow.SetActive(arrowsOn); }
        }

        private void OnDestroy() {
            if (_instance == this) { _instance = null; }
        }

        /// <summary>
        /// Finds the route between the map's start and end portals and colours its opened paths.
        /// </summary>
        public void HighlightMainRoute(AdventureMap map) {
            mainRoute.Clear();
            // Zero means not found, so a portal whose ID is 0 counts as missing; with several
            // start portals, the last in node order wins.
            int start = 0, end = 0;
            foreach (MapNode node in map.NodeManager.Nodes) {
                var portal = node.GetComponent<MapPortalNode>();
                if (portal == null || !node.gameObject.activeSelf) { continue; }
                if (portal.portalType == MapPortalNode.PortalType.Start) { start = node.mapObjectID; }
                if (portal.portalType == MapPortalNode.PortalType.End) { end = node.mapObjectID; }
            }
            if (start == 0 || end == 0) { return; }

            map.PathManager.IsNodeReachable(start, end, null, mainRoute);

            var levelPaths = map.levelNodesHolder != null ? map.levelNodesHolder.GetComponent<LevelPathState>() : null;
            foreach (MapPath path in mainRoute) {
                if (levelPaths == null || levelPaths.HasFinishedPath(path)) {
                    path.SetRuntimePathColor(routeColor);
                }
            }
        }

        public void OnGuideArrowsToggled(bool value) {
            arrowsOn = value;
            if (guideArrow != null) { guideArrow.SetActive(value); }
        }

        private void Update() {
            if (!arrowsOn || guideArrow == null || !AvatarNavigator.HasInstance || !AdventureMap.HasInstance) { return; }

            Vector3 avatarPos = AvatarNavigator.Instance.transform.position;
            MapLevelNode nearest = null;
            // Squared distances are enough to pick the nearest node and need no square root.
            float best = float.MaxValue;
            foreach (MapLevelNode node in AdventureMap.Instance.NodeManager.LevelStarNodes) {
                if (!node.gameObject.activeInHierarchy) { continue; }
                float d = (node.transform.position - avatarPos).sqrMagnitude;
                if (d < best) { best = d; nearest = node; }
            }
            guideArrow.transform.position = avatarPos;
            if (nearest != null) {
                Vector3 direction = nearest.transform.position - avatarPos;
                // Flattened so the arrow turns only about the vertical axis; when the node is
                // right above or below the avatar, the length check skips LookRotation and the
                // arrow keeps its last heading.
                direction.y = 0f;
                if (direction.sqrMagnitude > 0.0001f) {
                    guideArrow.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
                }
            }
        }
    }
}
