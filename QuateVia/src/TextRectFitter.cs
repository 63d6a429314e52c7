/*
 * Each LateUpdate sizes a LayoutElement from the preferred size of its TextMeshPro text. Width is
 * capped at preferredWidth, and height is capped at maxHeight when maxHeight is positive.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


[RequireComponent(typeof(TextMeshProUGUI))]
[RequireComponent(typeof(LayoutElement))]
public class TextRectFitter : MonoBehaviour
{
    private TextMeshProUGUI tmp;
    private LayoutElement layoutElement;

    public float preferredWidth = 600;
    public float maxHeight = 0;

    [SerializeField]
    private bool compact;

    void Awake()
    {
        tmp = GetComponent<TextMeshProUGUI>();
        layoutElement = GetComponent<LayoutElement>();
    }

    void LateUpdate()
    {
        UpdateLayoutSize();
    }

    public void UpdateLayoutSize()
    {
        float width = Mathf.Min(preferredWidth, tmp.preferredWidth);
        // Unless compact is set, height is at least 100: a preferred height of 40 gives 100, while
        // 240 stays 240. A maxHeight of 0 means no cap.
        float height = compact ? tmp.preferredHeight : Mathf.Max(100, tmp.preferredHeight);
        if(maxHeight > 0) height = Mathf.Min(maxHeight, height);
        
        layoutElement.preferredWidth = width;
        layoutElement.preferredHeight = height;
    }

}
