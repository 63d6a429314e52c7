using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Keeps the frame rate of the last frames; when AutomaticallyReduceQualityLevel is on and
    /// the game runs below MIN_FPS for a while, the quality level is lowered one step.
    /// </summary>
    public class QualityMonitor : MonoBehaviour
    {
        private const int FRAME_SAMPLES = 60;
        private const float MIN_FPS = 20f;
        private const float LOW_FPS_SECONDS = 5f;

        public static QualityMonitor Instance { get; private set; }

        public static bool HasInstance
        {
            get { return Instance != null; }
        }

        public bool AutomaticallyReduceQualityLevel = true;

        private readonly float[] frameTimes = new float[FRAME_SAMPLES];
        private int frameCount;
        private int nextSample;
        private float lowFpsTime;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Frames per second over the last sampled frames (0 before the first frame).
        /// </summary>
        public float ComputeAverageFPS()
        {
            int count = Mathf.Min(frameCount, FRAME_SAMPLES);
            float total = 0f;
            for (int i = 0; i < count; i++)
            {
                total += frameTimes[i];
            }
            return total > 0f ? count / total : 0f;
        }

        private void Update()
        {
            frameTimes[nextSample] = Time.unscaledDeltaTime;
            nextSample = (nextSample + 1) % FRAME_SAMPLES;
            frameCount++;

            if (!AutomaticallyReduceQualityLevel || frameCount < FRAME_SAMPLES)
            {
                return;
            }

            lowFpsTime = ComputeAverageFPS() < MIN_FPS ? lowFpsTime + Time.unscaledDeltaTime : 0f;
            int level = QualitySettings.GetQualityLevel();
            if (lowFpsTime > LOW_FPS_SECONDS && level > 0)
            {
                Debug.Log("Low frame rate, reducing quality level to " + (level - 1));
                QualitySettings.SetQualityLevel(level - 1, false);
                lowFpsTime = 0f;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
