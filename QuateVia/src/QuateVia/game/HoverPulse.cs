/*
 * Scales the object with a cosine pulse while the mouse is over it, taking the scale captured in
 * OnEnable as its resting size. It uses unscaled time, so it keeps pulsing at a time scale of 0.
 */
using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// While enabled, the object pulses in size when the mouse is over it, and the cursor shows
    /// that it can be clicked. Disabling stops both.
    /// </summary>
    public class HoverPulse : MonoBehaviour {
        public float amplitude = 0.1f;
        public float frequency = 2f;

        private Vector3 baseScale;
        private bool hovered;
        private float elapsed;

        private void OnEnable() {
            baseScale = transform.localScale;
        }

        private void OnMouseEnter() {
            if (!enabled || Game.Paused)
            {
                return;
            }
            hovered = true;
            elapsed = 0f;
            MouseCursorManager.cursorType = MouseCursorManager.CursorType.HIGHLIGHT;
        }

        private void OnMouseExit() {
            EndHover();
        }

        private void Update() {
            if (!hovered)
            {
                return;
            }
            elapsed += Time.unscaledDeltaTime;
            // The scale runs from 1 to 1+amplitude and starts at 1, so it never jumps. With the
            // defaults 0.1 and 2, it peaks at 1.1 after 0.25 s and is back to 1 at 0.5 s.
            float pulse = 1f + amplitude * 0.5f * (1f - Mathf.Cos(elapsed * frequency * 2f * Mathf.PI));
            transform.localScale = baseScale * pulse;
        }

        private void OnDisable() {
            EndHover();
        }

        private void EndHover() {
            // Without a hover in progress, the scale and cursor are left alone.
            if (!hovered)
            {
                return;
            }
            hovered = false;
            transform.localScale = baseScale;
            MouseCursorManager.cursorType = MouseCursorManager.CursorType.DEFAULT;
        }
    }
}
