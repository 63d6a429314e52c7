/*
 * Builds a laid-out block of text and sprites from the text field. LayoutText clears earlier rows,
 * then for each newline-separated line LayoutRow clones rowModel into rowLayout. Each row is
 * filled with clones of textModel or spriteModel, one or more per space- or tab-separated token. A
 * token's first {name} part becomes an image from spriteCollection or Resources. rowModel stays as
 * a template that is active only while cloning, so clones start active while the template stays
 * hidden.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// This class handles custom markdown for text that contains images together with text. The markdown format is following:
/// 
/// Each row is on separate line in the text field. Each row contains one or more entities that are separated by a tab or space.
/// Lines containing text that is inside of parenthesis '(...)' will be highlighted (like for translated strings)
/// 
/// Line example: "Sound code {chk-ph-gh} def {desc}"
/// 
/// Example text:
/// 
/// Following text contains an image inside braces one locale text string on each line:
/// {someimage}
/// (image_label)
/// 
/// and multiple presses of an image (we want to highlight these lines):
/// (btn-press) {uko}
/// (passion_long_desc)
/// 
/// Image names are looked up from the sprite collection first and then from Resources.
/// </summary>
public class TextWithImages : MonoBehaviour
{
    [Space]
    [SerializeField]
    private Transform rowLayout;

    [Header("Models used to instantiate")]
    [SerializeField]
    private GameObject rowModel;
    [SerializeField]
    private GameObject textModel;
    [SerializeField]
    private GameObject spriteModel;

    [Header("Sprites")]
    public SpriteCollection spriteCollection;

    private static readonly char[] SEPARATORS = new char[]{' ', '\t'};
    private static readonly char[] LINE_SEPARATORS = new char[]{'\n'};

    [Multiline]
    public string text = string.Empty;
    public float wordSpacingMul = 1;



    void Start()
    {
        LayoutText();
    }

    public void ClearLayout()
    {
        // Walks backwards because DestroyImmediate removes children at once and would shift the
        // indices of those not yet visited; the rowModel template is skipped.
        for (int i = rowLayout.childCount - 1; i >= 0; i--)
        {
            GameObject go = rowLayout.GetChild(i).gameObject;
            if (go == rowModel) continue;
            DestroyImmediate(rowLayout.GetChild(i).gameObject);
        }
        rowModel.SetActive(false);
    }

    [ContextMenu("Layout text")]
    public void LayoutText()
    {
        ClearLayout();
        // The true argument lets the check find a FlowLayoutGroup while rowModel is still
        // inactive.
        var rowLayoutGroup = rowModel.GetComponentInChildren<FlowLayoutGroup>(true);
        if (rowLayoutGroup == null)
        {
            Debug.LogError("Row model needs to contain FlowLayoutGroup!");
            return;
        }

        // Activated so the rows cloned from it start active; it is hidden again after the loop.
        rowModel.SetActive(true);

        string trimmed =  text.Trim();


        string[] lines = trimmed.Split(LINE_SEPARATORS);
        foreach (var line in lines)
        {
            // Each line is laid out inside its own try, so a failing line is logged and the
            // remaining lines still appear.
            try
            {
                LayoutRow(line);
            }
            catch (Exception e)
            {
                
                Debug.LogError("Error parsing line: " + line + "\n" + e);
            }
        }
        rowModel.SetActive(false);
    }

    public void LayoutText(string text)
    {
        this.text = text;
        LayoutText();
    }



    private void LayoutRow(string line)
    {
        bool emptyLine = false;
        bool highLightMode = false;
        string[] elements = null;
        if (string.IsNullOrEmpty(line))
        {
            emptyLine = true;
        }
        else
        {
            // Highlighting needs the whole line wrapped in parentheses: "(passion_long_desc)"
            // becomes "passion_long_desc" in highlight mode.
            if(line.StartsWith("(") && line.EndsWith(")")){
                highLightMode = true;
                line = line.Substring(1, line.Length - 2);
            }
            elements = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
        }

        // Null, empty or whitespace-only lines still add a row, left empty, which shows as
        // vertical spacing.
        if (elements == null || elements.Length <= 0)
        {
            emptyLine = true;
        }

        GameObject line_texts = UnityEngine.Object.Instantiate(rowModel, rowLayout, false);
        // Named from the child count after the clone is added, minus one; with only rowModel under
        // rowLayout, the first row is Row1.
        line_texts.name = "Row" + (rowLayout.childCount - 1);
        FlowLayoutGroup layoutgroup = line_texts.GetComponent<FlowLayoutGroup>();
        // Each clone copies the model's spacing, so the multiplier does not compound from row to
        // row.
        layoutgroup.Spacing *= wordSpacingMul;

        if(highLightMode){
            layoutgroup.padding.top = 25;
            layoutgroup.padding.bottom = 25;
            layoutgroup.childAlignment = TextAnchor.MiddleCenter;
            line_texts.GetComponent<Image>().enabled = true;
        }

        
        Transform tr = line_texts.transform;
        // Children copied from the model are removed so each row starts empty.
        for (int i = tr.childCount - 1; i >= 0 ; i--)
        {
             UnityEngine.Object.DestroyImmediate(tr.GetChild(i).gameObject);
        }
        if (emptyLine)
        {
            return;
        }

        for (int i = 0; i < elements.Length; i++)
        {
            string word = elements[i].Trim();

            if (string.IsNullOrEmpty(word)) continue;

            string pre = null;
            string mid = null;
            string post = null;

            // Only the first {...} in a token is used: "a{img}b," gives pre "a", mid "img" and
            // post "b,". Without a closing brace after the opening one, the whole token stays
            // text.
            int midstart = word.IndexOf('{');
            // Max(0, midstart) keeps the search start valid when the token has no '{'.
            int midend = word.IndexOf('}', Mathf.Max(0, midstart));
            if (midstart >= 0 && midend > midstart)
            {
                string withbraces = word.Substring(midstart, midend - midstart + 1);
                mid = withbraces.Substring(1, withbraces.Length - 2);
                if (midstart > 0)
                {
                    pre = word.Substring(0, midstart);
                }
                if (midend < word.Length - 1)
                {
                    post = word.Substring(midend + 1);
                }
            }
            // The pre, middle and post pieces of one token all share this name.
            string goName = "Word" + i;
            if (!string.IsNullOrEmpty(pre))
                AddTextPiece(tr, pre, goName, highLightMode);

            if (mid != null)
            {
                Sprite sprite = null;
                // Sprite lookup tries spriteCollection first, then a Resources path with the same
                // name.
                if(spriteCollection != null) {
                   sprite = spriteCollection.FindSprite(mid);
                }
                if(sprite == null)
                    sprite = Resources.Load<Sprite>(mid);

                if (sprite != null)
                {
                    var img = UnityEngine.Object.Instantiate(spriteModel,tr, false);
                    img.GetComponent<Image>().sprite = sprite;
                    
                    img.name = "Img" + i ;

                    if(highLightMode){
                        LayoutElement le = img.GetComponent<LayoutElement>();
                        le.preferredWidth = 150;
                        le.preferredHeight = 150;
                    }
                }
                else
                {
                    Debug.LogWarning("Didn't find text sprite '" + mid + "'!");
                    // A missing sprite is shown as red text with its braces, so the gap is visible
                    // in the layout.
                    AddTextPiece(tr, "<color=#ff0000>{" + mid + "}", goName, highLightMode);
                }

            }
            else
            {
                AddTextPiece(tr, word, goName, highLightMode);
            }

            if (!string.IsNullOrEmpty(post))
                AddTextPiece(tr, post, goName, highLightMode);
        }
    }

    /// <summary>
    /// Clones textModel into the row; highlighted rows get a 10% larger font, so 30 becomes 33.
    /// </summary>
    private GameObject AddTextPiece(Transform rowTr, string word, string goName, bool wantBiggerFont)
    {
        GameObject textObj = Instantiate<GameObject>(textModel, rowTr, false);
        var text = textObj.GetComponent<TMP_Text>();
        text.text = word;
        textObj.name = goName;

        if(wantBiggerFont){
            text.fontSize *= 1.1f;
        }
        return textObj;
    }
}
