// Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro) and their text info, written for this project.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    /// <summary>Horizontal flags (1 left, 2 center, 4 right, 8 justified) plus vertical ones (256 top, 512 middle, 1024 bottom).</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032
    }

    public enum TextRenderFlags { DontRender = 0, Render = 255 }

    [Serializable]
    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
        public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
        public VertexGradient(Color color0, Color color1, Color color2, Color color3) { topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3; }
    }

    /// <summary>A colour gradient preset asset.</summary>
    public class TMP_ColorGradient : ScriptableObject
    {
    }

    /// <summary>A font asset; glyphs are not loaded, the layout uses fixed proportions of the font size.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public struct TMP_Vertex { public Vector3 position; }

    public struct Extents { public Vector2 min, max; }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index, lineNumber;
        public bool isVisible;
        public float pointSize, ascender, descender, baseLine, origin, xAdvance;
        public Vector3 topLeft, topRight, bottomLeft, bottomRight;
        public TMP_Vertex vertex_BL, vertex_TL, vertex_TR, vertex_BR;
    }

    public struct TMP_LineInfo
    {
        public int characterCount, visibleCharacterCount, spaceCount, wordCount, firstCharacterIndex, lastCharacterIndex;
        public float ascender, descender, baseline, lineHeight, width;
        public Extents lineExtents;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int linkTextfirstCharacterIndex, linkTextLength;
        internal string id;
        public string GetLinkID() { return id ?? string.Empty; }
    }

    /// <summary>The laid-out characters, lines and links of a text.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, spaceCount, wordCount, linkCount, lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    /// <summary>
    /// Text of TextMeshPro: keeps its text and style and lays it out for its text info with plain metrics
    /// (a glyph is half the font size wide, a space a quarter, a line 1.2 times the size), wrapping at spaces
    /// within the rectangle and auto-sizing between fontSizeMin and fontSizeMax.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        public float fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing, enableWordWrapping = true, richText = true;
        public bool enableVertexGradient, overrideColorTags;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public float characterSpacing, wordSpacing, lineSpacing;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public VertexGradient colorGradient = new VertexGradient(Color.white);

        /// <summary>The alpha of the text's colour.</summary>
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
        public TMP_ColorGradient colorGradientPreset;
        public TextRenderFlags renderMode = TextRenderFlags.Render;

        private TMP_TextInfo m_textInfo;
        private object m_layoutKey;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public void SetCharArray(char[] sourceText, int start, int length) { text = new string(sourceText, start, length); }

        /// <summary>The layout of the current text, rebuilt when the text, its style or its rectangle changed.</summary>
        public TMP_TextInfo textInfo { get { if (m_textInfo == null || !Equals(m_layoutKey, LayoutKey())) ForceMeshUpdate(); return m_textInfo; } }

        private object LayoutKey()
        {
            return (m_text, m_fontSize, characterSpacing, wordSpacing, lineSpacing, enableWordWrapping, richText, fontStyle, alignment, Area, enableAutoSizing, fontSizeMin, fontSizeMax);
        }

        public void ForceMeshUpdate() { ForceMeshUpdate(false, false); }

        /// <summary>Runs the layout now (auto-sizing first when enabled).</summary>
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false)
        {
            // Both flags are ignored and the layout always runs. TextMesh Pro instead skips an
            // inactive object unless ignoreActiveState is true.
            Rect r = Area;
            if (enableAutoSizing && r.width > 0f && r.height > 0f)
            {
                float lo = Mathf.Min(fontSizeMin, fontSizeMax), hi = fontSizeMax;
                if (Fits(hi, r)) m_fontSize = hi;
                else
                {
                    for (int i = 0; i < 12; i++) { float mid = (lo + hi) * 0.5f; if (Fits(mid, r)) lo = mid; else hi = mid; }
                    m_fontSize = Mathf.Floor(lo * 10f) / 10f;
                }
            }
            m_textInfo = Layout(m_text, m_fontSize, r);
            m_layoutKey = LayoutKey();
        }

        /// <summary>The layout of the given string; the text itself is unchanged.</summary>
        public TMP_TextInfo GetTextInfo(string text)
        {
            m_textInfo = Layout(text ?? "", m_fontSize, Area);
            m_layoutKey = null;
            return m_textInfo;
        }

        public float preferredWidth { get { return GetPreferredValues().x; } }
        public float preferredHeight { get { return GetPreferredValues().y; } }
        public Vector2 GetPreferredValues() { return GetPreferredValues(m_text); }
        public Vector2 GetPreferredValues(string text) { return new Vector2(Size(text, 0f).x, Size(text, Area.width).y); }

        private Rect Area { get { var rt = rectTransform; return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f); } }

        private bool Fits(float size, Rect r)
        {
            Vector2 s = Size(m_text, r.width, size);
            return s.x <= r.width + 0.01f && s.y <= r.height + 0.01f;
        }

        private Vector2 Size(string s, float width, float size = -1f)
        {
            var info = Layout(s ?? "", size < 0f ? m_fontSize : size, new Rect(0f, 0f, width, 0f));
            float w = 0f;
            for (int i = 0; i < info.lineCount; i++) w = Mathf.Max(w, info.lineInfo[i].width);
            return new Vector2(w, info.lineCount * (size < 0f ? m_fontSize : size) * (1.2f + lineSpacing * 0.01f));
        }

        /// <summary>Plain measure used by the legacy Text too: width of the longest line and height, wrapping at the width when it is positive.</summary>
        internal static Vector2 Measure(string s, float size, float width)
        {
            var probe = new TextInfoBuilder { size = size, wrap = true };
            var info = probe.Build(s ?? "", new Rect(0f, 0f, width, 0f), TextAlignmentOptions.TopLeft);
            float w = 0f;
            for (int i = 0; i < info.lineCount; i++) w = Mathf.Max(w, info.lineInfo[i].width);
            return new Vector2(w, info.lineCount * size * 1.2f);
        }

        private TMP_TextInfo Layout(string s, float size, Rect r)
        {
            var b = new TextInfoBuilder
            {
                size = size, wrap = enableWordWrapping, rich = richText, style = fontStyle,
                charSpacing = characterSpacing, wordSpacing = wordSpacing, lineSpacing = lineSpacing
            };
            var info = b.Build(s, r, alignment);
            info.textComponent = this;
            for (int i = 0; i < info.linkCount; i++) info.linkInfo[i].textComponent = this;
            return info;
        }

        /// <summary>Parses rich-text tags (keeping links) and places characters in lines.</summary>
        private class TextInfoBuilder
        {
            public float size, charSpacing, wordSpacing, lineSpacing;
            public bool wrap, rich = true;
            /// <summary>
            /// Only the case flags change the layout. Bold, Italic and the other styles leave
            /// widths and positions as they are, while TextMesh Pro widens bold glyphs by the
            /// font's bold spacing.
            /// </summary>
            public FontStyles style;

            private float Width(char c) { return c == '\n' ? 0f : c == ' ' ? size * 0.25f : size * 0.5f; }
            private float Advance(char c) { return c == '\n' ? 0f : Width(c) + (charSpacing + (c == ' ' ? wordSpacing : 0f)) * size * 0.01f; }

            public TMP_TextInfo Build(string s, Rect r, TextAlignmentOptions align)
            {
                var chars = new StringBuilder();
                var links = new List<TMP_LinkInfo>();
                int linkStart = -1; string linkId = null;
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    int close = rich && c == '<' ? s.IndexOf('>', i + 1) : -1;
                    if (close > i + 1)
                    {
                        string tag = s.Substring(i + 1, close - i - 1);
                        string lower = tag.ToLowerInvariant();
                        // Only link and br tags take effect in this stub. Any other tag, such as
                        // b, color or size, is dropped from the text without changing style,
                        // colour or size, as TextMesh Pro would.
                        if (lower.StartsWith("link")) { linkId = tag.Length > 5 ? tag.Substring(5).Trim('"', '\'', ' ') : ""; linkStart = chars.Length; }
                        else if (lower == "/link" && linkStart >= 0)
                        {
                            links.Add(new TMP_LinkInfo { id = linkId, linkTextfirstCharacterIndex = linkStart, linkTextLength = chars.Length - linkStart });
                            linkStart = -1;
                        }
                        else if (lower == "br") chars.Append('\n');
                        i = close;
                        continue;
                    }
                    // SmallCaps turns every letter into a full-size capital here. TextMesh Pro
                    // instead draws the lowercase letters as smaller capitals.
                    if ((style & (FontStyles.UpperCase | FontStyles.SmallCaps)) != 0) c = char.ToUpperInvariant(c);
                    else if ((style & FontStyles.LowerCase) != 0) c = char.ToLowerInvariant(c);
                    chars.Append(c);
                }

                string t = chars.ToString();
                int n = t.Length;
                var ranges = new List<int[]>();
                int start = 0, lastSpace = -1;
                float x = 0f;
                for (int i = 0; i < n;)
                {
                    char c = t[i];
                    if (c == '\n') { ranges.Add(new[] { start, i }); start = i + 1; x = 0f; lastSpace = -1; i++; continue; }
                    // Lines break only at a space on the current line, so a single word wider than
                    // the rectangle overflows it. TextMesh Pro instead breaks such a word between
                    // characters.
                    if (wrap && r.width > 0f && c != ' ' && x + Width(c) > r.width && lastSpace >= start)
                    {
                        ranges.Add(new[] { start, lastSpace });
                        start = i = lastSpace + 1; x = 0f; lastSpace = -1;
                        continue;
                    }
                    if (c == ' ') lastSpace = i;
                    x += Advance(c);
                    i++;
                }
                if (start < n) ranges.Add(new[] { start, n - 1 });

                var info = new TMP_TextInfo { characterCount = n, lineCount = ranges.Count, linkCount = links.Count, linkInfo = links.ToArray() };
                info.characterInfo = new TMP_CharacterInfo[n];
                info.lineInfo = new TMP_LineInfo[ranges.Count];
                float lineHeight = size * (1.2f + lineSpacing * 0.01f);
                int h = (int)align & 0xFF, v = (int)align & 0xFF00;
                float top = v == 512 ? r.center.y + ranges.Count * lineHeight * 0.5f : v == 1024 ? r.yMin + ranges.Count * lineHeight : r.yMax;
                for (int l = 0; l < ranges.Count; l++)
                {
                    int first = ranges[l][0], last = ranges[l][1];
                    float width = 0f, w = 0f;
                    for (int i = first; i <= last; i++) { w += Advance(t[i]); if (!char.IsWhiteSpace(t[i])) width = w; }
                    // Justified alignment (8) falls through to the left edge here. TextMesh Pro
                    // spreads the words so that the line fills the width.
                    float left = h == 2 ? r.center.x - width * 0.5f : h == 4 ? r.xMax - width : r.xMin;
                    float baseline = top - l * lineHeight - size * 0.9f, asc = baseline + size * 0.8f, desc = baseline - size * 0.25f;
                    var line = new TMP_LineInfo
                    {
                        firstCharacterIndex = first, lastCharacterIndex = last, characterCount = last - first + 1,
                        ascender = asc, descender = desc, baseline = baseline, lineHeight = lineHeight, width = width,
                        lineExtents = new Extents { min = new Vector2(left, desc), max = new Vector2(left + width, asc) }
                    };
                    float cx = left;
                    bool inWord = false;
                    for (int i = first; i <= last; i++)
                    {
                        char c = t[i];
                        float cw = Width(c);
                        bool visible = !char.IsWhiteSpace(c);
                        if (c == ' ') { line.spaceCount++; info.spaceCount++; }
                        if (visible) line.visibleCharacterCount++;
                        bool letter = char.IsLetterOrDigit(c);
                        if (letter && !inWord) { line.wordCount++; info.wordCount++; }
                        inWord = letter;
                        Vector3 bl = new Vector3(cx, desc), tl = new Vector3(cx, asc), tr = new Vector3(cx + cw, asc), br = new Vector3(cx + cw, desc);
                        info.characterInfo[i] = new TMP_CharacterInfo
                        {
                            character = c, index = i, lineNumber = l, isVisible = visible, pointSize = size,
                            ascender = asc, descender = desc, baseLine = baseline, origin = cx, xAdvance = cx + Advance(c),
                            bottomLeft = bl, topLeft = tl, topRight = tr, bottomRight = br,
                            vertex_BL = new TMP_Vertex { position = bl }, vertex_TL = new TMP_Vertex { position = tl },
                            vertex_TR = new TMP_Vertex { position = tr }, vertex_BR = new TMP_Vertex { position = br }
                        };
                        cx += Advance(c);
                    }
                    info.lineInfo[l] = line;
                }
                return info;
            }
        }
    }

    /// <summary>TextMeshPro text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>TextMeshPro text in the world (a mesh renderer in Unity; nothing is drawn here).</summary>
    public class TextMeshPro : TMP_Text { }

    /// <summary>Hit tests against the laid-out text.</summary>
    public static class TMP_TextUtilities
    {
        /// <summary>The index of the link under the screen position, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector2 p;
            if (text == null || text.rectTransform == null
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out p)) return -1;
            var info = text.textInfo;
            for (int l = 0; l < info.linkCount; l++)
            {
                var link = info.linkInfo[l];
                for (int i = link.linkTextfirstCharacterIndex; i < link.linkTextfirstCharacterIndex + link.linkTextLength && i < info.characterCount; i++)
                {
                    var c = info.characterInfo[i];
                    if (p.x >= c.bottomLeft.x && p.x <= c.topRight.x && p.y >= c.bottomLeft.y && p.y <= c.topRight.y) return l;
                }
            }
            return -1;
        }
    }
}
