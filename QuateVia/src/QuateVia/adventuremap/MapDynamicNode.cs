/*
 * Dynamic map object that, on start, forwards clicks on its child clickable overlay to the node
 * manager as activation of this node; with no overlay, clicks never activate it.
 */
using UnityEngine;
using QuateVia;
using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    [SelectionBase]
    public class MapDynamicNode : serialization.DynamicMapObject
    {
        void Start()
        {
            var overlay = GetComponentInChildren<MapObjectClickable>();
            if (overlay != null)
            {
                overlay.onClick.AddListener(() => MapNodeManager.NodeActivated(this));
            }
        }
    }
}
