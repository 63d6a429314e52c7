/*
 * Destroys its game object when a left click both begins and ends outside it. Pointer events keep
 * mouseOn current, and Update samples it on press, so a press inside that is released outside does
 * not destroy anything.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Run the OnDestroy-methods when the user clicks outside the gui object
/// </summary>
public class ClickedOutsideGuiDestroy : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    bool mouseOn = false;
    bool wasMouseOnWhenClicked = false;

    void Update()
    {
        if (Input.GetMouseButtonDown(0)) wasMouseOnWhenClicked = mouseOn;

        if (!mouseOn && !wasMouseOnWhenClicked && Input.GetMouseButtonUp(0))
        {
            Destroy(gameObject);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOn = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseOn = false;
    }

}
