/*
 * Drives an Animator's IK pass: it aims the look-at at a target transform and pins the left and
 * right hands to optional target transforms. A target handed over through StartLookingAt is eased
 * toward with SmoothDamp, while a target assigned only in the inspector is followed exactly. Start
 * has to find an Animator, or the component turns itself off.
 */
using UnityEngine;

namespace QuateVia.avatar
{
	public class AnimatorLookAtTarget : MonoBehaviour
	{
		#region Data
		public Animator animator;

		public float lookAtWeight = 1;
		public float lookAtBodyWeight = 0.5f;
		public float lookAtHeadWeight = 1;
		[Header( "Look At IK Target" )]
		[UnityEngine.Serialization.FormerlySerializedAs( "target" )]
		public Transform lookAtTarget;

		[Header( "Hand IK Targets" )]
		public Transform leftHandIKTarget;
		public float leftHandIKWeight = 1;
		public Transform rightHandIKTarget;
		public float rightHandIKWeight = 1;

		private Vector3 currentLookAtTargetPos;
		/// <summary>
		/// SmoothDamp's running velocity. StartLookingAt resets it to zero so each new ease starts
		/// from rest.
		/// </summary>
		private Vector3 headVelocity;
		private float headTrackingTime = 1f;
		/// <summary>
		/// Set by StartLookingAt and never cleared here, so once it is set, every later target is
		/// eased too.
		/// </summary>
		private bool animatedLookAt = false;
		#endregion


		#region Methods
		/// <summary>
		/// If no target was set before, the eased point starts at the new target, so the head
		/// doesn't sweep in from the zero vector. Otherwise it eases from wherever it last was.
		/// headTrackingTime becomes the SmoothDamp smooth time.
		/// </summary>
		public void StartLookingAt( Transform target, float headTrackingTime )
		{
			// If current look at target is null, set the current look at transform as the target pos...
			if( lookAtTarget == null )
			{
				currentLookAtTargetPos = target.position;
			}

			lookAtTarget = target;
			headVelocity = Vector3.zero;
			this.headTrackingTime = headTrackingTime;

			animatedLookAt = true;
		}


		/// <summary>
		/// Places the eased point directly, for example to choose where the next ease starts from.
		/// </summary>
		public void SetCurrentLookAtTargetPos( Vector3 pos )
		{
			currentLookAtTargetPos = pos;
		}

		private void Start()
		{
			// An Animator assigned in the inspector is kept. Otherwise the first one on this
			// object or its children is used.
			if( animator == null )
			{
				animator = GetComponentInChildren<Animator>();
				if( animator == null )
				{
					Debug.LogWarning( "Didn't find Animator for AnimatorLookAtTarget!" );
					enabled = false;
				}
			}
		}

		private void OnAnimatorIK( int layerIndex )
		{
			if( lookAtTarget != null )
			{
				if( animatedLookAt )
				{
					// A larger headTrackingTime gives a slower head turn, because it is the smooth
					// time of the damping.
					currentLookAtTargetPos = Vector3.SmoothDamp( currentLookAtTargetPos, lookAtTarget.position, ref headVelocity, headTrackingTime );
					animator.SetLookAtPosition( currentLookAtTargetPos );
				}
				else
				{
					animator.SetLookAtPosition( lookAtTarget.position );
				}
				// The overall weight, body weight and head weight apply to both the eased and the
				// direct case.
				animator.SetLookAtWeight( lookAtWeight, lookAtBodyWeight, lookAtHeadWeight );
			}

			if( leftHandIKTarget != null )
			{
				// Position and rotation share one weight. A weight of 1 pins the hand to the
				// target and 0 leaves the animated pose.
				animator.SetIKPositionWeight( AvatarIKGoal.LeftHand, leftHandIKWeight );
				animator.SetIKPosition( AvatarIKGoal.LeftHand, leftHandIKTarget.position );
				animator.SetIKRotationWeight( AvatarIKGoal.LeftHand, leftHandIKWeight );
				animator.SetIKRotation( AvatarIKGoal.LeftHand, leftHandIKTarget.rotation );
			}

			if( rightHandIKTarget != null )
			{
				animator.SetIKPositionWeight( AvatarIKGoal.RightHand, rightHandIKWeight );
				animator.SetIKPosition( AvatarIKGoal.RightHand, rightHandIKTarget.position );
				animator.SetIKRotationWeight( AvatarIKGoal.RightHand, rightHandIKWeight );
				animator.SetIKRotation( AvatarIKGoal.RightHand, rightHandIKTarget.rotation );
			}
		}
		#endregion
	}
}
