namespace QuateVia.adventuremap {
    /// <summary>
    /// The shop card: played on the map, it opens the shop (the selector's UseShopCard).
    /// </summary>
    public class ShopMapCard : BaseMapCardBehaviour {
        public override void UseOnMap(Card card) {
            AdventureMapLevelSelector.Instance.UseShopCard(card);
        }
    }
}
