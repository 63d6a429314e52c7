using QuateVia.adaptation;
using TMPro;
using UnityEngine;

/// <summary>
/// A clickable object of a trial that shows one TrialItem. Item factories pool these: a reset
/// object is DEACTIVATED and waits in the pool until the next trial activates it again.
/// Subclasses decide how the states look through Activate, Disable and Deactivate.
/// </summary>
public abstract class BaseTrialObject : MonoBehaviour
{
    /// <summary>
    /// ACTIVE objects take clicks, DISABLED ones stay visible but do not, DEACTIVATED ones are
    /// back in the pool.
    /// </summary>
    public enum TrialItemState
    {
        DEACTIVATED,
        ACTIVE,
        DISABLED
    }

    [Header("BaseTrialObject")]
    [Tooltip("The item's text; found among the children when not set.")]
    public TMP_Text text;

    private TrialItemState itemState = TrialItemState.DEACTIVATED;
    private bool textEnabled = true;

    /// <summary>The trial item this object shows, or null while it is pooled.</summary>
    public TrialItem Item { get; set; }

    /// <summary>Setting the state runs Activate, Disable or Deactivate, also when it is unchanged.</summary>
    public TrialItemState ItemState
    {
        get { return itemState; }
        set
        {
            itemState = value;
            switch (value)
            {
                case TrialItemState.ACTIVE:
                    Activate();
                    break;
                case TrialItemState.DISABLED:
                    Disable();
                    break;
                default:
                    Deactivate();
                    break;
            }
        }
    }

    /// <summary>Whether the item's text is shown (the object itself stays as it is).</summary>
    public bool TextEnabled
    {
        get { return textEnabled; }
        set
        {
            textEnabled = value;
            if (text != null)
            {
                text.enabled = value;
            }
        }
    }

    protected virtual void Awake()
    {
        if (text == null)
        {
            text = GetComponentInChildren<TMP_Text>(true);
        }
    }

    /// <summary>Shows the object and lets it take clicks when its item can be clicked.</summary>
    protected virtual void Activate()
    {
        gameObject.SetActive(true);
        gameObject.SetClickable(Item == null || Item.canClick);
    }

    /// <summary>Keeps the object visible but stops its clicks.</summary>
    protected virtual void Disable()
    {
        gameObject.SetClickable(false);
    }

    /// <summary>Hides the object and stops its clicks.</summary>
    protected virtual void Deactivate()
    {
        gameObject.SetClickable(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes the object ready for the pool: DEACTIVATED, with no item, its text shown again.
    /// Event listeners stay, so a reused object keeps its click handler.
    /// </summary>
    public virtual void ResetTrialObject()
    {
        Item = null;
        TextEnabled = true;
        ItemState = TrialItemState.DEACTIVATED;
    }
}
