using TMPro;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Counts down from countdownTime seconds, showing the whole seconds left and then goText.
    /// </summary>
    public class Countdown : MonoBehaviour
    {
        public float countdownTime = 3f;
        public TMP_Text label;
        public string goText = "!";

        private float remaining = -1f;

        /// <summary>
        /// Shows the countdown and starts it; false stops and hides it.
        /// </summary>
        public void Activate(bool active)
        {
            gameObject.SetActive(active);
            remaining = active ? countdownTime : -1f;
            Show();
        }

        private void Update()
        {
            if (remaining < 0f)
            {
                return;
            }
            remaining = Mathf.Max(0f, remaining - Time.deltaTime);
            Show();
            if (remaining <= 0f)
            {
                remaining = -1f;
            }
        }

        private void Show()
        {
            if (label != null && remaining >= 0f)
            {
                label.text = remaining > 0f ? Mathf.CeilToInt(remaining).ToString() : goText;
            }
        }
    }
}
