using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Layout of the horizontally scrolling lists (the player selector's players).
/// </summary>
public static class LayoutGroupExtensions
{
    /// <summary>
    /// Pads both ends of the row by half of what the viewport has beside one element, so the
    /// first and the last element can be scrolled to the middle. E.g. elements of 200 in a
    /// viewport of 300 get 50 on each side; a viewport narrower than an element gets none.
    /// </summary>
    public static void SetAutoPadding(this HorizontalLayoutGroup layoutGroup, float elementWidth, float viewportWidth)
    {
        int side = Mathf.Max(0, Mathf.RoundToInt((viewportWidth - elementWidth) * 0.5f));
        layoutGroup.padding.left = side;
        layoutGroup.padding.right = side;
    }
}
