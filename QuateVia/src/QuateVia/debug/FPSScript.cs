using UnityEngine;

namespace QuateVia.debug
{
    /// <summary>
    /// Frame rate meter of the FPS overlay ("FPSDebugCanvas"): counts frames over windows of
    /// <see cref="updateInterval"/> seconds of real time, then puts the rate in FpsStr and raises
    /// Updated, which the reader clears.
    /// </summary>
    public class FPSScript : MonoBehaviour
    {
        /// <summary>Seconds of real time per measurement.</summary>
        public float updateInterval = 0.5f;

        private float elapsed;
        private int frames;

        /// <summary>The last measured frames per second, with one decimal.</summary>
        public string FpsStr { get; private set; } = "-";

        /// <summary>Set when FpsStr has a new value.</summary>
        public bool Updated { get; set; }

        private void Update()
        {
            elapsed += Time.unscaledDeltaTime;
            frames++;
            if (elapsed >= updateInterval)
            {
                FpsStr = (frames / elapsed).ToString("0.0");
                Updated = true;
                elapsed = 0f;
                frames = 0;
            }
        }
    }
}
