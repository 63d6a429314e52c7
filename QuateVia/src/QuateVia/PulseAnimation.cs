using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Pulses the object's scale while enabled; disabling puts the scale back.
    /// </summary>
    public class PulseAnimation : MonoBehaviour
    {
        /// <summary>
        /// The largest growth, as a fraction of the size (0.1 = 10 %).
        /// </summary>
        public float amplitude = 0.1f;

        /// <summary>
        /// Pulses per second.
        /// </summary>
        public float frequency = 1.5f;

        private Vector3 baseScale;
        private float elapsed;

        private void OnEnable()
        {
            baseScale = transform.localScale;
            elapsed = 0f;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            float pulse = 1f + amplitude * 0.5f * (1f - Mathf.Cos(elapsed * frequency * 2f * Mathf.PI));
            transform.localScale = baseScale * pulse;
        }

        private void OnDisable()
        {
            transform.localScale = baseScale;
        }
    }
}
