using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// A button choosing a shop (in the shop choice dialog): the shop it opens.
    /// </summary>
    public class ShopButton : MonoBehaviour {
        public ShopInventory shopInventoryPrefab;
    }
}
