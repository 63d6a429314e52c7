using UnityEngine;

namespace QuateVia.ui
{
    /// <summary>
    /// The loading animation of the full-screen loading canvas. The canvas blocks the screen at
    /// once; the animation itself appears only after the delay given to InitializeShowTimer
    /// (real time, since time is almost stopped during a load). ShutDown takes the canvas away.
    /// </summary>
    public class FullScreenLoadAnim : MonoBehaviour
    {
        /// <summary>
        /// The spinner shown once the delay has passed.
        /// </summary>
        public GameObject animationObject;

        private float showAt = -1f;

        public void InitializeShowTimer(float delay)
        {
            transform.root.gameObject.SetActive(true);
            showAt = Time.realtimeSinceStartup + delay;
            SetAnimationVisible(delay <= 0f);
        }

        public void ShutDown()
        {
            showAt = -1f;
            SetAnimationVisible(false);
            transform.root.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (showAt >= 0f && Time.realtimeSinceStartup >= showAt)
            {
                showAt = -1f;
                SetAnimationVisible(true);
            }
        }

        private void SetAnimationVisible(bool visible)
        {
            if (animationObject != null)
            {
                animationObject.SetActive(visible);
            }
        }
    }
}
