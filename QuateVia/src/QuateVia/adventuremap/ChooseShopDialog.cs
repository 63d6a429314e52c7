/*
 * Handles the two choices of a shop dialog. Opening takes the inventory prefab from the button's
 * ShopButton, advances progress under the prefab's name, and saves and loads the shop scene with
 * the avatar's current position. Cancelling adds the card SHOP_CARD_ID to the player profile and
 * turns map input back on. Both choices hide the dialog unless OpenShop returns early.
 */
using UnityEngine;
using QuateVia.game;

namespace QuateVia.adventuremap {
    public class ChooseShopDialog : MonoBehaviour {

        public const int SHOP_CARD_ID = 371354957;

        public void OpenShop(GameObject shopButton) {

            // Without a level selector, only the dialog is hidden.
            if (AdventureMapLevelSelector.HasInstance) {
                // the navigation script doesn't have SetSceneToLoad
                var btn = shopButton.GetComponent<ShopButton>();
                if (btn == null) {
                    Debug.LogError("No ShopButton-component on " + shopButton);
                    return;
                }

                // The inventory is assigned before the null check, so a missing prefab leaves
                // shopInventory null and the dialog open.
                ShopScreen.shopInventory = btn.shopInventoryPrefab;
                if (btn.shopInventoryPrefab == null) {
                    Debug.LogWarning("Shop inventory not set for " + shopButton, shopButton);
                    return;
                }

                string invName = btn.shopInventoryPrefab.name;
                ShopInventory.AdvanceShopProgress(invName);

                AdventureMapLevelSelector.Instance.SaveAndChangeScene(
                    SceneName.ShopLevel, false, true, AvatarNavigator.Instance.transform.position);
            }

            gameObject.SetActive(false);
        }

        public void CancelShop() {
            var card = QuateVia.game.CardsMap.Instance.GetCard(SHOP_CARD_ID);

            // add card to player profile
            QuateVia.treasure.TreasureCard.AddCardToPlayerProfile(card, false);

            gameObject.SetActive(false);

            AdventureMapLevelSelector.Instance.EnableInputs = true;
        }
    }

}
