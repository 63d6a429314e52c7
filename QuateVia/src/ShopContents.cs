using System.Collections.Generic;
using QuateVia;
using QuateVia.game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The goods of the open shop on screen: one button per card the shop offers now, with its price;
/// clicking one buys it through the shop screen. Also prices cards for the game's price system.
/// </summary>
public class ShopContents : MonoBehaviour
{
    [Tooltip("Button copied for each card on sale; a child text shows the price.")]
    public Button itemButtonPrefab;
    public Transform itemsHolder;

    private readonly List<Button> itemButtons = new List<Button>();

    /// <summary>
    /// The cards on sale now, in shop order.
    /// </summary>
    public List<CardInfo> Items { get; private set; } = new List<CardInfo>();

    /// <summary>
    /// The coin price of a card. With adaptive prices the base price is scaled by the card's
    /// price category (TRASH half, LOW as is, NORMAL 1.5 times, COOL twice, SUPERCOOL three times);
    /// the shop's price multiplier is applied when asked. A priced card costs at least one coin.
    /// </summary>
    public static int ConvertCardPrice(int basePrice, Card card, CardPriceCategory priceCategory, bool applyShopMultiplier)
    {
        if (card != null && priceCategory == CardPriceCategory.NONE)
        {
            priceCategory = card.Info.priceCategory;
        }
        float price = basePrice;
        if (GameSettings.shopSettings.priceSystem == ShopSettings.ShopPriceType.Adaptive)
        {
            switch (priceCategory)
            {
                case CardPriceCategory.TRASH: price *= 0.5f; break;
                case CardPriceCategory.NORMAL: price *= 1.5f; break;
                case CardPriceCategory.COOL: price *= 2f; break;
                case CardPriceCategory.SUPERCOOL: price *= 3f; break;
            }
        }
        if (applyShopMultiplier)
        {
            price *= GameSettings.shopSettings.shopPriceMultiplier;
        }
        return basePrice > 0 ? Mathf.Max(1, Mathf.RoundToInt(price)) : 0;
    }

    /// <summary>
    /// The price of the card in this game's shop.
    /// </summary>
    public static int GetPrice(CardInfo info)
    {
        return ConvertCardPrice(info.price, null, info.priceCategory, true);
    }

    /// <summary>
    /// Lists the shop's cards on sale now; cards the player has are left out.
    /// </summary>
    public void ShowInventory(ShopInventory inventory, PlayerInventory owned)
    {
        foreach (var button in itemButtons)
        {
            if (button != null) { Destroy(button.gameObject); }
        }
        itemButtons.Clear();
        Items = new List<CardInfo>();
        if (inventory == null) { return; }

        foreach (CardInfo info in inventory.GetAvailableCards())
        {
            if (owned != null && owned.HasCard(info.prefabID)) { continue; }
            Items.Add(info);
            if (itemButtonPrefab == null) { continue; }

            Button button = Instantiate(itemButtonPrefab, itemsHolder != null ? itemsHolder : transform, false);
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                label.text = GetPrice(info).ToString();
            }
            CardInfo bought = info;
            button.onClick.AddListener(() =>
            {
                if (ShopScreen.Instance != null)
                {
                    ShopScreen.Instance.Buy(bought);
                }
            });
            itemButtons.Add(button);
        }
    }
}
