using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace QuateVia.adventuremap {
    /// <summary>
    /// A map object the player clicks: the avatar walks to it and onClick fires when it arrives
    /// (within the activation distance). Disabled, it ignores clicks.
    /// </summary>
    public class MapObjectClickable : MonoBehaviour, IPointerClickHandler {
        public UnityEvent onClick = new UnityEvent();

        [Tooltip("The avatar stops and the click fires once it is this near.")]
        public float activationDistance = 2f;

        public void OnPointerClick(PointerEventData eventData) {
            Click();
        }

        /// <summary>
        /// Sends the avatar here; without an avatar the click fires at once. Ignored while the
        /// level selector takes no input.
        /// </summary>
        public void Click() {
            if (!enabled) { return; }
            if (AdventureMapLevelSelector.HasInstance && !AdventureMapLevelSelector.Instance.EnableInputs) { return; }

            if (AvatarNavigator.HasInstance) {
                AvatarNavigator.Instance.NavigateTo(transform.position, this, -1, Activate, activationDistance);
            } else {
                Activate();
            }
        }

        /// <summary>
        /// Called each physics step of a walk here: stops the walk (which fires the click) once
        /// the avatar is within the activation distance.
        /// </summary>
        public void NavigationUpdate(AvatarNavigator navigator, NavMeshAgent agent) {
            Vector3 delta = navigator.transform.position - transform.position;
            delta.y = 0f;
            if (delta.magnitude <= activationDistance) {
                navigator.StopNavigating();
            }
        }

        private void Activate() {
            if (enabled && onClick != null) {
                onClick.Invoke();
            }
        }
    }
}
