using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Sits on the Animator's object and passes its IK callback on to whoever listens.
    /// </summary>
    public class AnimatorEventDispatcher : MonoBehaviour {
        public delegate void AnimatorIKHandler(int layerIndex);

        public event AnimatorIKHandler onAnimatorIK;

        private void OnAnimatorIK(int layerIndex) {
            if (onAnimatorIK != null) {
                onAnimatorIK(layerIndex);
            }
        }
    }
}
