using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// What one shop sells: its cards in order. Only the first ones are on sale at first; each
    /// step of the shop's progress (AdvanceShopProgress, kept per shop in the player's progress)
    /// puts more on sale. In games whose shop progress is RandomAndFull everything is on sale.
    /// </summary>
    [CreateAssetMenu(menuName = "Shop/Shop Inventory")]
    public class ShopInventory : ScriptableObject {
        [Tooltip("Prefab IDs of the cards sold, in the order they go on sale.")]
        public List<int> cardIDs = new List<int>();

        public int initialItems = 4;
        public int itemsPerProgress = 2;

        /// <summary>
        /// Progress steps of the shop with the name for the current player.
        /// </summary>
        public static int GetShopProgress(string inventoryName) {
            Player player = PlayerHandler.CurrentPlayer;
            if (player == null) { return 0; }
            return player.progress.GetFromDictionary(ProgressID.shopProgressData, inventoryName, 0);
        }

        /// <summary>
        /// Moves the shop with the name one step on for the current player.
        /// </summary>
        public static void AdvanceShopProgress(string inventoryName) {
            Player player = PlayerHandler.CurrentPlayer;
            if (player == null || string.IsNullOrEmpty(inventoryName)) { return; }
            player.progress.PutToDictionary(ProgressID.shopProgressData, inventoryName, GetShopProgress(inventoryName) + 1,
                DataChangeImportance.Normal);
            player.progress.AddToList(ProgressID.ShopAvailableInventories, inventoryName, true);
        }

        /// <summary>
        /// The cards on sale now (known cards only, blacklisted ones left out).
        /// </summary>
        public List<CardInfo> GetAvailableCards() {
            int count = cardIDs.Count;
            if (GameSettings.shopSettings.progressType != ShopSettings.ProgressType.RandomAndFull)
            {
                count = Mathf.Min(count, initialItems + GetShopProgress(name) * itemsPerProgress);
            }
            var blacklisted = GameSettings.cardSettings.BlacklistedCardIDs;
            var result = new List<CardInfo>();
            for (int i = 0; i < count; i++)
            {
                CardInfo info = CardsMap.Instance.GetCardInfo(cardIDs[i]);
                if (info.prefabID == 0 || (blacklisted != null && blacklisted.Contains(info.prefabID))) { continue; }
                if (info.HasFeature(CardFeature.NotForSale)) { continue; }
                result.Add(info);
            }
            return result;
        }
    }
}
