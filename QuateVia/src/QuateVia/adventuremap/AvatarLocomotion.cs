using UnityEngine;
using UnityEngine.AI;
using QuateVia.avatar;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Enables the navmeshagent for navigation and animates the avatar's walking animation.
    /// </summary> 
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(EyeFollower))]
    public class AvatarLocomotion : MonoBehaviour {

        /// <summary>
        /// Animator for the avatar.
        /// </summary>
        public Animator AnimController {
            // Lazily found on first access so callers made before Start still get the child
            // Animator; stays null if the hierarchy has none.
            get {
                if (_animController == null) {
                    _animController = gameObject.GetComponentInChildren<Animator>();
                }
                return _animController;
            }
        }

        /// <summary>
        /// True if the avatar is walking from a path to a location.
        /// </summary>
        public bool IsMoving {
            get {
                if (agent == null) {
                    return false;
                }
                // Velocity rather than path state, because a freshly set destination does not move
                // the agent until later frames. The 0.001 threshold on the squared speed means
                // about 0.03 units per second.
                return agent.velocity.sqrMagnitude > 0.001f; // agent.SetDestination doesn't have effect on isMoving right away, so we need to check velocity
            }
        }

        public bool IsLooking { get; set; }

        /// <summary>
        /// Walking animator animates walking when it's speed parameter is no 0 > 
        /// </summary>
        private static readonly int ANIM_SPEED = Animator.StringToHash("Speed");
        /// <summary>
        /// Walking animation speed multiplier
        /// </summary>
        [Header("Walking animation")]
        [SerializeField]
        private float walkAnimationSpeed = 1f;


        [Header("Look At")]
        
        private Vector3 lookAtTargetPosition;

        [SerializeField]
        private float lookAtCoolTime = 0.2f;

        [SerializeField]
        private float lookAtHeatTime = 0.2f;

        [SerializeField]
        private float headTurningSpeed = 1f;

        [SerializeField]
        private float lookAtDelay = 0.5f;

        private Transform head;
        private Vector3 lookAtPosition;

        private float lookAtWeight;
        private NavMeshAgent agent; // cached reference
        private EyeFollower eyeFollower; // cached reference
        private int startedMovingOnFrame;


        /// <summary>
        /// Cached reference, use property Animator instead of this.
        /// </summary>
        private Animator _animController;

        internal float DefaultStoppingDistance { get; private set; }

        private MapCamera mapCamera;

        private AvatarFootstepEffects footstepEffects;

        /// <summary>
        /// Only the direction to pos is kept; the look target is placed 5 units out along it, so a
        /// target right next to the avatar still gives a usable direction. A duration of zero or
        /// less falls back to lookAtDelay.
        /// </summary>
        internal void OverrideLookAtPosition(Vector3 pos, float duration = -1) {
            Vector3 directionToMove = pos - transform.position;
            lookAtTargetPosition = transform.position + directionToMove.normalized * 5;
            if (duration > 0) {
                lookAtOverrideTime = duration;
            } else {
                lookAtOverrideTime = lookAtDelay;
            }
        }

        private float lookAtOverrideTime;

        /// <summary>
        /// The agent reference is needed by Start, StopMoving and Update, so it is cached here
        /// before any of them can run.
        /// </summary>
        void Awake() {
            agent = GetComponent<NavMeshAgent>();
            footstepEffects = GetComponent<AvatarFootstepEffects>();
        }

        void Start() {
            agent.enabled = true;
            // Snaps the agent onto the navmesh at the current transform so its first path starts
            // from where the avatar actually stands.
            agent.Warp(transform.position);
            agent.updateRotation = true;
            // Captured before any NavigateTo call overwrites agent.stoppingDistance, so navigation
            // can restore this value later.
            DefaultStoppingDistance = agent.stoppingDistance;

            // IK callbacks arrive on the Animator's object, not this one, so a dispatcher there
            // forwards them to OnAnimatorIKEvent.
            AnimatorEventDispatcher aed = AnimController.gameObject.AddOrGetComponent<AnimatorEventDispatcher>();
            aed.onAnimatorIK += OnAnimatorIKEvent;

            eyeFollower = GetComponent<EyeFollower>();

            var baseAvatar = GetComponent<BaseAvatar>();

            head = eyeFollower.head.transform;
            lookAtTargetPosition = lookAtPosition = head.position + head.forward * 3;
            IsLooking = true;
            isNewAvatar = baseAvatar.IsNewAvatarModel;
            eyeFollower.lookAtPosition = lookAtTargetPosition + Vector3.up * .7f;

            var map = AdventureMap.Instance;
            mapCamera = map.MapCamera.GetComponent<MapCamera>();

            if (footstepEffects != null) {
                footstepEffects.InitializeFootstepEffects(baseAvatar);
            }

            // The avatar begins at rest with the agent disabled; StartMoving must run before it
            // walks.
            StopMoving();
        }

        private bool isNewAvatar;

        public void StartMoving() {
            agent.enabled = true;
            if (agent.isOnNavMesh) {
                agent.isStopped = false;
            }
            agent.updateRotation = true;
            IsLooking = true;
            // Recorded so Update does not stop the agent in the first frames, while velocity is
            // still zero before the path takes effect.
            startedMovingOnFrame = Time.frameCount;
        }

        public void StopMoving() {
            if (agent.isOnNavMesh) {
                agent.ResetPath();
                agent.isStopped = true; // the movement script does updates only when it's moving. Otherwise, the model might stay still at the cliff edge
            }
            agent.updateRotation = false; // otherwise the navmeshagent will move the avatar to the forward -direction automatically
            agent.velocity = Vector3.zero;
            // Disabling the agent stops it from pushing the transform while idle. Callers that
            // move again must re-enable it, as StartMoving and NavigateTo do.
            agent.enabled = false;

            if (AnimController != null) {
                AnimController.SetFloat(ANIM_SPEED, 0);
            }
            if (footstepEffects != null) {
                footstepEffects.EnableEffect(false);
            }
        }

        void Update() {
            if (!agent.isOnNavMesh) {
                return;
            }
            Vector3 velocity = agent.velocity;
            float velocityMagnitude = velocity.sqrMagnitude;

            // Animator Speed is the fraction of full agent speed, scaled by walkAnimationSpeed.
            // For example, 1.5 of 3 with a multiplier of 1 gives 0.5.
            AnimController.SetFloat(ANIM_SPEED, velocity.magnitude / agent.speed * walkAnimationSpeed);
            if (velocityMagnitude > 0 && agent.remainingDistance > agent.stoppingDistance && agent.hasPath) {

                // The agent might rotate too slowly. That's why I rotate it manually.
                Vector3 lookAtPosition = lookAtTargetPosition;
                // During an override the head keeps facing the clicked target; once it expires it
                // follows the next path corner.
                if (lookAtOverrideTime > 0) {
                    lookAtOverrideTime -= Time.deltaTime;
                } else {
                    lookAtPosition = agent.steeringTarget + transform.forward;
                }


                lookAtPosition.y = head.position.y; // the avatar just nods by accident. Better to keep the head lookin' front. It looks way better.

                lookAtTargetPosition = lookAtPosition;
                eyeFollower.lookAtPosition = lookAtPosition;

                // Apply camera shake to the walk animation, but not in small mode
                if (AvatarAnimationAudio.GiantMode && mapCamera != null) {
                    float animSpeed = AnimController.GetFloat(ANIM_SPEED);
                    // Shake builds up with walk speed. At Speed 1 it adds 0.025 per frame, so it
                    // depends on frame rate.
                    mapCamera.ShakeTimer += animSpeed * 0.025f;

                    if (footstepEffects != null) {
                        footstepEffects.UpdateEffect();
                    }
                }

            } else if (velocityMagnitude < 0.0001f) {
                // Slowly turn towards the item

                var lp = lookAtTargetPosition;
                lp.y = head.position.y;
                eyeFollower.lookAtPosition = lp;

                // The one-frame grace covers the frame in which movement starts and velocity is
                // still zero.
                if (!agent.isStopped && Time.frameCount > startedMovingOnFrame + 1) {
                    StopMoving();
                }

            }

        }


        private void OnAnimatorIKEvent(int layerIndex) {
            Vector3 eyePos = head.position;
            // Both look points are flattened to eye height so the head turns only horizontally.
            this.lookAtTargetPosition.y = this.lookAtPosition.y = eyePos.y;

            float weight = IsLooking ? 1 : 0;
            Vector3 toTarget = this.lookAtTargetPosition - eyePos;
            // For the new model, a target within 1.5 units is pushed 2 units further out to avoid
            // extreme head angles close up.
            if (isNewAvatar && toTarget.sqrMagnitude <= 1.5f * 1.5f) {
                this.lookAtTargetPosition += toTarget.normalized * 2;
            }

            Vector3 lookAtDir = this.lookAtPosition - eyePos; 
            Vector3 targetDir = this.lookAtTargetPosition - eyePos;
            // Turning speed scales with the gap between the current and target look points,
            // reaching full speed at 3 units or more. A 1.5 unit gap gives 0.25.
            float turningAmount = Mathf.Clamp01((targetDir - lookAtDir).sqrMagnitude / (3.0f * 3.0f));
            lookAtDir = Vector3.RotateTowards(lookAtDir, targetDir, headTurningSpeed * Time.deltaTime * turningAmount , float.PositiveInfinity);
            lookAtDir.y = 0;

            if (isNewAvatar) {
                eyePos += eyeFollower.eyeHeight * 0.7f * Vector3.up;
            }

            this.lookAtPosition = eyePos + lookAtDir;

            float lerpTime = weight > lookAtWeight ? lookAtHeatTime : lookAtCoolTime;
            // Weight moves toward 1 over lookAtHeatTime seconds and toward 0 over lookAtCoolTime
            // seconds. A time of zero would divide by zero.
            lookAtWeight = Mathf.MoveTowards(lookAtWeight, weight, Time.deltaTime / lerpTime);
            if (isNewAvatar) {
                AnimController.SetLookAtWeight(lookAtWeight, 0, 0.5f, 0, 0.6f);
            } else {
                AnimController.SetLookAtWeight(lookAtWeight, 0.1f, 0.5f, 0, 0.5f);
            }
            AnimController.SetLookAtPosition(this.lookAtPosition);
        }

    } // class
} // namespace
