using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.pets;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's inventory screen: the owned cards of the open tab (cards, wearables, pets). A
/// chosen card becomes the selected card; activating it uses it: a map or inventory card is
/// handed to the listeners, a wearable is put on or taken off the avatar, a pet becomes the
/// player's pet. In the wearables and pets tabs choosing a card also uses it.
/// </summary>
public class InventoryHandler : BaseInventory
{
    /// <summary>
    /// The selected card's place on screen, with the button that uses it.
    /// </summary>
    [Serializable]
    public class SelectedCard
    {
        public Image picture;
        public Button useButton;

        private bool enableSelecting;

        public Card Card { get; internal set; }

        /// <summary>
        /// Whether the selected card can be used (its use button is active).
        /// </summary>
        public bool EnableSelecting
        {
            get { return enableSelecting; }
            set
            {
                enableSelecting = value;
                if (useButton != null) { useButton.interactable = value; }
            }
        }
    }

    public SelectedCard selectedCard = new SelectedCard();

    [Tooltip("Avatar shown in the inventory, wearing the player's items.")]
    public BaseAvatar avatar;

    [Tooltip("Button copied for each card of the open tab (named after the card); a click selects the card (and uses a wearable or pet).")]
    public Button cardButtonPrefab;
    public Transform cardsHolder;

    private readonly List<Button> cardButtons = new List<Button>();

    private InventoryTab currentTab = InventoryTab.Cards;

    public override InventoryTab CurrentTab
    {
        get { return currentTab; }
        set
        {
            currentTab = value;
            Refresh();
        }
    }

    private static CardCategory TabCategory(InventoryTab tab)
    {
        switch (tab)
        {
            case InventoryTab.Wearables: return CardCategory.WEARABLE;
            case InventoryTab.Pets: return CardCategory.PETS;
            default: return CardCategory.MAP | CardCategory.INVENTORY;
        }
    }

    /// <summary>
    /// Lists the owned cards of the open tab, a button each, and clears the selection.
    /// </summary>
    public void Refresh()
    {
        foreach (Button button in cardButtons)
        {
            Destroy(button.gameObject);
        }
        cardButtons.Clear();
        Player player = PlayerHandler.CurrentPlayer;
        if (player != null && currentTab != InventoryTab.None)
        {
            PlayerInventory inventory = player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            CardCategory category = TabCategory(currentTab);
            foreach (CardInfo info in CardsMap.Instance.CardsOf(inventory))
            {
                if ((info.cardCategory & category) != 0)
                {
                    Card card = CardsMap.Instance.GetCard(info);
                    if (card != null) { AddCardButton(card); }
                }
            }
        }
        SelectCard(null);
    }

    private void AddCardButton(Card card)
    {
        Button button = Instantiate(cardButtonPrefab, cardsHolder, false);
        button.name = card.Info.name;
        button.onClick.AddListener(() =>
        {
            SelectCard(card);
            if (currentTab == InventoryTab.Wearables || currentTab == InventoryTab.Pets) { ActivateSelectedCard(); }
        });
        cardButtons.Add(button);
    }

    public void SelectCard(Card card)
    {
        selectedCard.Card = card;
        if (selectedCard.picture != null)
        {
            selectedCard.picture.sprite = card != null ? card.GetPictureOrOverride() : null;
        }
        OnCardChanged(card);
    }

    /// <summary>
    /// Uses the selected card.
    /// </summary>
    public void ActivateSelectedCard()
    {
        Card card = selectedCard.Card;
        if (card == null) { return; }
        Player player = PlayerHandler.CurrentPlayer;

        if ((card.Category & CardCategory.WEARABLE) != 0 && player != null)
        {
            ToggleWearable(player, card);
        }
        else if ((card.Category & CardCategory.PETS) != 0 && player != null)
        {
            bool current = PlayerPets.CurrentPlayerPetID == card.Info.prefabID;
            var asset = PlayerPets.Instance.GetPetAssetByCard(card.Info.prefabID);
            PlayerPets.SetCurrentPet(player, current ? 0 : card.Info.prefabID, asset != null ? asset.assetID : 0);
        }
        OnCardActivated(card);
    }

    /// <summary>
    /// Puts the card's items on the avatar, or takes them off when they are all worn; the avatar's
    /// equip listener saves them to the player's avatar settings.
    /// </summary>
    private void ToggleWearable(Player player, Card card)
    {
        var wearableCard = card.GetComponent<WearableItemCard>();
        if (wearableCard == null) { return; }
        var equipped = player.avatarSettings.GetEquippedItems();
        bool allWorn = equipped != null && wearableCard.itemDefinitions.Length > 0;
        foreach (WearableItem item in wearableCard.itemDefinitions)
        {
            if (equipped == null || !equipped.Contains(item.prefabID)) { allWorn = false; }
        }
        foreach (WearableItem item in wearableCard.itemDefinitions)
        {
            if (allWorn) { avatar.UnWearItem(item.slot, true); }
            else { avatar.WearItem(item.gameObject, true, true); }
        }
    }
}
