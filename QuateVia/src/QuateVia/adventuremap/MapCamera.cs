using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Camera logic of the map: orbits the avatar at a pitch and yaw and a distance, eases back to
    /// its own distance after an override, and shakes while ShakeTimer runs (the giant avatar's
    /// steps add to it).
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class MapCamera : MonoBehaviour {
        public float orbitDistance = 40f;
        [Tooltip("Degrees down from the horizon.")]
        public float pitch = 45f;
        public float yaw;
        [Tooltip("How fast the camera follows its target and distance.")]
        public float followSpeed = 4f;
        [Tooltip("Seconds an overridden distance is kept before easing back.")]
        public float overrideDuration = 3f;
        public float shakeAmount = 0.3f;

        public Transform target;

        private float overrideTimer;

        public float OriginalOrbitDistance { get; private set; }

        /// <summary>
        /// Seconds of shaking left; callers add to it.
        /// </summary>
        public float ShakeTimer { get; set; }

        private float currentDistance;

        private void Awake() {
            OriginalOrbitDistance = orbitDistance;
            currentDistance = orbitDistance;
        }

        /// <summary>
        /// Uses the given distance for a while, then eases back to the original one.
        /// </summary>
        public void OverrideOrbitDistance(float distance) {
            orbitDistance = distance;
            currentDistance = distance;
            overrideTimer = overrideDuration;
        }

        private void LateUpdate() {
            if (overrideTimer > 0f) {
                overrideTimer -= Time.deltaTime;
                if (overrideTimer <= 0f) {
                    orbitDistance = OriginalOrbitDistance;
                }
            }

            Transform followed = target;
            if (followed == null && AvatarNavigator.HasInstance) {
                followed = AvatarNavigator.Instance.transform;
            }
            if (followed == null) { return; }

            float step = Mathf.Clamp01(Time.deltaTime * followSpeed);
            currentDistance = Mathf.Lerp(currentDistance, orbitDistance, step);
            Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
            Vector3 wanted = followed.position - rotation * Vector3.forward * currentDistance;

            if (ShakeTimer > 0f) {
                ShakeTimer = Mathf.Max(0f, ShakeTimer - Time.deltaTime);
                wanted += UnityEngine.Random.insideUnitSphere * shakeAmount * Mathf.Min(1f, ShakeTimer);
            }

            transform.position = Vector3.Lerp(transform.position, wanted, step);
            transform.rotation = rotation;
        }
    }
}
