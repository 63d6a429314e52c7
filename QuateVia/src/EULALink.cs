/*
 * Opens the link under the pointer when a TextMeshPro label is clicked, handing the link's ID to
 * Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
 
public class EULALink : MonoBehaviour, IPointerClickHandler{

    private TextMeshProUGUI m_TextMeshPro;
    private Canvas m_Canvas;
    private Camera m_Camera;

    private void Awake()  {
 
        m_TextMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        // Awake needs a parent Canvas, because its render mode picks the camera passed to the hit
        // test.
        m_Canvas = gameObject.GetComponentInParent<Canvas>();
 
        // Get a reference to the camera if Canvas Render Mode is not ScreenSpace Overlay.
        if (m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            m_Camera = null;
        else
            m_Camera = m_Canvas.worldCamera;
    }
 
 
    public void OnPointerClick(PointerEventData eventData) {
 
        // The hit test uses the current mouse position rather than eventData. FindIntersectingLink
        // returns -1 when no link is hit, and then nothing happens.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_Camera);
 
        if (linkIndex != -1) {
            TMP_LinkInfo linkInfo = m_TextMeshPro.textInfo.linkInfo[linkIndex];
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
