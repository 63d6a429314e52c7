/*
 * Moves the avatar over the navmesh on request and tells a one-shot listener when the trip ends.
 * NavigateTo snaps the target to a reachable navmesh point, picks a stopping distance, computes a
 * path, hands it to the agent and to AvatarLocomotion.StartMoving, and stores the listener. Update
 * watches locomotion.IsMoving: when the avatar goes from moving to still it calls and clears the
 * listener, and while it stays still it counts idle time and fires onIdleEvent once, until the
 * next NavigateTo. FixedUpdate forwards steps to the clicked object while a trip is running. Awake
 * sets the static instance and OnDestroy clears it.
 */
using UnityEngine;
using UnityEngine.AI;
using QuateVia.treasure;
using QuateVia.game;
using UnityEngine.Events;

namespace QuateVia.adventuremap {

    /// <summary>
    /// Singleton.
    /// Navigates the avatar on the navmesh and reports when the navigation finishes or the avatar idles.
    /// </summary> 
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(AvatarLocomotion))]
    public class AvatarNavigator : MonoBehaviour {

        public Vector3 TargetPos {
            get {
                return agent.destination;
            }
        }

        public static bool HasInstance {
            get {
                return _instance != null;
            }
        }

        public static AvatarNavigator Instance {
            get {
                return _instance;
            }
        }

        private static AvatarNavigator _instance;

        [Header("Idling")]
        [SerializeField]
        private float secondsBeforeIdle = 2f;

        /// <summary>
        /// Called when the avatar has idled for X seconds. 
        /// </summary>
        public UnityEvent onIdleEvent = new UnityEvent();

        /// <summary>
        /// One-shot callback. It is cleared before it is called, on OnDisable, and when NavigateTo
        /// finds no valid path.
        /// </summary>
        public DefaultDelegate onNavigationFinished;
        private bool wasMoving;
        private float idleTimer;
        private bool idleEventFired;
        private NavMeshAgent agent;
        private AvatarLocomotion locomotion;
        private int walkableMask;

        private MapObjectClickable navigationTargetClickable;
        /// <summary>
        /// Incremented by every NavigateTo call. StopNavigating compares it before and after
        /// calling the listener to tell whether the listener started a new trip.
        /// </summary>
        private int navigationCount;

        public MapObjectClickable GetNavigationTargetClickable() {
            return navigationTargetClickable;
        }

        void Awake() {
            agent = GetComponent<NavMeshAgent>();
            locomotion = GetComponent<AvatarLocomotion>();
            _instance = this;
            // Area bitmask holding the "Walkable" area plus area index 4. It is used by every
            // SamplePosition call in this class.
            walkableMask = (1 << NavMesh.GetAreaFromName("Walkable")) | (1 << 4);
        }

        void OnDisable() {
            onNavigationFinished = null;
        }

        void OnDestroy() {
            _instance = null;
        }

        /// <summary>
        /// Casts a ray down from 5 units above the point, up to 30 units long, to reach the Terrain
        /// layer. It refreshes the localized navmesh, then snaps to the navmesh within 10 units. If
        /// no navmesh is found, it returns false but still places the avatar at the unsnapped
        /// point.
        /// </summary>
        public bool SetStartingPosition(Vector3 pos) {

            RaycastHit hit;
            // Find the ground for avatar
            if (Physics.Raycast(pos + new Vector3(0, 5, 0), Vector3.down, out hit, 30, 1 << LayerMask.NameToLayer("Terrain"))) {
                pos = hit.point;
            }

            LocalizedNavMesh.Instance.UpdateNavMeshWithPosition(pos);

            bool success = false;
            NavMeshHit navHit;
            if (NavMesh.SamplePosition(pos, out navHit, 10.0f, walkableMask)) {
                agent.Warp(navHit.position);
                transform.position = navHit.position;
                success = true;
            } else {
                Debug.LogWarning("Didn't find suitable position for the avatar near " + pos);
                agent.Warp(pos);
                transform.position = pos;
            }
            locomotion.enabled = true;
            
            return success;
        }

        /// <summary>
        /// Immediately warps the avatar to the given position (the same way its done with the editor)
        /// </summary>
        /// <param name="pos">Position where the avatar will be warped to.</param>
        /// <param name="raycastToTerrain">If true, a raycast is done to the downward direction to find the terrain. This is used for setting the position according to the raycast hit.</param>
        public void Warp(Vector3 pos, bool raycastToTerrain, bool sampleNavMesh = false) {

            RaycastHit hit;
            // Find the ground for avatar
            if (raycastToTerrain && Physics.Raycast(pos + new Vector3(0, 5, 0), Vector3.down, out hit, 30, 1 << LayerMask.NameToLayer("Terrain"))) {
                pos = hit.point;
            }

            // Sampling moves the point to the end of the path the agent can actually walk, not
            // just to the nearest navmesh point.
            if (sampleNavMesh) {
                pos = SamplePositionFromNavMeshThatAgentCanReach(pos);
            }

            agent.Warp(pos);
            transform.position = pos;
        }

        /// <summary>
        /// First snaps the point to the navmesh within 4 units. If the agent stands on the navmesh,
        /// it returns the last corner of the computed path, so an unreachable point becomes the end
        /// of the partial path. If the path is invalid or the agent is off the navmesh, it returns
        /// the snapped or unchanged point.
        /// </summary>
        private Vector3 SamplePositionFromNavMeshThatAgentCanReach(Vector3 pos) {

            NavMeshPath path = new NavMeshPath();
            NavMeshHit navHit;

            if (NavMesh.SamplePosition(pos, out navHit, 4, walkableMask)) {
                pos = navHit.position;
            }

            if (agent.isOnNavMesh) {
                agent.enabled = true;
                agent.CalculatePath(pos, path);
                if (path.status != NavMeshPathStatus.PathInvalid) {
                    var corners = path.corners;
                    for (int i=1;i<corners.Length;i++) {
                        Debug.DrawLine(corners[i - 1], corners[i], Color.blue, 5);
                    }
                    pos = corners[corners.Length - 1];
                }
            }

            return pos;
        }

        /// <summary>
        /// The listener may call NavigateTo, which raises navigationCount and installs its own
        /// listener and target. For example, 3 before and 4 after means a new trip started, so its
        /// state is kept rather than cleared.
        /// </summary>
        public void StopNavigating() {
            locomotion.StopMoving();

            int countBefore = navigationCount;
            CallFinishedListener();

            if (navigationCount == countBefore) {
                onNavigationFinished = null;
                navigationTargetClickable = null;
            }
        }

        public bool NavigateTo(
            Vector3 targetPos, MapObjectClickable clickedObject, float stoppingDistance = -1, DefaultDelegate navigationFinishedListener = null, float activationRadius = -1) {

            navigationCount++;
            navigationTargetClickable = clickedObject;

            NavMesh.avoidancePredictionTime = 0;

            // Teleports instead of walking: always when AvatarWarping is set, or under cheats
            // while Ctrl or Command is held. The listener is set first so that StopNavigating
            // calls it right away.
            if (Ekapeli.CheatsEnabled || AdventureMapLevelSelector.AvatarWarping) {
                if (AdventureMapLevelSelector.AvatarWarping || GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.LeftCommand)) {
                    NavMeshHit navHit;

                    if (NavMesh.SamplePosition(targetPos, out navHit, 4, walkableMask)) {
                        targetPos = navHit.position;
                    }

                    onNavigationFinished = navigationFinishedListener;
                    Warp(targetPos, false, false);
                    StopNavigating();

                    if (AdventureMapLevelSelector.HasInstance)
                        AdventureMapLevelSelector.Instance.VisualizeClick(targetPos, NavMeshPathStatus.PathPartial);

                    return true;
                }
            }

            Vector3 originalTargetPosition = targetPos;

            targetPos = SamplePositionFromNavMeshThatAgentCanReach(targetPos);
            // When an object was clicked and snapping moved the target by at least 0.1 units
            // (squared 0.01), the stopping distance becomes 0.5, replacing the caller's value.
            if (clickedObject != null) {
                if ((originalTargetPosition - targetPos).sqrMagnitude >= 0.01f) {
                    stoppingDistance = 0.5f;
                }
            }

            // A negative value selects the default that AvatarLocomotion read from the agent in
            // Start.
            if (stoppingDistance >= 0) {
                agent.stoppingDistance = stoppingDistance;
            } else {
                agent.stoppingDistance = locomotion.DefaultStoppingDistance;
            }

            Debug.DrawLine(targetPos + new Vector3(-1, 0, 0), targetPos + new Vector3(1, 0, 0), Color.red, 2);
            Debug.DrawLine(targetPos + new Vector3(0, 0, -1), targetPos + new Vector3(0, 0, 1), Color.red, 2);

            locomotion.OverrideLookAtPosition(targetPos);

            locomotion.IsLooking = true;
            idleTimer = 0;
            idleEventFired = false;

            NavMeshPath path = new NavMeshPath();

            agent.enabled = true;

            NavMeshHit hit;

            // An agent that is off the navmesh is pulled back within 10 units so CalculatePath can
            // run. Otherwise the status stays PathInvalid.
            if (!agent.isOnNavMesh && NavMesh.SamplePosition(agent.transform.position, out hit, 10, walkableMask)) {
                agent.Warp(hit.position);
            }

            NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;

            if (agent.isOnNavMesh) {
                agent.CalculatePath(targetPos, path);
                status = path.status;
            }

            var hasInst = AdventureMapLevelSelector.HasInstance;
            if (hasInst) {
                // The click is shown at the point actually clicked, with the path status, not at
                // the snapped target.
                AdventureMapLevelSelector.Instance.VisualizeClick(originalTargetPosition, status);
            }

            if (status == NavMeshPathStatus.PathInvalid) {
                onNavigationFinished = null;
                return false;
            }

            agent.SetPath(path);
            locomotion.StartMoving();

            // IsMoving reads velocity, which lags behind SetPath. Resetting wasMoving means the
            // finish is reported only after this trip has really started moving.
            wasMoving = false;
            onNavigationFinished = navigationFinishedListener;
            return true;
        }


        void FixedUpdate() {
            // Runs only while a clicked target and a pending listener both exist.
            if (locomotion.IsMoving && navigationTargetClickable != null && onNavigationFinished != null) {
                navigationTargetClickable.NavigationUpdate(this, agent);
            }
        }



        void Update() {
            if (!locomotion.IsMoving) {
                if (wasMoving && onNavigationFinished != null) {
                    CallFinishedListener();
                    wasMoving = false;
                }

                if (!idleEventFired) {
                    idleTimer += Time.deltaTime;
                    if (idleTimer >= secondsBeforeIdle) {
                        if (onIdleEvent != null) {
                            onIdleEvent.Invoke();
                            idleEventFired = true;
                        }
                        // Subtracts the period so the overshoot carries over instead of resetting
                        // the timer to zero.
                        idleTimer -= secondsBeforeIdle;
                    }
                }

            } else if (locomotion.IsMoving) {
                idleTimer = 0;
                wasMoving = true;
            }

        }

        private void CallFinishedListener() {
            if (onNavigationFinished != null) {

                // The field is cleared before the call, so a listener that starts a new navigation
                // keeps its new listener, and the old one cannot run twice.
                var listener = onNavigationFinished;
                onNavigationFinished = null;

                listener();
            }
        }
    }
}
