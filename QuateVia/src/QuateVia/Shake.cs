using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Shakes the object sideways for duration seconds each time the component is enabled (e.g.
    /// to show a refused input), then puts it back and disables itself.
    /// </summary>
    public class Shake : MonoBehaviour
    {
        public float duration = 0.4f;
        public float amplitude = 10f;
        public float frequency = 20f;

        private Vector3 restPosition;
        private float elapsed;

        private void OnEnable()
        {
            restPosition = transform.localPosition;
            elapsed = 0f;
        }

        private void Update()
        {
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= duration)
            {
                enabled = false;
                return;
            }
            // The swing dies out towards the end.
            float offset = Mathf.Sin(elapsed * frequency * 2f * Mathf.PI) * amplitude * (1f - elapsed / duration);
            transform.localPosition = restPosition + new Vector3(offset, 0f, 0f);
        }

        private void OnDisable()
        {
            transform.localPosition = restPosition;
        }
    }
}
