/*
 * Base for inventory views. Subclasses supply the current tab (None is -1, then Cards, Wearables,
 * Pets). They call the protected raisers to notify card activated or changed subscribers. The
 * raisers do nothing when no subscribers exist.
 */
using UnityEngine;
using QuateVia;
using QuateVia.game;

public abstract class BaseInventory : MonoBehaviour
{
    public enum InventoryTab
    {
        None = -1, Cards, Wearables, Pets
    }

    public abstract InventoryTab CurrentTab { get; set; }

    public delegate void CardHandler(Card card);
    public event CardHandler CardActivatedListeners;
    public event CardHandler CardChangedListeners;

    protected void OnCardActivated(Card card)
    {
        if (CardActivatedListeners != null)
        {
            CardActivatedListeners(card);
        }
    }

    protected void OnCardChanged(Card card)
    {
        if (CardChangedListeners != null)
        {
            CardChangedListeners(card);
        }
    }
}
