// Stand-in for Unity's UI layout (LayoutElement, layout groups, ContentSizeFitter, LayoutRebuilder, LayoutUtility) and UI Extensions' FlowLayoutGroup, written for this project.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float preferredWidth = -1f, preferredHeight = -1f;
    }

    /// <summary>Places its active children inside its rectangle when the layout is rebuilt.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment = TextAnchor.UpperLeft;

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The children taking part in layout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform t in transform)
                {
                    var rt = t as RectTransform;
                    if (rt == null || !t.gameObject.activeInHierarchy) continue;
                    var le = t.Existing<LayoutElement>();
                    if (le == null || !le.enabled || !le.ignoreLayout) list.Add(rt);
                }
                return list;
            }
        }

        /// <summary>The size the group needs along an axis (0 = x, 1 = y).</summary>
        public abstract float GetPreferredSize(int axis);
        /// <summary>Positions the children.</summary>
        public abstract void SetLayout();

        /// <summary>Puts a child of the given size at (x, y) from the top-left of the content area.</summary>
        protected void Place(RectTransform child, float x, float y, float w, float h)
        {
            Rect r = rectTransform.rect;
            Vector2 pivot = child.pivot;
            Vector3 lp = child.localPosition;
            // Only localPosition is set, from the child's pivot; Unity's layout groups also drive
            // the child's anchors to the parent's top-left corner.
            child.localPosition = new Vector3(r.xMin + padding.left + x + w * pivot.x, r.yMax - padding.top - y - h * (1f - pivot.y), lp.z);
        }

        /// <summary>The offset that aligns content of the given size in the free space along an axis.</summary>
        protected float AlignOffset(int axis, float size)
        {
            Rect r = rectTransform.rect;
            float free = axis == 0 ? r.width - padding.horizontal - size : r.height - padding.vertical - size;
            int a = (int)childAlignment;
            float f = axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
            // Overflowing content starts at the padding here; Unity keeps the negative surplus, so
            // overflow spreads past the edges by the alignment.
            return Mathf.Max(0f, free) * f;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        /// <summary>
        /// The force-expand switches are kept but not read by this layout; in Unity they hand the
        /// spare space to the children.
        /// </summary>
        public bool childForceExpandWidth = true, childForceExpandHeight = true;
        public bool childControlWidth, childControlHeight;
        protected abstract int Axis { get; }

        public override float GetPreferredSize(int axis)
        {
            var kids = rectChildren;
            float size = 0f;
            foreach (var c in kids)
            {
                // Each child counts with its preferred size even when its size is not controlled;
                // Unity's group uses the child's own size in that case.
                float s = LayoutUtility.GetPreferredSize(c, axis);
                size = axis == Axis ? size + s : Mathf.Max(size, s);
            }
            if (axis == Axis && kids.Count > 1) size += spacing * (kids.Count - 1);
            return size + (axis == 0 ? padding.horizontal : padding.vertical);
        }

        public override void SetLayout()
        {
            int main = Axis, cross = 1 - Axis;
            float total = GetPreferredSize(main) - (main == 0 ? padding.horizontal : padding.vertical);
            float pos = AlignOffset(main, total);
            foreach (var c in rectChildren)
            {
                float m = LayoutUtility.GetPreferredSize(c, main), x = LayoutUtility.GetPreferredSize(c, cross);
                if (main == 0 ? childControlWidth : childControlHeight) c.SetSizeWithCurrentAnchors((RectTransform.Axis)main, m);
                if (cross == 0 ? childControlWidth : childControlHeight) c.SetSizeWithCurrentAnchors((RectTransform.Axis)cross, x);
                float off = AlignOffset(cross, x);
                if (main == 0) Place(c, pos, off, m, x); else Place(c, off, pos, x, m);
                pos += m + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override int Axis { get { return 0; } } }

    /// <summary>Places children in equal cells, row by row.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;

        private int Columns(int count)
        {
            if (count == 0) return 1;
            if (constraint == Constraint.FixedColumnCount) return Mathf.Max(1, constraintCount);
            if (constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(count / (float)Mathf.Max(1, constraintCount)));
            float w = rectTransform.rect.width - padding.horizontal;
            return Mathf.Clamp(Mathf.FloorToInt((w + spacing.x) / (cellSize.x + spacing.x)), 1, count);
        }

        public override float GetPreferredSize(int axis)
        {
            int n = rectChildren.Count, cols = Columns(n), rows = Mathf.CeilToInt(n / (float)cols);
            // With a Flexible constraint the preferred width uses the columns that fit the current
            // width; Unity's grid prefers the ceiling of the square root of the child count.
            int k = axis == 0 ? Mathf.Min(cols, n) : rows;
            return k == 0 ? (axis == 0 ? padding.horizontal : padding.vertical)
                : axis == 0 ? padding.horizontal + k * cellSize.x + (k - 1) * spacing.x : padding.vertical + k * cellSize.y + (k - 1) * spacing.y;
        }

        public override void SetLayout()
        {
            var kids = rectChildren;
            int cols = Columns(kids.Count);
            float ox = AlignOffset(0, GetPreferredSize(0) - padding.horizontal), oy = AlignOffset(1, GetPreferredSize(1) - padding.vertical);
            for (int i = 0; i < kids.Count; i++)
            {
                kids[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellSize.x);
                kids[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellSize.y);
                Place(kids[i], ox + (i % cols) * (cellSize.x + spacing.x), oy + (i / cols) * (cellSize.y + spacing.y), cellSize.x, cellSize.y);
            }
        }
    }

    /// <summary>Resizes its rectangle to the preferred size of its content when the layout is rebuilt.</summary>
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit, verticalFit;

        public void SetLayout()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            // MinSize fits to the preferred size as well; Unity's ContentSizeFitter uses the
            // minimum size for it.
            if (horizontalFit != FitMode.Unconstrained) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, LayoutUtility.GetPreferredWidth(rt));
            if (verticalFit != FitMode.Unconstrained) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LayoutUtility.GetPreferredHeight(rt));
        }
    }

    /// <summary>Runs the layout of a subtree at once: children first, then fitters and groups.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy) return;
            // Children lay themselves out before this object's group may resize them; Unity
            // computes sizes children-first, then sets layout parent-first.
            foreach (Transform child in layoutRoot)
            {
                var rt = child as RectTransform;
                if (rt != null) ForceRebuildLayoutImmediate(rt);
            }
            var fitter = layoutRoot.Existing<ContentSizeFitter>();
            if (fitter != null && fitter.enabled) fitter.SetLayout();
            var group = layoutRoot.Existing<LayoutGroup>();
            if (group != null && group.enabled) group.SetLayout();
        }
    }

    /// <summary>Preferred sizes: a LayoutElement's value, else an enabled layout group's or text's own, else the rectangle's.</summary>
    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) { return GetPreferredSize(rect, 0); }
        public static float GetPreferredHeight(RectTransform rect) { return GetPreferredSize(rect, 1); }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            if (rect == null) return 0f;
            var le = rect.Existing<LayoutElement>();
            if (le != null && le.enabled && !le.ignoreLayout)
            {
                float p = axis == 0 ? le.preferredWidth : le.preferredHeight;
                if (p >= 0f) return p;
            }
            var group = rect.Existing<LayoutGroup>();
            if (group != null && group.enabled) return group.GetPreferredSize(axis);
            var tmp = rect.Existing<TMPro.TMP_Text>();
            if (tmp != null && tmp.enabled) return axis == 0 ? tmp.preferredWidth : tmp.preferredHeight;
            var text = rect.Existing<Text>();
            if (text != null && text.enabled)
            {
                Vector2 size = TMPro.TMP_Text.Measure(text.text, text.fontSize, axis == 0 ? 0f : rect.rect.width);
                return axis == 0 ? size.x : size.y;
            }
            // An object with none of these reports its current rectangle size; Unity's
            // LayoutUtility gives 0 when no component reports a layout size.
            return axis == 0 ? rect.rect.width : rect.rect.height;
        }
    }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>UI Extensions' flow layout (stand-in): children in rows, wrapped at the width of the rectangle.</summary>
    public class FlowLayoutGroup : LayoutGroup
    {
        public float Spacing;
        public float SpacingY;

        private List<List<RectTransform>> Rows()
        {
            var rows = new List<List<RectTransform>>();
            float width = rectTransform.rect.width - padding.horizontal, x = 0f;
            foreach (var c in rectChildren)
            {
                float w = LayoutUtility.GetPreferredWidth(c);
                if (rows.Count == 0 || (x > 0f && x + w > width)) { rows.Add(new List<RectTransform>()); x = 0f; }
                rows[rows.Count - 1].Add(c);
                x += w + Spacing;
            }
            return rows;
        }

        private float RowSize(List<RectTransform> row, int axis)
        {
            float s = 0f;
            foreach (var c in row) s = axis == 0 ? s + LayoutUtility.GetPreferredWidth(c) : Mathf.Max(s, LayoutUtility.GetPreferredHeight(c));
            return axis == 0 ? s + Spacing * (row.Count - 1) : s;
        }

        public override float GetPreferredSize(int axis)
        {
            float size = 0f;
            var rows = Rows();
            foreach (var row in rows) size = axis == 0 ? Mathf.Max(size, RowSize(row, 0)) : size + RowSize(row, 1);
            if (axis == 1 && rows.Count > 1) size += SpacingY * (rows.Count - 1);
            return size + (axis == 0 ? padding.horizontal : padding.vertical);
        }

        public override void SetLayout()
        {
            float y = AlignOffset(1, GetPreferredSize(1) - padding.vertical);
            foreach (var row in Rows())
            {
                float x = AlignOffset(0, RowSize(row, 0)), h = RowSize(row, 1);
                foreach (var c in row)
                {
                    float w = LayoutUtility.GetPreferredWidth(c), ch = LayoutUtility.GetPreferredHeight(c);
                    Place(c, x, y + (h - ch) * ((int)childAlignment / 3) * 0.5f, w, ch);
                    x += w + Spacing;
                }
                y += h + SpacingY;
            }
        }
    }
}
