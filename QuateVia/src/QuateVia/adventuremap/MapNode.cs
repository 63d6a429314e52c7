/*
 * Saveable map node that registers with and unregisters from the parent map's node manager,
 * skipping both inside the prefab editor, and reports its type from an attached MapNodeState.
 */
using UnityEngine;
using QuateVia.adventuremap.serialization;
using Prime31.GoKitLite;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [SelectionBase]
    public class MapNode : SaveableMapObject
    {
        public NodeType Type
        {
            get
            {
                var nodeState = GetComponent<MapNodeState>();
                if (nodeState != null) return nodeState.Type;
                // A node with no state component counts as an empty node.
                return NodeType.EmptyNode;
            }
        }

        internal override void RegisterToMap()
        {
            if (IsInPrefabEditor()) { return; }
            base.RegisterToMap();
            ParentMap.NodeManager.RegisterMapNode(this);
        }
        protected override void UnregisterFromMap()
        {
            if (IsInPrefabEditor()) { return; }

            if (Application.isPlaying)
            {
                // Path removal runs only in play mode. Unregistering reverses RegisterToMap, so
                // the base class comes last.
                ParentMap.PathManager.RemoveAllPathsForNode(mapObjectID, true);
            }
            ParentMap.NodeManager.UnregisterMapNode(this);

            base.UnregisterFromMap();
        }

    }

    
}
