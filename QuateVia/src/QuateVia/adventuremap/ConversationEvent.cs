using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Reactions of a conversation participant to the triggers written in the dialogue lines:
    /// named events, or else an animator trigger of the same name.
    /// </summary>
    public class ConversationEvent : MonoBehaviour {
        [Serializable]
        public class TriggerEvent {
            public string trigger;
            public UnityEvent action = new UnityEvent();
        }

        public List<TriggerEvent> events = new List<TriggerEvent>();

        [Tooltip("Triggers without an event are set on this animator, if given.")]
        public Animator animator;

        /// <summary>
        /// Runs the reaction to the trigger; false when this participant has none.
        /// </summary>
        public bool HandleTrigger(string trigger) {
            bool handled = false;
            foreach (var e in events) {
                if (string.Equals(e.trigger, trigger, StringComparison.OrdinalIgnoreCase)) {
                    if (e.action != null) { e.action.Invoke(); }
                    handled = true;
                }
            }
            if (!handled && animator != null) {
                animator.SetTrigger(trigger);
                handled = true;
            }
            return handled;
        }
    }
}
