/*
 * On entering the animator state whose short name matches stateName, picks a random integer in [0,
 * randomCount) and writes it to the integer parameter named by paramName. With
 * preventSameAnimationRepeat set, it redraws up to ten times to avoid repeating the previous pick.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class RandomAnimBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// the name of the integer parameter used to determine which random animation is being played
        /// </summary>
        [SerializeField]
        private string paramName;

        /// <summary>
        /// the amount of different states
        /// </summary>
        [SerializeField]
        private int randomCount;

        [SerializeField]
        private bool preventSameAnimationRepeat;

        [SerializeField]
        [Tooltip( "Name of the animator state to which this behaviour is attached to" )]
        private string stateName;

        #region Private variables

        private int paramHash;
        private int previousValue;
        private int stateHash;

        #endregion // Private variables

        private void Awake()
        {
            this.paramHash = Animator.StringToHash( this.paramName );
            this.stateHash = Animator.StringToHash( this.stateName );
            // Random.Range here never returns -1, so the first pick is never rejected.
            this.previousValue = -1;
        }

        public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
        {
            if ( this.stateHash == stateInfo.shortNameHash )
            {
                int newValue = 0;
                // The cap of ten keeps the loop bounded. With randomCount 1 every draw is 0, so
                // after ten tries 0 is used again anyway.
                for ( int i = 0; i < 10; i++ )
                {
                    newValue = UnityEngine.Random.Range( 0, this.randomCount );
                    if ( !this.preventSameAnimationRepeat || newValue != this.previousValue )
                        break;
                }
                animator.SetInteger( this.paramHash, newValue );
                this.previousValue = newValue;
            }
        }
    }
}
