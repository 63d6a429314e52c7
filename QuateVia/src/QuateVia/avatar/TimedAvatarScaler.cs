/*
 * Temporarily scales the active player avatar, or its head, by a stored multiplier for a number of
 * minutes, then returns it to its earlier scale. StartScaler finds the avatar and runs
 * ScaleToSizeAndBack. That coroutine saves the proto with a start time into player progress and
 * lets the current game module veto or change the multiplier. It then scales directly or through a
 * ScalerTransition that Update advances, waits, scales back and destroys the component. After each
 * Single scene load, the avatar is found again, and RefreshAvatarScale either reapplies the saved
 * scale or ends the effect once its game time has run out. Destruction restores the initial scale
 * and notifies the last game module.
 */
using System;
using System.Collections;

using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf;
using QuateVia.player;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.avatar
{
    /// <summary>
    /// A general avatar scaler requested by some learning sequences.
    /// </summary>
    [DisallowMultipleComponent]
    public class TimedAvatarScaler : MonoBehaviour
    {
        /// <summary>
        /// Duration of the transition, in seconds.
        /// </summary>
        public float transitionDuration = 1.5f;
        /// <summary>
        /// When false, both the scale-up and the scale-back are applied instantly instead of
        /// through a ScalerTransition.
        /// </summary>
        private bool doTransitions = true;

        /// <summary>
        /// Holds the multiplier, duration in minutes, body part and start timestamp. The first
        /// StartScaler overload runs with whatever was assigned through ProtoData.
        /// </summary>
        private ProtoTimedAvatarScaler _protoData;

        public ProtoTimedAvatarScaler ProtoData
        {
            get => this._protoData;
            set => this._protoData = value;
        }

        public bool DoTransitions
        {
            get => this.doTransitions;
            set => this.doTransitions = value;
        }

        #region Other private stuff

        /// <summary>
        /// This is a value type kept in the transition field, and Update calls Apply on that field
        /// directly so the timer advances in place. Calling Apply on a local copy would leave the
        /// field unchanged.
        /// </summary>
        private struct ScalerTransition
        {
            public bool active;
            private float timer;
            private float duration;
            private Vector3 startScale;
            private Vector3 endScale;
            private Action onFinishAction;

            public ScalerTransition( float duration, Vector3 startScale, Vector3 endScale, Action onFinishAction = null )
            {
                this.active = true;
                this.timer = 0.0f;
                this.duration = duration;
                this.startScale = startScale;
                this.endScale = endScale;
                this.onFinishAction = onFinishAction;
            }

            public void Apply( Transform target, float deltaTime )
            {
                if ( target == null )
                {
                    Debug.Log( $"Target to scale not found. We're probably changing the scene, that might destroy the avatar before this script is stopped." );
                    return;
                }

                this.timer += deltaTime;
                // Progress is a fraction of the duration. For example, 0.75 s into a 1.5 s
                // transition gives t = 0.5, and each axis sits halfway between the two scales.
                float t = this.timer / this.duration;

                // From t = 1 onward, Finish sets the exact end scale and runs the finish action.
                if ( t >= 1.0f )
                {
                    Finish( target );
                }
                else
                {
                    Vector3 scale = new Vector3();
                    scale.x = Mathf.SmoothStep( this.startScale.x, this.endScale.x, t );
                    scale.y = Mathf.SmoothStep( this.startScale.y, this.endScale.y, t );
                    scale.z = Mathf.SmoothStep( this.startScale.z, this.endScale.z, t );

                    target.localScale = scale;
                }
            }

            public void Finish( Transform target, bool callOnFinishAction = true )
            {
                // The active flag lets Finish do its work at most once, so the action cannot fire
                // twice; a default, never-started transition is inactive and does nothing.
                if ( !this.active )
                    return;

                this.active = false;
                if ( target != null )
                {
                    target.localScale = this.endScale;
                }

                if ( callOnFinishAction && this.onFinishAction != null )
                {
                    this.onFinishAction();
                }
            }
        };

        #endregion // Other private stuff

        #region Private vars

        private GameObject avatar;
        private Transform targetTransform;
        private Vector3 initialScale;
        private long playerId;
        private int scaleStartedOnFrame;
        /// <summary>
        /// This is the module from the latest OnAvatarScale query; it receives
        /// OnAvatarScaleFinished when this component is destroyed.
        /// </summary>
        private IAvatarScaler lastGameModule;

        private ScalerTransition transition;

        #endregion // Private vars

        #region Mono

        private void Awake()
        {
            // Always check that the target is right after loading a new scene
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            // Unsubscribes first so no later scene load reaches this component, then CleanUp stops
            // the coroutine and puts the avatar back to initialScale.
            SceneManager.sceneLoaded -= OnSceneLoaded;

            CleanUp();

            if ( lastGameModule != null )
                lastGameModule.OnAvatarScaleFinished();
        }

        private void OnSceneLoaded( Scene scene, LoadSceneMode loadMode )
        {
            // Additive loads are ignored; only Single loads trigger the recheck.
            if ( loadMode != LoadSceneMode.Single )
                return;

            // Skips the load on the same frame StartScaler began, which the coroutine is already
            // handling.
            if ( Time.frameCount == this.scaleStartedOnFrame )
            {
                if ( Game.IsDebugBuild )
                {
                    Debug.Log( "Avatar already scaled on this frame!" );
                }
                return;
            }

            // Cleared so the module is looked up again. If the component is destroyed just below,
            // OnDestroy then skips OnAvatarScaleFinished.
            lastGameModule = null;

            // Check that the player ID has not been changed
            if ( PlayerHandler.CurrentPlayer == null
                || this.playerId != PlayerHandler.CurrentPlayer.playerID
            )
            {
                if ( PlayerHandler.CurrentPlayer != null )
                {
                    Debug.Log( $"Player ID change detected: " +
                        $"{this.playerId} vs {PlayerHandler.CurrentPlayer.playerID}, " +
                        $"removing avatar scaler.." );
                }

                // Destroying runs OnDestroy, which stops the coroutine and resets the avatar to
                // initialScale if it still exists.
                Destroy( this );
                return;
            }

            // Ends a running transition without its finish action, so a scale-back in progress
            // does not destroy the component.
            CancelTransitions( false );

            if ( !FindAvatar() )
            {
                Debug.Log( "Avatar could not be found after changing scene, still running..." );
                return;
            }

            RefreshAvatarScale();
        }

        private void RefreshAvatarScale()
        {
            // Uses the scale the avatar has after the load as the base for the multiplier.
            this.initialScale = this.targetTransform.localScale;

            this.lastGameModule = GameModule.FindModule();

            // Ends the effect once the time since the stored start exceeds the duration. For
            // example, durationInMinutes 2 is 120 s, so a start stamp of 1000 and a total of 1130
            // (130 s elapsed) removes the saved setting and the component.
            if ( PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeSeconds - this._protoData.startTimeStamp
                > this._protoData.durationInMinutes * 60 )
            {
                PlayerHandler.CurrentPlayer.progress.RemoveSetting( ProgressID.avatarScalerData );
                Destroy( this );
                return;
            }

            bool applyScale = true;
            Vector3 scaleMul = this._protoData.targetScaleMul.ProtoToVec3();
            if ( this.lastGameModule != null )
            {
                // The module may change scaleMul through ref, or return false to leave the scale
                // untouched.
                applyScale = this.lastGameModule.OnAvatarScale( ref scaleMul, (AvatarBodyPart) this._protoData.avatarBodyPart );
            }

            if ( applyScale )
            {
                var scaled = this.initialScale;
                scaled.x *= scaleMul.x;
                scaled.y *= scaleMul.y;
                scaled.z *= scaleMul.z;
                this.targetTransform.localScale = scaled;
            }
        }

        public void SetAvatar( GameObject avatar )
        {
            this.avatar = avatar;
            SetupTargetTransform();
            RefreshAvatarScale();
        }

        #endregion // Mono

        /// <summary>
        /// Uses the current proto as it is, creating an empty one if none was assigned. With no
        /// avatar found, it only logs an error.
        /// </summary>
        public void StartScaler( bool skipScaleUpTransition = false )
        {
            if ( this._protoData == null )
            {
                this._protoData = new ProtoTimedAvatarScaler();
            }

            if ( !FindAvatar( complain: true ) )
            {
                return;
            }

            this.scaleStartedOnFrame = Time.frameCount;
            StartCoroutine( ScaleToSizeAndBack( 0, skipScaleUpTransition ) );
        }

        /// <summary>
        /// Writes the multiplier, duration and body part into the proto and overrides
        /// transitionDuration, so these are the values saved to progress.
        /// </summary>
        public void StartScaler( Vector3 targetScaleMul, float durationInMinutes, AvatarBodyPart targetBodyPart, float transitionDuration,
             bool skipScaleUpTransition = false )
        {
            if ( this._protoData == null )
            {
                this._protoData = new ProtoTimedAvatarScaler();
            }

            this._protoData.targetScaleMul = targetScaleMul.Vec3ToProto();
            this._protoData.durationInMinutes = durationInMinutes;
            this._protoData.avatarBodyPart = (byte) targetBodyPart;

            this.transitionDuration = transitionDuration;

            if ( !FindAvatar( complain: true ) )
            {
                return;
            }

            this.scaleStartedOnFrame = Time.frameCount;
            StartCoroutine( ScaleToSizeAndBack( 0, skipScaleUpTransition ) );
        }

        private void CleanUp()
        {
            StopAllCoroutines();
            CancelTransitions();

            // Unity's bool conversion is false for a destroyed avatar as well as for null, so the
            // scale is reset only on a live avatar.
            if ( (bool) this.avatar )
            {
                this.targetTransform.localScale = this.initialScale;
            }
        }

        public void CancelTransitions( bool callOnFinishAction = true )
        {
            this.transition.Finish( this.targetTransform, callOnFinishAction );
        }

        private bool FindAvatar( bool complain = false )
        {
            this.avatar = PlayerAvatar.FindActivePlayerAvatar();
            if ( !(bool) this.avatar )
            {
                if ( complain )
                {
                    Debug.LogError( "Avatar with tag 'Player' could not be found!" );
                }
                this.targetTransform = null;
                return false;
            }

            SetupTargetTransform();

            return true;
        }

        private void SetupTargetTransform()
        {
            // Values other than Head use the whole avatar. Head searches the children for "Head"
            // ignoring case and falls back to the root with an error.
            switch ( (AvatarBodyPart) this._protoData.avatarBodyPart )
            {
                default:
                case AvatarBodyPart.Avatar:
                    this.targetTransform = this.avatar.transform;
                    break;

                case AvatarBodyPart.Head:
                    this.targetTransform = this.avatar.transform.FindTransformInChildrenIgnoreCase( "Head" );
                    if ( !(bool) this.targetTransform )
                    {
                        Debug.LogError( "Body transform '" + (AvatarBodyPart) this._protoData.avatarBodyPart + "' was not found!" );
                        this.targetTransform = this.avatar.transform;
                    }
                    break;
            }

            if ( this.targetTransform == null )
            {
                Debug.LogError( "Transform target not found" );
            }
        }

        private IEnumerator ScaleToSizeAndBack( float delay, bool skipScaleUpTransition )
        {
            if ( !(bool) this.avatar )
            {
                yield break;
            }

            this.playerId = PlayerHandler.CurrentPlayer.playerID;

            if ( delay > 0 )
            {
                yield return new WaitForSeconds( delay );
            }

            // add 'hidden' timer to make sure this scaler only runs for 
            // N amount of actual active gameplay time  
            this._protoData.startTimeStamp = PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeSeconds + (float) ModuleTime.instance.elapsedModuleTime.TotalSeconds;
            // Saving the proto with its start time is what lets RefreshAvatarScale judge the
            // elapsed game time after later scene loads.
            PlayerHandler.CurrentPlayer.progress.SetSetting( ProgressID.avatarScalerData, this._protoData );

            bool applyScale = true;
            Vector3 scaleMul = this._protoData.targetScaleMul.ProtoToVec3();

            this.lastGameModule = GameModule.FindModule();
            if ( this.lastGameModule != null )
            {
                applyScale = this.lastGameModule.OnAvatarScale(
                    ref scaleMul,
                    (AvatarBodyPart) this._protoData.avatarBodyPart );
            }

            // The base scale is read after the module call and before scaling; it is the scale
            // that CleanUp and the scale-back restore.
            this.initialScale = this.targetTransform.localScale;

            if ( applyScale )
            {
                Vector3 targetSizeScale = this.initialScale;
                targetSizeScale.x *= scaleMul.x;
                targetSizeScale.y *= scaleMul.y;
                targetSizeScale.z *= scaleMul.z;

                if ( this.DoTransitions && !skipScaleUpTransition )
                {
                    this.transition = new ScalerTransition( this.transitionDuration, this.initialScale, targetSizeScale );
                }
                else
                {
                    this.targetTransform.localScale = targetSizeScale;
                }
            }

            // Waits durationInMinutes × 60 scaled seconds; for example, 1.5 minutes waits 90 s.
            yield return new WaitForSeconds( this._protoData.durationInMinutes * 60 );

            if ( !(bool) this.avatar )
            {
                Destroy( this );
                yield break;
            }

            if ( applyScale )
            {
                if ( this.DoTransitions )
                {
                    // Scales back from the current scale rather than the computed target, and
                    // destroys the component when the transition ends.
                    this.transition = new ScalerTransition( this.transitionDuration, this.targetTransform.localScale,
                        this.initialScale, onFinishAction: () => { Destroy( this ); } );
                }
                else
                {
                    this.targetTransform.localScale = this.initialScale;
                    Destroy( this );
                }
            }
            else
            {
                Destroy( this );
            }

            // Unity defers Destroy to the end of the frame, so this line still runs. The setting
            // is removed even while a scale-back transition is still running.
            PlayerHandler.CurrentPlayer.progress.RemoveSetting( ProgressID.avatarScalerData );
        }

        private void Update()
        {
            if ( this.transition.active )
            {
                this.transition.Apply( this.targetTransform, Time.deltaTime );
            }
        }
    }
}
