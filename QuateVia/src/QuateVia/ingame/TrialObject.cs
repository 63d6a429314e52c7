using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// The usual item object: a body (its renderer) with the item's text on it. A disabled item
    /// keeps its place but its text is dimmed, so the player sees it can no longer be chosen.
    /// </summary>
    public class TrialObject : BaseTrialObject
    {
        /// <summary>Alpha of the text of a disabled item.</summary>
        private const float DISABLED_TEXT_ALPHA = 0.5f;

        protected override void Activate()
        {
            base.Activate();
            SetTextAlpha(1f);
        }

        protected override void Disable()
        {
            base.Disable();
            SetTextAlpha(DISABLED_TEXT_ALPHA);
        }

        public override void ResetTrialObject()
        {
            base.ResetTrialObject();
            SetTextAlpha(1f);
        }

        private void SetTextAlpha(float alpha)
        {
            if (text != null)
            {
                Color color = text.color;
                color.a = alpha;
                text.color = color;
            }
        }
    }
}
