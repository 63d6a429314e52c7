/*
 * Drives one bubble's life in the bubble game. AppearAt places and scales it in, Mark highlights
 * it and slows its fall, and VacuumToFunnel or Explode end it by calling back into GameModule,
 * which must be set first. The sorting group is enabled only while an animation runs. StopTweens
 * and ResetTrialObject clear tweens and physics changes so the object can be reused.
 */
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.bubblegame {
	[RequireComponent(typeof(Rigidbody2D))]
	[RequireComponent(typeof(UnityEngine.Rendering.SortingGroup))]
	public class BubbleTrialObject : SpriteTrialObject {
		[Header("BubbleTrialObject")]
		[SerializeField]
		private float appearAnimDuration = 0.5f;

		/// <summary>
		/// Zero means no running tween, and StopTweens resets both ids to zero after stopping them.
		/// </summary>
		private int scaleTweenID;

		private UnityEngine.Rendering.SortingGroup sortingGroup;

		/// <summary>
		/// Read in Awake so that Mark can scale gravity from it and ResetTrialObject can restore
		/// it.
		/// </summary>
		private float defaultGravity;

		//when bubble goes for funnel
		private int moveTweenID;

		public float Scale { get; private set; }
		public Rigidbody2D Body { get; private set; }
		public BubbleGame GameModule { get; set; }
		public bool Hilighted { get; set; }

		protected override void Awake() {
			base.Awake();
			this.sortingGroup = GetComponent<UnityEngine.Rendering.SortingGroup>();
			this.Body = GetComponent<Rigidbody2D>();
			this.defaultGravity = this.Body.gravityScale;
		}

		void OnDestroy() {
			this.StopTweens();
		}

		void StopTweens() {
			if(GoKitLite.HasInstance) {
				if(this.scaleTweenID != 0) {
					GoKitLite.instance.stopTween(this.scaleTweenID, false);
					this.scaleTweenID = 0;
				}
				if(this.moveTweenID != 0) {
					GoKitLite.instance.stopTween(this.moveTweenID, false);
					this.moveTweenID = 0;
				}
			}
		}

		public void AppearAt(Vector3 position, float scale) {
			transform.position = position;
			transform.localScale = new Vector3(scale, scale, scale);
			this.Scale = scale;
			// Mass grows with size, so scale 1.5 gives mass 3.
			this.Body.mass = 2 * scale;
			// Bigger bubbles grow in more slowly: with the default 0.5s, scale 2 takes 1s.
			var tw = GoKitLite.instance.scaleFrom(transform, this.appearAnimDuration * scale,
					new Vector3(0.001f, 0.001f, 0.001f), false)
					.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
			this.scaleTweenID = tw.getId();
			this.sortingGroup.enabled = true;
			tw.setCompletionHandler((tr) => {
				this.sortingGroup.enabled = false;
			});
		}

		/// <summary>
		/// makes bubble sink into "black hole", then bubble is vanished by GameModule
		/// </summary>
		/// <param name="funnelPos">Funnel position.</param>
		public void VacuumToFunnel(Vector3 funnelPos) {
			this.StopTweens();
			this.sortingGroup.enabled = true;
			// Kinematic so that physics does not fight the position tween.
			this.Body.isKinematic = true;
			var dist = (transform.position - funnelPos).sqrMagnitude;
			// Squared distance is clamped to 4 and divided by 4, giving 0 to 1; at distance 1 the
			// factor is 0.25, so the move lasts 1.25s and the shrink runs from 0.75s to 1.25s,
			// ending with it.
			var factor = Mathf.Clamp(dist, 0f, 4f) / 4f;
			var tw = GoKitLite.instance.positionTo(transform, 1f + factor, funnelPos, false)
				.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
			tw.setCompletionHandler((tr) => {
				this.GameModule.BubbleVacuumed(this);
			});
			this.moveTweenID = tw.getId();
			tw = GoKitLite.instance.scaleTo(transform, 0.5f,
					new Vector3(0.001f, 0.001f, 0.001f), false)
					.setDelay(0.5f + factor)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			this.scaleTweenID = tw.getId();
		}

		public void Explode(bool correct, float delay) {
			this.sortingGroup.enabled = true;
			// Zero gravity keeps the bubble in place during any delay.
			this.Body.gravityScale = 0f;
			// With no delay or no scheduler, the bubble bursts at once.
			if(delay > 0 && EventScheduler.HasInstance) {
				EventScheduler.Instance.ScheduleEvent(() => {
					this.ExplodeInternal(correct);
				}, delay);
			} else {
				this.ExplodeInternal(correct);
			}
		}
		void ExplodeInternal(bool correct) {
			this.BackSprite = this.GameModule.burstingBubbleSprite;
			this.Body.simulated = false;
			if(!correct) {
				this.text.gameObject.SetActive(false);
				this.BackSpriteColor = this.GameModule.wrongBubbleColor;
			}
			// Earlier tweens are stopped so they don't compete with the burst scale tween.
			this.StopTweens();
			this.scaleTweenID = GoKitLite.instance.scaleTo(
				transform,
				0.25f,
				transform.localScale * 1.25f,
				false).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();
			this.GameModule.HandleBubbleExplosion(this);
		}

		internal void Mark(Sprite highlightedBubbleSprite, bool hilight) {
			// Only the first call has any effect until ResetTrialObject clears Hilighted; with
			// hilight false it still slows the fall.
			if(this.Hilighted) {
				return;
			}
			if(hilight) {
				this.BackSprite = highlightedBubbleSprite;
				this.text.color = Color.white;
				this.text.enableVertexGradient = false;
				var pa = GetComponent<PulseAnimation>();
				if(pa != null) {
					pa.enabled = true;
				}
			}
			this.Body.gravityScale = this.defaultGravity * 0.75f;
			this.Hilighted = true;
		}

		public override void ResetTrialObject() {
			base.ResetTrialObject();
			this.StopTweens();
			// Undoes the physics changes made by VacuumToFunnel, Explode and Mark.
			this.Body.simulated = true;
			this.Body.gravityScale = this.defaultGravity;
			this.Body.isKinematic = false;
			this.Hilighted = false;
			var pa = GetComponent<PulseAnimation>();
			if(pa != null) {
				pa.enabled = false;
			}
		}
	}
}
