using UnityEngine;

namespace QuateVia.util
{
    /// <summary>
    /// Fades the CanvasGroup on this object from its alpha at the moment the component is enabled
    /// to targetAlpha, over fadeTime seconds after delay seconds, then disables itself. Enabling
    /// it again starts a new fade.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupFade : MonoBehaviour
    {
        public float delay = 0f;
        public float fadeTime = 0.25f;
        public float targetAlpha = 1f;

        /// <summary>
        /// Fades in real time, so a paused game still fades.
        /// </summary>
        public bool timeScaleIndependent = false;

        private CanvasGroup group;
        private float startAlpha;
        private float elapsed;

        private void OnEnable()
        {
            group = GetComponent<CanvasGroup>();
            startAlpha = group != null ? group.alpha : targetAlpha;
            elapsed = 0f;
        }

        private void Update()
        {
            if (group == null)
            {
                enabled = false;
                return;
            }

            elapsed += timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            if (elapsed < delay)
            {
                return;
            }

            float t = fadeTime > 0f ? Mathf.Clamp01((elapsed - delay) / fadeTime) : 1f;
            group.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            if (t >= 1f)
            {
                enabled = false;
            }
        }
    }
}
