using UnityEngine;
using UnityEngine.UI;

namespace QuateVia
{
    /// <summary>
    /// Scrolls a horizontal ScrollRect so that one of its items (the active children of its
    /// content, in order) is in the centre: ScrollToTarget glides there, SkipToTarget jumps. When
    /// the view comes to rest between items it glides to the nearest one.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectAutoScroll : MonoBehaviour
    {
        /// <summary>
        /// Gliding speed in items per second.
        /// </summary>
        public float itemsPerSecond = 4f;

        private const float REST_VELOCITY = 1f;

        private ScrollRect scrollRect;
        private int targetIndex = -1;

        private ScrollRect Scroll
        {
            get
            {
                if (scrollRect == null)
                {
                    scrollRect = GetComponent<ScrollRect>();
                }
                return scrollRect;
            }
        }

        /// <summary>
        /// True when no glide is going on and the view is at rest.
        /// </summary>
        public bool Stopped
        {
            get { return targetIndex < 0 && Scroll.velocity.sqrMagnitude < REST_VELOCITY; }
        }

        /// <summary>
        /// The index of the item nearest the centre.
        /// </summary>
        public int GetCenterIndex()
        {
            int count = ItemCount();
            if (count <= 1)
            {
                return 0;
            }
            return Mathf.Clamp(Mathf.RoundToInt(Scroll.horizontalNormalizedPosition * (count - 1)), 0, count - 1);
        }

        public void ScrollToTarget(int index)
        {
            targetIndex = Mathf.Clamp(index, 0, Mathf.Max(0, ItemCount() - 1));
        }

        public void SkipToTarget(int index)
        {
            targetIndex = -1;
            Scroll.velocity = Vector2.zero;
            Scroll.horizontalNormalizedPosition = PositionOf(Mathf.Clamp(index, 0, Mathf.Max(0, ItemCount() - 1)));
        }

        private void Update()
        {
            int count = ItemCount();
            if (count <= 1)
            {
                targetIndex = -1;
                return;
            }

            if (targetIndex < 0)
            {
                // At rest between two items: glide to the nearest.
                int center = GetCenterIndex();
                if (Scroll.velocity.sqrMagnitude < REST_VELOCITY
                    && Mathf.Abs(Scroll.horizontalNormalizedPosition - PositionOf(center)) > 0.001f)
                {
                    targetIndex = center;
                }
                return;
            }

            Scroll.velocity = Vector2.zero;
            float target = PositionOf(targetIndex);
            float step = itemsPerSecond / (count - 1) * Time.unscaledDeltaTime;
            Scroll.horizontalNormalizedPosition = Mathf.MoveTowards(Scroll.horizontalNormalizedPosition, target, step);
            if (Mathf.Approximately(Scroll.horizontalNormalizedPosition, target))
            {
                targetIndex = -1;
            }
        }

        private float PositionOf(int index)
        {
            int count = ItemCount();
            return count > 1 ? index / (float)(count - 1) : 0f;
        }

        private int ItemCount()
        {
            RectTransform content = Scroll.content;
            if (content == null)
            {
                return 0;
            }
            int count = 0;
            for (int i = 0; i < content.childCount; i++)
            {
                if (content.GetChild(i).gameObject.activeSelf)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
