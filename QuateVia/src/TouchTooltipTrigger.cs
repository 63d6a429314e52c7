using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows tooltipText in the tooltip panel while the pointer is over this element or pressed on
/// it (on a touch screen, while the finger is down).
/// </summary>
public class TouchTooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public string tooltipText;

    /// <summary>
    /// The panel shown as the tooltip, and its text.
    /// </summary>
    public GameObject tooltipPanel;
    public TMP_Text tooltipLabel;

    public void OnPointerEnter(PointerEventData eventData)
    {
        Show(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Show(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Show(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Show(false);
    }

    private void OnDisable()
    {
        Show(false);
    }

    private void Show(bool visible)
    {
        visible &= !string.IsNullOrEmpty(tooltipText);
        if (tooltipLabel != null && visible)
        {
            tooltipLabel.text = tooltipText;
        }
        if (tooltipPanel != null)
        {
            tooltipPanel.SetActive(visible);
        }
    }
}
