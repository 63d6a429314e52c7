using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Base of the map's banners (quest done, new pet, all collectibles found): shown after a delay
    /// growing in, and hidden again by Close (a button or the player).
    /// </summary>
    public class AnimatedBannerPopup : MonoBehaviour {
        [Tooltip("Object scaled in when the banner opens; the banner itself if not set.")]
        public Transform content;
        public float animationDuration = 0.4f;
        public AudioClip openSound;

        private int tweenID;

        /// <summary>
        /// True from the moment the banner shows until it is closed.
        /// </summary>
        public bool IsOpen { get; private set; }

        protected virtual void Awake() {
            if (content == null) {
                content = transform;
            }
        }

        protected virtual void OnDestroy() {
            StopTween();
        }

        /// <summary>
        /// Shows the banner after the delay (in seconds).
        /// </summary>
        public void Open(float delay) {
            if (delay > 0f && EventScheduler.HasInstance) {
                EventScheduler.Instance.ScheduleEvent(Show, delay);
            } else {
                Show();
            }
        }

        private void Show() {
            if (this == null) { return; }
            gameObject.SetActive(true);
            IsOpen = true;
            if (openSound != null && sound.SoundEngine.Instance != null) {
                sound.SoundEngine.Instance.Play(openSound);
            }
            StopTween();
            content.localScale = Vector3.one * 0.01f;
            if (GoKitLite.HasInstance) {
                tweenID = GoKitLite.instance.scaleTo(content, animationDuration, Vector3.one)
                    .setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
            } else {
                content.localScale = Vector3.one;
            }
        }

        public virtual void Close() {
            StopTween();
            IsOpen = false;
            gameObject.SetActive(false);
        }

        private void StopTween() {
            if (tweenID != 0 && GoKitLite.HasInstance) {
                GoKitLite.instance.stopTween(tweenID);
            }
            tweenID = 0;
        }
    }
}
