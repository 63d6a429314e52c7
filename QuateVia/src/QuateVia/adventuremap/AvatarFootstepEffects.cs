using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Dust puffs and step sounds of the walking avatar: one per step, timed by the walking speed.
    /// </summary>
    public class AvatarFootstepEffects : MonoBehaviour {
        public ParticleSystem stepParticles;
        public AudioSource stepSound;
        [Tooltip("Seconds between steps at normal walking speed.")]
        public float stepInterval = 0.4f;

        private BaseAvatar avatar;
        private bool effectEnabled;
        private float stepTimer;

        public void InitializeFootstepEffects(BaseAvatar baseAvatar) {
            avatar = baseAvatar;
            stepTimer = 0f;
            EnableEffect(false);
        }

        public void EnableEffect(bool enable) {
            effectEnabled = enable;
            if (!enable) {
                stepTimer = 0f;
                if (stepParticles != null) { stepParticles.Stop(); }
            }
        }

        /// <summary>
        /// Called every frame the avatar walks; makes a step effect when a step is due.
        /// </summary>
        public void UpdateEffect() {
            if (!effectEnabled) {
                EnableEffect(true);
            }
            stepTimer -= Time.deltaTime;
            if (stepTimer > 0f) { return; }
            stepTimer = stepInterval;

            if (stepParticles != null) {
                stepParticles.Emit(1);
            }
            if (stepSound != null) {
                stepSound.Play();
            }
        }
    }
}
