/*
 * Plays footstep sounds through SoundEngine when the step methods are invoked. If this component
 * sits next to a BaseAvatar, Start copies its settings onto a new instance on the avatar's model
 * and destroys itself, so the working copy lives on the model. FootStepBegin cycles through the
 * footstep clips in order and scales their volume by the Animator's Speed parameter. The static
 * GiantMode switches every instance to the single giant clip.
 */
using UnityEngine;

using QuateVia.sound;

namespace QuateVia.avatar
{
	public class AvatarAnimationAudio : MonoBehaviour
	{
		#region Data
		public AudioClip[] footStepAudio;
		public AudioClip giantStepAudio;

		[Range( 0f, 1f )]
		public float footStepVolume = 1f;
		[Range( 0f, 1f )]
		public float giantFootStepVolume = 1f;

		public bool playFootSteps = true;
		public bool pitchVariation;

		public static bool GiantMode { get; set; }
		#endregion


		#region Fields
		private int footStepIndex;
		/// <summary>
		/// Lets a normal step be skipped while the previous sound is still playing, so normal steps
		/// never overlap.
		/// </summary>
		private PlayingSound lastPlayedSound;
		private Animator avatarAnimator;
		/// <summary>
		/// The parameter hash is computed once for all instances instead of hashing the string on
		/// every step.
		/// </summary>
		private static int AVATAR_ANIMATION_SPEED_FLOAT_ID = Animator.StringToHash( "Speed" );
		#endregion


		#region Methods
		private void Start()
		{
			BaseAvatar baseAvatar = GetComponent<BaseAvatar>();
			if( baseAvatar != null )
			{
				// This component is on the avatar => Add script to avatar's model instance and destroy this one...
				var animAudio = baseAvatar.ModelInstance.AddComponent<AvatarAnimationAudio>();
				// The clips go into a new array, so the copy does not share this component's
				// array.
				animAudio.footStepAudio = new AudioClip[ footStepAudio.Length ];
				for( int a = 0; a < footStepAudio.Length; a++ )
				{
					animAudio.footStepAudio[ a ] = footStepAudio[ a ];
				}
				animAudio.giantStepAudio = this.giantStepAudio;
				animAudio.playFootSteps = this.playFootSteps;
				animAudio.footStepVolume = this.footStepVolume;
				animAudio.giantFootStepVolume = this.giantFootStepVolume;
				animAudio.pitchVariation = this.pitchVariation;

				// All settings have to be copied before this call, because this instance is
				// removed once the frame ends.
				Destroy( this );
			}

			avatarAnimator = GetComponentInChildren<Animator>();
		}

		/// <summary>
		/// FootStep and FootStepEnd do nothing here. They are virtual so subclasses can react to
		/// those points of a step.
		/// </summary>
		public virtual void FootStep( int stepId )
		{
		}

		public virtual void FootStepEnd( int stepId )
		{
		}

		public virtual void FootStepBegin( int stepId )
		{
			if( playFootSteps && footStepAudio != null && footStepAudio.Length > 0 )
			{
				// With variation on, the pitch is up to 10% higher or lower.
				float pitch = pitchVariation ? Random.Range( 0.9f, 1.1f ) : 1f;
				if( GiantMode == false )
				{
					if( lastPlayedSound == null || lastPlayedSound.isPlaying == false )
					{
						float vol = footStepVolume;
						if( avatarAnimator != null )
						{
							// Speed is clamped to 0.4 to 1. For example, a Speed of 0.2 gives 0.4
							// × footStepVolume, and a Speed of 2 gives the full footStepVolume.
							vol = Mathf.Clamp( avatarAnimator.GetFloat( AVATAR_ANIMATION_SPEED_FLOAT_ID ), 0.4f, 1f ) * footStepVolume;
						}

						lastPlayedSound = SoundEngine.Instance.Play( footStepAudio[ footStepIndex ], vol, pitch );
						// The index wraps around. With three clips the order is 0, 1, 2, 0 and so
						// on.
						footStepIndex = ( footStepIndex + 1 ) % footStepAudio.Length;
					}
				}
				else
				{
					float vol = footStepVolume;
					if( avatarAnimator != null )
					{
						vol = Mathf.Clamp( avatarAnimator.GetFloat( AVATAR_ANIMATION_SPEED_FLOAT_ID ), 0.4f, 1f ) * giantFootStepVolume;
					}

					// Giant steps play even while the previous sound is still playing, and they
					// get an extra random volume factor of 0.75 to 1.
					lastPlayedSound = SoundEngine.Instance.Play( giantStepAudio, vol * Random.Range( 0.75f, 1f ), pitch );
				}
			}
		}
		#endregion
	}
}
