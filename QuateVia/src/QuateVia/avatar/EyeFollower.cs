/*
 * Drives an avatar's eyes each frame. For the older model it also runs a timed blink, and for both
 * models it turns a look-at target into eye motion. Start reads the model kind from a BaseAvatar
 * on the same object. For the older model it also caches the head's SkinnedMeshRenderer and the
 * eye renderers that blinking hides. Update counts down the blink, closes and reopens the eyes
 * through blend shape 0, then aims the eyes. Older models slide the eye transforms, and newer
 * models rotate them by clamped angles. DontBlinkNow and OnDisable reopen the eyes.
 */
using System;
using UnityEngine;

namespace QuateVia.avatar
{
    public class EyeFollower : MonoBehaviour
    {
        /// <summary>
        /// Blink intervals are drawn from 1 to 10 seconds.
        /// </summary>
        private const float MIN_BLINK_INTERVAL = 1.0f;
        public const float MAX_BLINK_INTERVAL = 10.0f;

        public Transform lookAt;
        public Vector3 lookAtOffset = Vector3.zero;
        /// <summary>
        /// Used only when lookAt is null.
        /// </summary>
        public Vector3 lookAtPosition = Vector3.zero;

        /// <summary>
        /// The eye point is this far along head.up from the head's position.
        /// </summary>
        public float eyeHeight;
        public float eyeMoveRadius;
        /// <summary>
        /// Its absolute value is used, so a negative setting behaves like the positive one.
        /// </summary>
        public float eyeVerticalLimit = 25f;
        public Transform leftEye;
        public Transform rightEye;
        public Transform head;
        public GameObject headModel;
        private SkinnedMeshRenderer skin;

        private float eyeBlinkTime;
        /// <summary>
        /// 0 means open and 1 means closed. It drives the blend shape weight from 0 to 100.
        /// </summary>
        private float eyesClosedFactor;

        private Renderer headRenderer;
        private Renderer leftEyeRenderer;
        private Renderer rightEyeRenderer;

        Vector3 eyeVelocity;

        /// <summary>
        /// Stays false when no BaseAvatar is found, so that object is treated as the older model.
        /// </summary>
        private bool isNewAvatar;

        public void Start()
        {
            BaseAvatar avatar = GetComponent<BaseAvatar>();

            if (avatar != null)
            {
                isNewAvatar = avatar.IsNewAvatarModel;
            }

            if (!isNewAvatar)
            {
                skin = headModel.GetComponent<SkinnedMeshRenderer>();
                
                eyeBlinkTime = UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);

                if (leftEye != null)
                {
                    leftEyeRenderer = leftEye.GetComponent<Renderer>();
                }
                
                if (rightEye != null)
                {
                    rightEyeRenderer = rightEye.GetComponent<Renderer>();
                }

            }

            if (headModel != null)
            {
                headRenderer = headModel.GetComponent<Renderer>();
            }
        }

        /// <summary>
        /// Delays the next blink by time plus a random 1 to 10 seconds and forces the eyes open.
        /// For example, time 3 gives the next blink after 4 to 13 seconds. Newer models ignore this
        /// call.
        /// </summary>
        public void DontBlinkNow(float time)
        {
            if (isNewAvatar)
            {
                return;
            }

            // Don't blink for the next time.
            eyeBlinkTime = time + UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);

            // Make sure eyes are open.
            RemoveBlink();
        }

        public void OnDisable()
        {
            // The eyes are not reopened once Game.Exited is set.
            if(!Game.Exited)
            {
                RemoveBlink();
            }
        }

        /// <summary>
        /// Each part is null-checked, so an older model with missing eyes or skin still reopens
        /// whatever it has.
        /// </summary>
        private void RemoveBlink()
        {
            if (isNewAvatar)
            {
                return;
            }

            if (skin)
            {
                skin.SetBlendShapeWeight(0, 0);
            }

            if (leftEyeRenderer != null)
            {
                leftEyeRenderer.enabled = true;
            }
            
            if (rightEyeRenderer != null)
            {
                rightEyeRenderer.enabled = true;
            }
        }

        float horVelo = 0f;
        float verVelo = 0f;

        public void Update()
        {
            // An offscreen head skips the whole update, including the blink countdown, which
            // pauses until the head is visible again.
            if (headRenderer != null && !headRenderer.isVisible)
            {
                return;
            }

            if (!isNewAvatar)
            {
                const float BLINK_SPEED = 60;

                // Reset blink interval if it's up.
                eyeBlinkTime -= Time.deltaTime;

                // While the timer is at or below 0, the eyes close at 60 per second, so they are
                // fully shut in about 0.017 s. When the timer reaches -0.2, a new interval starts
                // and the eyes reopen at the same speed.
                if (eyeBlinkTime <= 0)
                {
                    eyesClosedFactor += Time.deltaTime * BLINK_SPEED;

                    // Create a little delay before opening the eyes again.
                    if (eyeBlinkTime <= -0.2f)
                    {
                        eyeBlinkTime = UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
                    }
                }
                else
                {
                    eyesClosedFactor -= Time.deltaTime * BLINK_SPEED;
                }
                // The eye meshes are hidden from 0.1 upward. The test uses the value before
                // clamping.
                rightEyeRenderer.enabled = leftEyeRenderer.enabled = eyesClosedFactor < 0.1f;

                // Clamping keeps the factor in 0..1 so it cannot build up past fully open or shut.
                // For example, 1.3 becomes 1, which gives weight 100.
                eyesClosedFactor = Math.Min(1f, Math.Max(0f, eyesClosedFactor));
                // Set blend shape amount
                skin.SetBlendShapeWeight(0, eyesClosedFactor * 100);
            }

            // Position of eyes.
            Vector3 eyePos = head.position + eyeHeight * head.up;

            // Target position to look at.
            Vector3 target = (lookAt != null ? lookAt.position : lookAtPosition) + lookAtOffset;

            // Where are we looking at.
            Vector3 eyeTarget = eyePos - target;

            Debug.DrawLine(eyePos, target, Color.blue);

            // The blink step above still runs. With a zero or negative frame time only eye aiming
            // is skipped, so the eyes stay where they were.
            if (Time.deltaTime <= 0)
            {
                // Can't update.
                return;
            }

            // Point eyes.
            if (!isNewAvatar)
            {
                // eyeTarget points from the target to the eye, so negating it in head space gives
                // the head-local direction toward the target.
                Vector3 localTarget = -head.InverseTransformDirection(eyeTarget);

                // A distant target is clamped to eyeMoveRadius. A target closer than that radius
                // uses its full offset.
                if (localTarget.sqrMagnitude > eyeMoveRadius * eyeMoveRadius)
                {
                    localTarget = localTarget.normalized * eyeMoveRadius;
                }
                // Dropping z keeps the eyes sliding in the head's local x-y plane.
                localTarget.z = 0;

                // Both eyes get the same local offset, smoothed over about 0.07 s from the left
                // eye's current position.
                rightEye.localPosition = leftEye.localPosition = Vector3.SmoothDamp(leftEye.localPosition, localTarget, ref eyeVelocity, .07f);
            }
            else
            {
                eyeTarget = -head.InverseTransformDirection(eyeTarget);

                // This is the angle between the direction and the same direction with x removed,
                // signed by x. For example, direction (1,0,1) gives +45 degrees, which is clamped
                // to 20.
                float horAngle = Vector3.Angle(eyeTarget, new Vector3(0.0f, eyeTarget.y, eyeTarget.z)) *
                    (eyeTarget.x <= 0 ? -1 : 1);

                horAngle = Mathf.Clamp(horAngle, -20.0f, 20.0f);

                // This is the angle between the direction and the same direction with y removed,
                // signed by y, then clamped to plus or minus the vertical limit.
                float verAngle = Vector3.Angle(eyeTarget, new Vector3(eyeTarget.x, 0.0f, eyeTarget.z)) *
                    (eyeTarget.y <= 0 ? -1 : 1);

                float limit = Mathf.Abs(eyeVerticalLimit);
                verAngle = Mathf.Clamp(verAngle, -limit, limit);

                var angle = rightEye.localEulerAngles;
                // Local y is always 0, and the horizontal angle is measured around 180 on z.
                var newAngle = new Vector3(verAngle, 0, 180 + horAngle);

                // SmoothDampAngle follows the shortest way around 360 degrees. It starts from the
                // right eye's angles, and both eyes receive the result.
                newAngle.z = Mathf.SmoothDampAngle(angle.z, newAngle.z, ref horVelo, .07f);
                newAngle.x = Mathf.SmoothDampAngle(angle.x, newAngle.x, ref verVelo, .07f);

                rightEye.localEulerAngles = newAngle;
                leftEye.localEulerAngles = newAngle;
            }
        }
    }
}
