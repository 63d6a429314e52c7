using TMPro;
using UnityEngine;

/// <summary>
/// A sort button of the player manager. The first click sorts the cards by the button's field in
/// its default direction, the next ones turn the direction over. Only one button is active
/// (sortValue other than 0) at a time: the manager resets the others.
/// </summary>
public class PlayerManagerSort : MonoBehaviour
{
    /// <summary>
    /// What the player cards can be sorted by.
    /// </summary>
    public enum SortField
    {
        Name,
        CreatedDate,
        LastPlayed,
        PlayTime,
        CorrectPercentage,
        AlertLevel
    }

    public SortField sortField;

    /// <summary>
    /// Direction of the first click: 1 ascending, -1 descending.
    /// </summary>
    public int defaultSortDirection = 1;

    /// <summary>
    /// The direction this button sorts in now; 0 when another button sorts.
    /// </summary>
    [HideInInspector]
    public int sortValue;

    [SerializeField]
    private TMP_Text label;
    [SerializeField]
    private TMP_Text directionMarker;

    /// <summary>
    /// The button's label, shown with the value on each card.
    /// </summary>
    public TMP_Text buttonText
    {
        get { return label; }
    }

    /// <summary>
    /// Shows the direction (an arrow, or nothing when inactive).
    /// </summary>
    public void SetSortValue(int value)
    {
        sortValue = value;
        directionMarker.text = value > 0 ? "▲" : value < 0 ? "▼" : string.Empty;
    }

    /// <summary>
    /// Sorts the manager's cards by this field, turning the direction over when already active.
    /// </summary>
    public void OnClick()
    {
        PlayerManager manager = GetComponentInParent<PlayerManager>();
        if (manager == null)
        {
            manager = FindObjectOfType<PlayerManager>();
        }
        if (manager == null)
        {
            return;
        }
        int direction = sortValue == 0 ? defaultSortDirection : -sortValue;
        manager.Sort(this, direction, buttonText.text);
    }
}
