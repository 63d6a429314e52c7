/*
 * Runs a bubble-popping trial: a target item and distractors float upward as bubbles driven by a
 * reversed 2D gravity, and the player clicks the bubbles that match the target. Update spawns
 * bubbles on a timer until the bubbling time runs out, counts targets that float off the top as
 * misses, and ends the trial once every bubble has gone. Clicks come in through the item
 * behaviour's ItemClicked, which sends correct bubbles to the funnel or bursts them and bursts
 * wrong ones. Each click result and each miss nudges the global gravity within a clamped range.
 * Start replaces global Physics2D settings and OnDestroy puts them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.game;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.bubblegame
{
	public class BubbleGame : BaseTrialGame
	{
		// When there are less than this many target bubbles on stage, new ones will be spawned
		private const int MINIMUM_AVAILABLE_TARGETS = 3;

		// Gravity is modified based on user's performance in the game. How fast this happens can be adjusted.
		internal const float MIN_GRAVITY = 0.0981f;
			
		internal const float MAX_GRAVITY = 0.4f;

		// Time between consecutive balloons appearing on the screen
		[Header("BubbleGame")]
		[SerializeField] [Range(0f, 5f)] private float bubbleAppearInterval = 1f;

		/// <summary>
		/// Value of bubbleAppearInterval captured in Start; a wrong click restores the interval to
		/// it after correct clicks have shortened it.
		/// </summary>
		private float defaultBubbleAppearInterval;

		// Bubble is target with this probability
		[SerializeField] [Range(0.1f, 1f)] private float targetProbability = 0.7f;

		// How many bubbles can be on the screen at the same time
		[SerializeField] [Range(3f, 30f)] private int maxBubbles = 10;
		/// <summary>
		/// Counts down to the next spawn and is then topped up by bubbleAppearInterval.
		/// </summary>
		private float newBubbleTimer;

		public Color correctBubbleColor = Color.green;
		public Color wrongBubbleColor = Color.red;
		public Sprite burstingBubbleSprite;
		public Sprite highlightedBubbleSprite;

		[Header("Funnel")]
		[SerializeField]private Transform funnelTransform;
		[SerializeField]private ParticleSystem funnelParticles;

		[Header("Fonts")]
		[SerializeField] private FontDef[] fonts;
		[Serializable] private class FontDef
		{
			public TMP_FontAsset font;
			public Material[] materials;
		}

		[SerializeField] private TMP_ColorGradient[] gradients;

		[SerializeField] private Gradient textColors;

		[Header("Collected bubbles")]
		[SerializeField]private GameObject collectedBubble;
		[SerializeField]private Transform collectedBubbleHolder;

		/// <summary>
		/// Default layer, collision setting, gravity and sleep time captured in Start so OnDestroy
		/// can restore the global physics state.
		/// </summary>
		private int defaultLayer;
		private bool ignoreCollisionsDefault;

		// Bubbles can appear only for a defined amount of time
		private float bubblingDuration = 30f;
		/// <summary>
		/// Starts at bubblingDuration in GenerateTrial; spawning stops once it reaches zero.
		/// </summary>
		private float bubblingTimer;

		private Coroutine removeBubblesRoutine;

		// Area where new bubbles might appear from left to right
		[SerializeField] private Vector2 bubbleSpawnAreaMin = -Vector2.one;
		[SerializeField] private Vector2 bubbleSpawnAreaMax = Vector2.one;

		// Bubble disappears when leaving play area by this margin amount at the top
		[SerializeField] private float topMargin = 1f;

		private Vector2 defaultGravity;
		private float defaultTimeToSleep;
		private bool repeatTargetSoundAfterWrong = true;

		private float flowSpeedMultiplier = 1f;
		private bool highlightMissedBubbles;
		private bool allowFontChange = true;

		// NOTE: When new ModuleParams are added to this class they must be added to the tooltip content
		// under "Game Mode" -> "Edit Tooltips".
		public enum ModuleParams
		{
			[Template(typeof(float))] bubblingDuration,
			[Template(typeof(bool))]  repeatTargetSoundAfterWrong,
			[Template(typeof(float))] flowSpeedMultiplier,
			[Template(typeof(bool))]  highlightMissedBubbles,
			[Template(typeof(bool))]  allowFontChange,
		}

		/// <summary>
		/// When true, RandomizeTextAppearance leaves the letter case of bubble text alone.
		/// </summary>
		private bool dontChangeCase;

		/// <summary>
		/// Bubbles still in play; the collected bubbles in the second list are separate physics
		/// objects that pile up under the funnel.
		/// </summary>
		private List<BubbleTrialObject> bubbles = new List<BubbleTrialObject>();
		private List<Rigidbody2D> collectedBubbles = new List<Rigidbody2D>();
		
		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = null;
			// A named testing level is used for this game ID; otherwise a built-in level with five
			// content rows and a 10 second bubbling duration is created below.
			switch (LaunchConfig.Instance.gameID)
			{
				case GameID.BubbleGame:
					level = GameLevels.Instance.GetLevel("Testing:BubbleGame");
					level.settings.passSettings.levelTimeOut = 30f;
					break;
			}

			if (level == null)
			{
				level = new GameLevel("BubbleGame")
				{
					settings = {
						adaptationSettings = {
							adaptation = AdaptationType.GroupedSetsAdaptation
						},
						trialSettings = {
							soundFolder = QuateVia.game.GameSettings.defaultSoundFolder
						}
					}
				};
				level.AddContentRawData("myös | möys vain niin näin");
				level.AddContentRawData("l | i j");
				level.AddContentRawData("a | u i o");
				level.AddContentRawData("m | n l k");
				level.AddContentRawData("voin | vian vain niin");
				level.settings.passSettings.levelTimeOut = 0;
				level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
				level.settings.adaptationSettings.minItems = 3;
				level.settings.adaptationSettings.itemCountMultiplier = 1;
				level.moduleSettings.AddModuleParam(ModuleParams.bubblingDuration, 10f);
			}
			
			ApplyFeedbackTestSettings(level);
			return level;
		}

		protected override void Start()
		{
			base.Start();

			// Each module parameter falls back to the field's current value when the level does
			// not set it.
			bubblingDuration = this.GetModuleParam(ModuleParams.bubblingDuration, bubblingDuration);
			repeatTargetSoundAfterWrong = this.GetModuleParam(ModuleParams.repeatTargetSoundAfterWrong, repeatTargetSoundAfterWrong);
			flowSpeedMultiplier = this.GetModuleParam(ModuleParams.flowSpeedMultiplier, flowSpeedMultiplier);
			highlightMissedBubbles = this.GetModuleParam(ModuleParams.highlightMissedBubbles, highlightMissedBubbles);
			allowFontChange = this.GetModuleParam(ModuleParams.allowFontChange, allowFontChange);

			defaultBubbleAppearInterval = bubbleAppearInterval;

			PlayLevelInstructionsAndStartTrial(0.2f);
			
			// Positive y makes gravity point upward, which is what makes bubbles rise.
			defaultGravity = Physics2D.gravity;
			Physics2D.gravity = new Vector2(0f, MIN_GRAVITY);
			((BubbleGameTrialBehaviour) trialBehaviour).LastTrialGravity = Physics2D.gravity;
			defaultLayer = LayerMask.NameToLayer("Default");
			defaultTimeToSleep = Physics2D.timeToSleep;
			// A short sleep time lets the collected bubbles come to rest quickly, so FixedUpdate
			// stops pushing them.
			Physics2D.timeToSleep = 0.1f;
			// Collected bubbles stop colliding with the Default layer; the previous setting is
			// kept for OnDestroy.
			ignoreCollisionsDefault = Physics2D.GetIgnoreLayerCollision(defaultLayer, collectedBubble.layer);
			Physics2D.IgnoreLayerCollision(defaultLayer, collectedBubble.layer, true);
			
			trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (removeBubblesRoutine != null)
			{
				StopCoroutine(removeBubblesRoutine);
				removeBubblesRoutine = null;
			}
				
			Physics2D.gravity = defaultGravity;
			Physics2D.IgnoreLayerCollision(defaultLayer, collectedBubble.layer, ignoreCollisionsDefault);
			Physics2D.timeToSleep = defaultTimeToSleep;
		}

		private void OnTrialEnding()
		{
			if ((trialResultBefore == TrialResult.Canceled) || (trialResult == TrialResult.Canceled))
			{
				Debug.Log("Trial canceled, removing bubbles..");
				// Removal from the list is deferred to Clear, because changing the list inside
				// foreach would throw.
				foreach (BubbleTrialObject bubble in bubbles)
				{
					RemoveBubble(bubble, false, false);
				}

				bubbles.Clear();
			}
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			List<TrialItem> trialItems = activeTrial.Items;
			bubbles.Clear();
			newBubbleTimer = 0f;
			// Resets the per-trial timers, so every trial starts spawning at once and bubbles for
			// a full bubblingDuration.
			bubblingTimer = bubblingDuration;
			trialSoundEngine.ClearQueue(true);
			if (removeBubblesRoutine != null)
			{
				StopCoroutine(removeBubblesRoutine);
				removeBubblesRoutine = null;
			}

			dontChangeCase = !adaptation.levelSettings.itemSettings.allowChangeItemCase;
			if (!dontChangeCase)
			{
				// Asetetaan kielletyksi vaihtaa case kun I ja l ovat samaan aikaan kohteiden joukossa
				bool containsI = trialItems.CountHowMany((i) => i.PlainText.EqualsIgnoreCase("I")) > 0;
				bool containsL = trialItems.CountHowMany((i) => i.PlainText.EqualsIgnoreCase("L")) > 0;
				dontChangeCase = (containsI && containsL);
			}

			SetTrialInstruction();
			PlayTrialInstruction(0f);
			// Six opening bubbles; see CreateInitialBubblesRoutine.
			StartCoroutine(CreateInitialBubblesRoutine(6));

			return trialItems;
		}

		protected override void CancelTrial()
		{
			base.CancelTrial();
			bubbles.Clear();
		}
		
		private System.Collections.IEnumerator CreateInitialBubblesRoutine(int count)
		{
			// The first bubble is always the target, so one is available at once; the other five
			// spawn 1.5 units lower, one per frame.
			CreateBubble(0f, true);
			yield return null;
			for (int i = 0; i < count - 1; i++)
			{
				CreateBubble(1.5f);
				yield return null;
			}
		}
		
		protected override void Update()
		{
			base.Update();

			if (activeTrial != null && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
			{
				if (bubblingTimer > 0f)
				{
					bubblingTimer -= Time.deltaTime;
				}

				// Adding the interval instead of setting it keeps the average spawn rate steady
				// even when a frame overshoots.
				if (bubblingTimer > 0f && bubbles.Count < maxBubbles)
				{
					newBubbleTimer -= Time.deltaTime;
					if (newBubbleTimer <= 0f)
					{
						newBubbleTimer += bubbleAppearInterval;
						CreateBubble();
					}
				}

				if (bubblingTimer <= 0f)
				{
					// Once no targets are left after the bubbling time, the routine pops whatever
					// remains; when the list is empty the trial ends.
					int remainingTargets = bubbles.CountHowMany(b => (b.Item.isTarget == true));
					if ((remainingTargets == 0) && (removeBubblesRoutine == null))
					{
						// End trial if not ended yet
						removeBubblesRoutine = StartCoroutine(RemoveRemainingBubblesRoutine(2f));
					}

					if (bubbles.Count <= 0)
					{
						trialBehaviour.EndTrial();
						print("<color=lime>ENDING TRIAL: " + trialResult + "</color>");
					}
				}
			}

			float disappearY = topMargin;
			// NOTE: Iterator has to be reverse because the list might be modified in the loop
			for (int i = bubbles.Count - 1; i >= 0; i--)
			{
				BubbleTrialObject bubble = bubbles[i];

				Vector3 position = bubble.transform.position;
				// The bubble is dropped only when fully past the top margin. For example, at scale
				// 0.75 it must be 0.25 units above topMargin.
				if (position.y > (disappearY + 0.333f * bubble.Scale)) // NOTE: scale affects the edges of the object from both ways (scale 2x -> 1.5 units from center to both edges vertically)
				{
					if (bubble.Item.isTarget)
					{
						((BubbleGameItemBehaviour) itemBehaviour).MissedTargets++;
						// A missed target lowers gravity, so later bubbles rise more slowly.
						ChangeGravity(-0.05f * flowSpeedMultiplier);
					}

					trialItemFactory.ResetItemObject(bubble);
					bubbles.RemoveAt(i);
				}
				else if (!bubble.Hilighted && position.y > (disappearY - 0.25f * bubble.Scale))
				{
					// Halfway off the screen, highlight the bubble
					if (bubble.Item.isTarget)
					{
						// From 0.25 × scale below the margin onward, a target bubble is marked as
						// about to escape; clicking a marked bubble bursts it instead of sending
						// it to the funnel.
						bubble.Mark(highlightedBubbleSprite, highlightMissedBubbles);
					}
				}
			}
		}

		private void FixedUpdate()
		{
			for (int i = collectedBubbles.Count - 1; i >= 0; i--)
			{
				Rigidbody2D body = collectedBubbles[i];

				// Destroy bubbles that have fallen down off stage
				if (body.position.y < -1.25f)
				{
					Destroy(body.gameObject);
					collectedBubbles.RemoveAt(i);
				}
				// Keep pushing down bubbles that are awake
				else if (!body.IsSleeping())
				{
					// The extra downward push counters the upward global gravity, so collected
					// bubbles settle down in the funnel.
					body.AddForce(new Vector2(0f, -0.098f), ForceMode2D.Force);
				}
			}
		}

		private void CreateBubble(float offsetY = 0f, bool forceTarget = false)
		{
			// Ensure there's enough target bubbles visible for the user, and if not - add one
			TrialItem item = null;
			if (forceTarget)
			{
				item = activeTrial.firstTarget;
			}
			else
			{
				int remainingTargets = bubbles.CountHowMany(b => (b.Item.isTarget == true));
				// While fewer than three targets are in play, a new bubble is the target with
				// probability targetProbability. Otherwise a random item is chosen, which may
				// still be the target.
				if (remainingTargets < MINIMUM_AVAILABLE_TARGETS && UnityEngine.Random.value < targetProbability)
				{
					item = activeTrial.firstTarget;
				}
				else
				{
					item = activeTrial.Items[UnityEngine.Random.Range(0, activeTrial.Items.Count)];
				}
			}

			// Each bubble gets its own clone of the item.
			CreateBubbleObject(item.Clone(), offsetY);
		}

		/// <summary>
		/// Creates a bubble object in a random position on the stage.
		/// </summary>
		private void CreateBubbleObject(TrialItem item, float offsetY = 0f)
		{
			BubbleTrialObject bubble = trialItemFactory.CreateItem(item) as BubbleTrialObject;
			bubble.GameModule = this;
			RandomizeTextAppearance(bubble.text);

			Vector3 spawnPos = new Vector3(
				UnityEngine.Random.Range(bubbleSpawnAreaMin.x, bubbleSpawnAreaMax.x),
				UnityEngine.Random.Range(bubbleSpawnAreaMin.y, bubbleSpawnAreaMax.y) + offsetY,
				0f);

			// A scale between 0.5 and 1 also sets the off-screen thresholds in Update and the
			// burst radius in HandleBubbleExplosion.
			float scale = UnityEngine.Random.Range(0.5f, 1f);
			bubble.AppearAt(spawnPos, scale);

			bubbles.Add(bubble);

			// Guards against attaching the click listener to the same object twice.
			if (!bubble.gameObject.ExistsEventListener<MouseClickedEvent>())
			{
				bubble.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
			}
		}

		private void RemoveBubble(BubbleTrialObject bubble, bool correct, bool removeFromList = true)
		{
			// A correct burst plays for 0.7 s before the 0.25 s fade, and the object is reset once
			// the fade ends.
			float delay = correct ? 0.7f : 0f;
			bubble.Explode(correct, delay);

			FadeItem(bubble.gameObject, false, 0.25f, delay);
			ResetTrialItemAfterDelay(bubble.gameObject, delay + 0.25f);

			// Callers that iterate over bubbles themselves pass false and remove the entry on
			// their own.
			if (removeFromList)
			{
				bubbles.Remove(bubble);
			}
		}

		private System.Collections.IEnumerator RemoveRemainingBubblesRoutine(float delay)
		{
			// While this flag is set, the trial end routine in BubbleGameTrialBehaviour waits.
			trialBehaviour.trialAnimPlaying = true;
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}

			// The pop interval is chosen once: 0.05 s if more than four bubbles remain, otherwise
			// 0.1 s.
			WaitForSeconds wait = new WaitForSeconds(bubbles.Count > 4 ? 0.05f : 0.1f);
			while (bubbles.Count > 0)
			{
				// Pops from the end so RemoveAt takes the last element.
				BubbleTrialObject bubble = bubbles[bubbles.Count - 1];
				RemoveBubble(bubble, false, false);
				bubbles.RemoveAt(bubbles.Count - 1);
				yield return wait;
			}
			trialBehaviour.trialAnimPlaying = false;
		}

		/// <summary>
		/// Called when a bubble was collected in the funnel and disappears.
		/// </summary>
		internal void BubbleVacuumed(BubbleTrialObject bubble)
		{
			bubbles.Remove(bubble);
			ResetTrialItemAfterDelay(bubble.gameObject, 0f);
			// Each vacuumed bubble adds one physics bubble to the pile under the funnel.
			SpawnCollectedBubble();
		}

		internal void ItemClicked(GameObject itemObject, bool correct)
		{
			HandleFeedback(itemObject, correct);

			BubbleTrialObject bubble = itemObject.GetComponent<BubbleTrialObject>();
			if (correct)
			{
				// A bubble already marked near the top is burst on the spot instead of travelling
				// to the funnel.
				if (bubble.Hilighted)
				{
					// Remove bubble immediately on click
					RemoveBubble(bubble, true);
				}
				else
				{
					bubble.VacuumToFunnel(funnelTransform.position);
					funnelParticles.Play();
					ChangeGravity(0.01f * flowSpeedMultiplier);
				}
				// Each correct click shortens the spawn interval by 4%, for example 1.0 to 0.96 to
				// 0.9216 s.
				bubbleAppearInterval *= 0.96f;
			}
			else
			{
				if (repeatTargetSoundAfterWrong && trialSoundEngine.IsQueueEmpty())
				{
					// Repeat target sound if:
					// -no sounds are queued
					PlayTrialInstruction(1.5f);
				}

				// A wrong click undoes every speed-up at once and also lowers gravity.
				bubbleAppearInterval = defaultBubbleAppearInterval;
				RemoveBubble(bubble, correct);
				ChangeGravity(-0.05f * flowSpeedMultiplier);
			}
		}

		private void HandleFeedback(GameObject itemObject, bool correct)
		{
			if (correct)
			{
				this.correctAnswerClickedTimesOnTrial++;
				GiveCoinsForCoinsReward();
				if (trialBehaviour.feedback.HasCorrectTrialFeedback)
				{
					if (levelSounds.correctItemSound != null)
					{
						SoundEngine.Instance.Play(levelSounds.correctItemSound);
					}
					HighlightPoint(itemObject, true);

					if (playerAvatar != null)
					{
						PlayerAvatarExpressions.SetRandomHappyExpression(1.5f);
					}
				}
			}
			else
			{
				// The mistake is recorded against the trial's target, not against the clicked
				// item.
				RecordItemMistake();
				this.wrongAnswerClickedTimesOnTrial++;
				if (trialBehaviour.feedback.HasWrongTrialFeedback)
				{
					HighlightPoint(itemObject, false, true);
					SoundEngine.Instance.Play(levelSounds.wrongItemSound);

					if (playerAvatar != null)
					{
						PlayerAvatarExpressions.SetRandomSadExpression(1.5f);
					}
				}
			}
		}

		public void HandleBubbleExplosion(BubbleTrialObject bubble)
		{
			Vector3 bubblePos = bubble.transform.position;
			// Neighbours within 0.75 × scale are pushed away. The push falls off linearly with
			// squared distance: at scale 1 a neighbour 0.375 away has sqrDistance 0.1406 out of
			// 0.5625, strength 0.75, and an impulse of 1.5 × 0.75 = 1.125.
			float bubbleRadius = 0.75f * bubble.Scale;
			float sqrMaxRadius = bubbleRadius * bubbleRadius;
			// Draws the burst radius as a red cross in the scene view for one second.
			Debug.DrawLine(bubblePos + Vector3.up * bubbleRadius, bubblePos - Vector3.up * bubbleRadius, Color.red, 1f);
			Debug.DrawLine(bubblePos + Vector3.left * bubbleRadius, bubblePos - Vector3.left * bubbleRadius, Color.red, 1f);

			foreach (BubbleTrialObject neighbor in bubbles)
			{
				if (neighbor == bubble)
				{
					continue;
				}

				Vector2 relative = neighbor.transform.position - bubblePos;
				float sqrDistance = relative.sqrMagnitude;
				if (sqrDistance > sqrMaxRadius)
				{
					continue;
				}

				float strength = 1f - sqrDistance / sqrMaxRadius;
				relative.Normalize();
				neighbor.Body.AddForce((relative * bubble.Scale * bubble.Scale * 1.5f) * strength, ForceMode2D.Impulse);
			}
		}

		private void SpawnCollectedBubble()
		{
			// A small random x offset keeps the spawned bubbles from stacking exactly on top of
			// each other.
			GameObject newBubble = Instantiate(collectedBubble, collectedBubbleHolder.position + new Vector3(Random.Range(-0.04f, 0.04f), 0, 0), Quaternion.identity, collectedBubbleHolder);
			collectedBubbles.Add(newBubble.GetComponent<Rigidbody2D>());
		}

		protected override void RecordItemMistake()
		{
			if (activeTrial == null)
			{
				Debug.LogError("activeTrial is null");
				return;
			}

			// Do not record results in practice trial
			if (activeTrial.practiceTrial)
			{
				return;
			}

			TrialItem target = activeTrial.firstTarget;
			if (target != null)
			{
				string key = activeTrial.firstTarget.loggingName;
				int itemMistakesBefore;
				// TryGetValue leaves the count at 0 for a key not seen before, so the first
				// mistake stores 1.
				itemMistakes.TryGetValue(key, out itemMistakesBefore);
				itemMistakesBefore++;
				itemMistakes[key] = itemMistakesBefore;
			}
			else
			{
				Debug.LogWarning("No target in trial, can't record mistake!");
			}
		}

		public override bool SupportsCustomFonts()
		{
			return false;
		}

		/// <summary>
		/// Static so that BubbleGameTrialBehaviour can also raise gravity. Only y changes, clamped
		/// to MIN_GRAVITY..MAX_GRAVITY.
		/// </summary>
		internal static void ChangeGravity(float delta)
		{
			Vector2 gravity = Physics2D.gravity;
			gravity.y = Mathf.Clamp(gravity.y + delta, MIN_GRAVITY, MAX_GRAVITY);
			Physics2D.gravity = gravity;
		}

		private void RandomizeTextAppearance(TMP_Text text)
		{
			// Change font
			FontDef fontDef = allowFontChange ? fonts[Random.Range(0, fonts.Length)] : fonts[0];
			text.font = fontDef.font;
			text.fontSharedMaterial = fontDef.materials[Random.Range(0, fontDef.materials.Length)];

			// Randomly apply vertex gradient
			if (Random.value < 0.5f)
			{
				if (Random.value < 0.5f)
				{
					// Preset gradient
					text.colorGradientPreset = gradients[Random.Range(0, gradients.Length)];
				}
				else
				{
					text.colorGradientPreset = null;
					// Custom vertex gradient
					Color colorA = textColors.Evaluate(Random.value);
					Color colorB = textColors.Evaluate(Random.value);
					text.colorGradient = new VertexGradient(colorA, colorA, colorB, colorB);
				}
				text.enableVertexGradient = true;
			}
			else
			{
				text.colorGradientPreset = null;
				text.enableVertexGradient = false;
			}

			// Pick random color from text colors - must be white to make vertex gradient visible
			text.color = textColors.Evaluate(Random.value);

			// About one bubble in three gets extra letter spacing between 5 and 15.
			if (Random.value < 0.333f)
			{
				text.characterSpacing = UnityEngine.Random.Range(5f, 15f);
			}
			else
			{
				text.characterSpacing = 0;
			}

			string orgText = text.text;
			bool showUppercaseVersion = false;
			text.transform.localPosition = Vector3.zero;
			text.fontStyle = FontStyles.Normal;
			// Range(0, 7) gives 0 to 6: 0 and 6 keep the normal style, 1 and 2 give bold, 3
			// italic, 4 bold italic and 5 small caps. Italic text is nudged slightly left.
			int rnd = UnityEngine.Random.Range(0, 7);
			switch (rnd)
			{
				case 0:
					break;
				case 1:
				case 2:
					// Bold
					text.fontStyle = FontStyles.Bold;
					break;
				case 3:
					// Italic
					text.fontStyle = FontStyles.Italic;
					text.transform.localPosition = new Vector3(-0.0125f, 0f, 0f);
					break;
				case 4:
					text.fontStyle = FontStyles.Italic | FontStyles.Bold;
					text.transform.localPosition = new Vector3(-0.0125f, 0f, 0f);
					break;
				case 5:
					if (!dontChangeCase)
					{
						// Smallcaps
						text.fontStyle = FontStyles.SmallCaps;
						showUppercaseVersion = true;
					}
					break;
			}

			if (!dontChangeCase)
			{
				// Text that is not small caps is forced to lower case or upper case with a
				// one-third chance each. Otherwise there is a one-third chance that its first
				// letter is capitalised.
				if ((text.fontStyle & FontStyles.SmallCaps) != FontStyles.SmallCaps)
				{
					rnd = UnityEngine.Random.Range(0, 3);
					if (rnd == 1)
					{
						text.fontStyle = text.fontStyle | FontStyles.LowerCase;
					}
					else if (rnd == 2)
					{
						text.fontStyle = text.fontStyle | FontStyles.UpperCase;
					}
					else if (UnityEngine.Random.value < 0.333f)
					{
						showUppercaseVersion = true;
					}
				}

				// Single-character texts are never capitalised this way.
				if (showUppercaseVersion && orgText.Length > 1)
				{
					orgText = orgText.Substring(0, 1).ToUpperInvariant() + orgText.Substring(1);
					text.text = orgText;
				}
			}
		}
	}
}
