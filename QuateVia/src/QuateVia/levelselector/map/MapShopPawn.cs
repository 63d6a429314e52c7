using QuateVia.game;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// A shop on the map screen: activating it opens its shop.
    /// </summary>
    public class MapShopPawn : MapSpritePawn
    {
        public ShopInventory shopInventoryPrefab;

        public override void Activate()
        {
            if (shopInventoryPrefab == null) { return; }
            ShopScreen.shopInventory = shopInventoryPrefab;
            Game.Instance.ActivateModule(SceneName.ShopLevel);
        }
    }
}
