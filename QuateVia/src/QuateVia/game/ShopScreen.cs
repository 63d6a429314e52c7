using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// The shop module: shows what the chosen shop (shopInventory) sells and sells a card for
    /// coins. A bought card goes into the player's inventory; wearables are put on the avatar, a
    /// pet becomes the player's pet and a colour is unlocked. Leaving goes back to the map.
    /// </summary>
    public class ShopScreen : GameModule {
        /// <summary>
        /// The shop opened next, set by whoever opens it.
        /// </summary>
        public static ShopInventory shopInventory;

        public ShopContents contents;
        public PlayerAvatar playerAvatar;

        public static ShopScreen Instance { get; private set; }

        /// <summary>
        /// Called after a buy attempt with the card and whether it was sold.
        /// </summary>
        public event System.Action<CardInfo, bool> PurchaseListeners;

        private void Awake() {
            Instance = this;
        }

        private void Start() {
            ShowShop();
        }

        private void OnDestroy() {
            if (Instance == this) { Instance = null; }
        }

        /// <summary>
        /// Lists the open shop's goods.
        /// </summary>
        public void ShowShop() {
            if (contents != null && PlayerHandler.CurrentPlayer != null)
            {
                contents.ShowInventory(shopInventory, GetInventory(PlayerHandler.CurrentPlayer));
            }
        }

        private static PlayerInventory GetInventory(Player player) {
            return player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
        }

        /// <summary>
        /// Sells the card to the current player: refused (false) when the player has too few coins
        /// or owns it already; otherwise the coins are taken, the card given and used.
        /// </summary>
        public bool Buy(CardInfo info) {
            Player player = PlayerHandler.CurrentPlayer;
            bool sold = player != null && Sell(player, info);
            if (!sold && player != null && MenuManager.Instance != null)
            {
                MenuManager.Instance.ShowMessageDialog(null, Language.Get("notEnoughCoins"));
            }
            if (sold)
            {
                Card card = CardsMap.Instance.GetCard(info);
                if (playerAvatar != null && card != null)
                {
                    var wearableCard = card.GetComponent<WearableItemCard>();
                    if (wearableCard != null)
                    {
                        wearableCard.WearOn(playerAvatar);
                    }
                }
                ShowShop();
                AvatarButtonManager.UpdateButtonsAvailability();
            }
            if (PurchaseListeners != null)
            {
                PurchaseListeners(info, sold);
            }
            return sold;
        }

        /// <summary>
        /// The sale itself, on the player's data: price check, coins, inventory and the card's use
        /// (items worn, pet chosen, colours unlocked).
        /// </summary>
        public static bool Sell(Player player, CardInfo info) {
            if (info.prefabID == 0) { return false; }
            PlayerInventory inventory = GetInventory(player);
            if (inventory.HasCard(info.prefabID)) { return false; }

            int price = ShopContents.GetPrice(info);
            if (player.progress.CoinCount < price) { return false; }

            player.progress.ChangeCoinCount(-price);
            inventory.AddCard(info);
            player.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
            UseBoughtCard(player, info);
            ErrorLog.LogWithoutConsole("Bought " + info + " for " + price + " coins");
            return true;
        }

        private static void UseBoughtCard(Player player, CardInfo info) {
            if (info.itemIDs == null) { return; }
            if ((info.cardCategory & CardCategory.WEARABLE) != 0)
            {
                foreach (int itemID in info.itemIDs)
                {
                    GameObject prefab = WearableItems.Instance.GetPrefab(itemID);
                    WearableItem item = prefab != null ? prefab.GetComponent<WearableItem>() : null;
                    if (item == null) { continue; }
                    // An item takes its slot and the slots it hides from what was worn there.
                    var equipped = player.avatarSettings.GetEquippedItems();
                    if (equipped != null)
                    {
                        foreach (int worn in equipped.ToArray())
                        {
                            GameObject wornPrefab = WearableItems.Instance.GetPrefab(worn);
                            WearableItem wornItem = wornPrefab != null ? wornPrefab.GetComponent<WearableItem>() : null;
                            if (wornItem != null && (wornItem.UsedSlots & item.UsedSlots) != 0)
                            {
                                player.avatarSettings.UnEquipItem(worn);
                            }
                        }
                    }
                    player.avatarSettings.EquipItem(itemID);
                }
            }
            if ((info.cardCategory & CardCategory.PETS) != 0 && info.itemIDs.Length > 0)
            {
                pets.PlayerPets.SetCurrentPet(player, info.prefabID, info.itemIDs[0]);
            }
            if (info.HasFeature(CardFeature.AvatarColorUnlock) && player.avatarColors != null)
            {
                foreach (int colorID in info.itemIDs)
                {
                    ColorCardInfo color = ColorsMap.Instance.GetColorCardInfo(colorID);
                    if (color == null) { continue; }
                    if (color.colorType == ColorUnlockType.Hair)
                    {
                        if (!player.avatarColors.IsHairColorUnlocked(colorID)) { player.avatarColors.UnlockHairColor(colorID); }
                    }
                    else if (!player.avatarColors.IsClothesColorUnlocked(colorID))
                    {
                        player.avatarColors.UnlockClothesColor(colorID);
                    }
                }
            }
        }

        /// <summary>
        /// Back to the game's level selector.
        /// </summary>
        public override bool ExitModule() {
            DisableGUIButtons();
            levelselector.BaseLevelSelector.StartLevelSelector();
            return true;
        }
    }
}
