using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Keeps the nodes of the map (registered by the nodes themselves) and the level nodes now
    /// showing, and activates a node when the player reaches it.
    /// </summary>
    [DisallowMultipleComponent]
    public class MapNodeManager : MonoBehaviour {
        private readonly List<MapNode> nodes = new List<MapNode>();
        private readonly List<MapLevelNode> levelStarNodes = new List<MapLevelNode>();

        /// <summary>
        /// Registered nodes, in registration order.
        /// </summary>
        public IList<MapNode> Nodes {
            get {
                nodes.RemoveAll(n => n == null);
                return nodes;
            }
        }

        /// <summary>
        /// Level nodes that are on the map now.
        /// </summary>
        public IList<MapLevelNode> LevelStarNodes {
            get {
                levelStarNodes.RemoveAll(n => n == null);
                return levelStarNodes;
            }
        }

        public void RegisterMapNode(MapNode node) {
            if (!nodes.Contains(node)) {
                nodes.Add(node);
            }
            var map = GetComponent<AdventureMap>();
            if (map != null) {
                map.PathManager.RefreshPathsForNode(node);
            }
        }

        public void UnregisterMapNode(MapNode node) {
            nodes.Remove(node);
        }

        /// <summary>
        /// The node whose map object ID is the given one (IDs can change while loading, so this
        /// looks at the current IDs).
        /// </summary>
        public MapNode FindMapNodeByID(int id) {
            if (id == 0) { return null; }
            foreach (MapNode node in Nodes) {
                if (node.mapObjectID == id) {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// The random nodes of the map; with onlyNotActivated those still waiting to be activated.
        /// </summary>
        public List<MapRandomNode> FindRandomNodes(bool onlyNotActivated) {
            var result = new List<MapRandomNode>();
            foreach (MapNode node in Nodes) {
                var randomNode = node.GetComponent<MapRandomNode>();
                if (randomNode != null && (!onlyNotActivated || !randomNode.Activated)) {
                    result.Add(randomNode);
                }
            }
            return result;
        }

        public void RegisterLevelStarNode(MapLevelNode node) {
            if (!levelStarNodes.Contains(node)) {
                levelStarNodes.Add(node);
            }
        }

        public void UnregisterLevelStarNode(MapLevelNode node) {
            levelStarNodes.Remove(node);
        }

        private void Update() {
            // The running quest of this map ends when its object is gone.
            var map = GetComponent<AdventureMap>();
            if (map != null && AdventureState.HasInstance() && AdventureState.Instance.QuestState != null) {
                AdventureState.Instance.QuestState.UpdateActiveQuest(map);
            }
        }

        /// <summary>
        /// The player reached the node: its state acts (OnActivate), and unless the node postpones
        /// it, the paths beyond it are opened.
        /// </summary>
        public static void NodeActivated(IdentifiableMapObject node) {
            if (node == null) { return; }
            var state = node.GetComponent<MapNodeState>();
            if (state != null) {
                state.OnActivate();
            }
            if ((state == null || !state.PostponeLevelCreation()) && AdventureState.HasInstance()) {
                AdventureState.Instance.QueueLevelCreation(node);
            }
        }
    }
}
