using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Use this if you want custom that generate pointer clicks to NOT be IgnorePointerEvents, because it does not work with Unity event system.
///
/// Another way to do this would be to customize an existing event system, which seems to be a bit convoluted.
/// </summary>
public class PointerClickEvent : MonoBehaviour, IPointerClickHandler
{
    [System.Serializable]
    public class ClickEvent : UnityEvent<int> { } // click count
    public ClickEvent onPointerClick = new ClickEvent();

    /// <summary>
    /// The count comes from the event system, so a double click arrives as 2.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onPointerClick != null)
        {
            onPointerClick.Invoke(eventData.clickCount);
        }
    }
}
