/*
 * Shows a ring of level buttons around a point on the map, scales and fades them in over a canvas,
 * and reports the tapped level through a callback before shrinking away. PresentLevels grows a
 * reused pool of buttons, spaces them evenly on a circle, pins the contents to the screen position
 * of a world point and starts the opening tween; Close runs the reverse. tweenID is shared state:
 * while it is nonzero, PresentLevels and Close both return at once, so the menu can't reopen or
 * close mid-animation. When followCamera is set, LateUpdate keeps the contents over a followed
 * transform or over the original world point. Time scale drops to 0.25 while open and returns to 1
 * on close, except when Game.Instance is null or the test robot is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Prime31.GoKitLite;
using QuateVia.ingame;
using QuateVia.levelselector;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.util;

namespace QuateVia.adventuremap {
	
	public class RadialLevelMenu : MonoBehaviour {
		public delegate void LevelChosen(GameLevel level);

		[SerializeField] private LineRenderer radialLine = null;
		[SerializeField] private GameObject levelButtonModel = null;
		[Space, SerializeField] private RectTransform contents = null;
		[SerializeField] private Transform buttonsHolder = null;
		[SerializeField] private bool followCamera = false;

		[SerializeField] private float radius = 300;
		[SerializeField] private float animDuration = 1;

		private LevelChosen onLevelChosen = null;
		public DefaultDelegate onMenuClosing = null;

		private int tweenID = 0;
		private Canvas parentCanvas = null;
		private Camera mapCamera = null;
		private Transform followTransform = null;
		private Vector3 presentWorldPos;
		private Vector3 previousCameraPos;

		private List<GameObject> levelButtons = new List<GameObject>();

		/// <summary>
		/// Traces 48 points on a circle with the same radius as the buttons, starting at the top
		/// (sin 0, cos 0 gives (0, radius)) and stepping 7.5 degrees, so the last point sits at
		/// 352.5 degrees. The model button is hidden so that only its clones are seen.
		/// </summary>
		private void Awake() {
			float rot = 0;
			Vector3[] points = new Vector3[48];
			for (int i = 0; i < 48; i++) {
				points[i] = new Vector3(Mathf.Sin(rot) * radius, 
										Mathf.Cos(rot) * radius, 0);
				rot+=(360f/48) * Mathf.Deg2Rad;
			}
			radialLine.positionCount = points.Length;
			radialLine.SetPositions(points);
			levelButtonModel.SetActive(false);
		}

		private bool OnEscapePressed() {
			if(gameObject.activeSelf) {
				Close();
				return true;
			}
			return true;
		}

		/// <summary>
		/// Stops any running tween and clears tweenID, so the guard in Close lets Close(false)
		/// through to unsubscribe from escape and restore the time scale.
		/// </summary>
		private void OnDestroy() {
			if (tweenID != 0 && GoKitLite.HasInstance) {
				GoKitLite.instance.stopTween(tweenID, false);
			}
			tweenID = 0;
			Close(false);
		}

		public void PresentLevels(List<GameLevel> levels, LevelChosen onLevelChosen, Vector3 worldPos, Camera mapCamera, Transform followTransform = null, float delay = 0) {
			if (tweenID != 0) {
				return;
			}

			SoundEngine.Instance.PlayClickEffect();

			if (Game.Instance != null && !Ekapeli.EkapeliInstance.testRobotActive) {
				Time.timeScale = 0.25f;
			}

			// Buttons are pooled. The pool only grows, and any surplus buttons from an earlier,
			// larger list are hidden.
			while (levelButtons.Count < levels.Count) {
				AddLevelButton();
			}

			for (int i = levels.Count; i < levelButtons.Count; i++) {
				levelButtons[i].SetActive(false);
			}

			// For 4 levels the step is pi/2, placing buttons at (0, r), (r, 0), (0, -r) and (-r,
			// 0): clockwise from the top. With an empty list the step is infinite but never used.
			float rad = Mathf.PI * 2 / levels.Count;
			float angle = 0;
			for (int i = 0; i < levels.Count; i++) {
				levelButtons[i].transform.localPosition = new Vector3(
					Mathf.Sin(angle) * radius,
					Mathf.Cos(angle) * radius, 0);
				InitLevelButton(levelButtons[i], levels[i]);
				angle += rad;
			}

			// The camera position is reset so the next unforced alignment in LateUpdate compares
			// against zero and normally recomputes.
			this.previousCameraPos = Vector3.zero;
			this.mapCamera = mapCamera;
			this.followTransform = followTransform;
			this.presentWorldPos = worldPos;

			AlignToWorldPos(worldPos, true);

			// Paired with the unsubscribe in Close.
			GInput.OnEscapePressedEvent += OnEscapePressed;

			var group = contents.GetComponent<CanvasGroup>();
			GetComponent<EmptyBlockingGraphic>().enabled = true;

			this.onLevelChosen = onLevelChosen;
			gameObject.SetActive(true);
			// Scale is reset before scaleFrom so the contents grow from zero to full size.
			// Raycasts stay blocked until the tween completes, so taps during the pop-in are
			// ignored.
			contents.localScale = Vector3.one;
			group.blocksRaycasts = false;
			GoKitLite.Tween tween = GoKitLite.instance.scaleFrom(contents, animDuration, Vector3.zero, false);
			tweenID = tween.getId();
			tween.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
			tween.setTimeScaleIndependent();
			tween.setDelay(delay);
			// Clearing tweenID here re-enables both Close and PresentLevels.
			tween.setCompletionHandler((tr) => {
				tweenID = 0;
				if (group != null) {
					group.blocksRaycasts = true;
				}
			});
			CanvasGroupFade fade = group.gameObject.AddOrGetComponent<CanvasGroupFade>();
			// Alpha starts at 0 and fades to 1 with the same delay and duration as the scale
			// tween.
			group.alpha = 0;
			fade.enabled = false;
			fade.delay = delay;
			fade.timeScaleIndependent = true;
			fade.targetAlpha = 1;
			fade.fadeTime = animDuration;
			fade.enabled = true;
		}

		/// <summary>
		/// With a follow transform, the position is recomputed every frame; otherwise it is
		/// recomputed only after the camera moves.
		/// </summary>
		void LateUpdate() {
			if (followCamera && mapCamera != null) {
				if (followTransform != null) {
					AlignToWorldPos(followTransform.position, true);
				} else {
					AlignToWorldPos(presentWorldPos, false);
				}
			}
		}

		/// <summary>
		/// Converts the world point to screen pixels, then divides by the canvas scale factor to
		/// get canvas units: screen (800, 600) at scaleFactor 2 gives anchoredPosition (400, 300).
		/// </summary>
		private void AlignToWorldPos(Vector3 worldPos, bool alwaysUpdate) {
			if (mapCamera == null) {
				Debug.LogError("No camera");
				return;
			}
			if (contents == null) {
				Debug.LogError("No contents");
				return;
			}

			Vector3 newCameraPos = mapCamera.transform.position;
			if (!alwaysUpdate) {
				float diff = (mapCamera.transform.position - previousCameraPos).sqrMagnitude;
				// A squared distance of 0.0001 means the camera moved less than 0.01 units, so the
				// position is left as it is.
				if (diff < 0.0001f) {
					return;
				}
			}

			// The parent canvas is looked up once and cached.
			if (parentCanvas == null) {
				parentCanvas = GetComponentInParent<Canvas>();
			}

			if (parentCanvas == null) {
				Debug.LogError("No parent canvas");
				return;
			}

			Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(mapCamera, worldPos);
			screenPoint.x /= parentCanvas.scaleFactor;
			screenPoint.y /= parentCanvas.scaleFactor;
			contents.anchoredPosition = screenPoint;
			previousCameraPos = newCameraPos;
		}


		public void Close(bool animated = true) {
			// Also returns while the opening tween runs, so closing mid-open is ignored. OnDestroy
			// stops the tween and clears its id first, so its Close(false) still runs.
			if (tweenID != 0) {
				return;
			}
			if (Game.Instance != null && !Ekapeli.EkapeliInstance.testRobotActive) {
				Time.timeScale = 1f;
			}
			// Cleared before anything else so that no later click can report a level.
			this.onLevelChosen = null;

			GInput.OnEscapePressedEvent -= OnEscapePressed;

			// Invoked once and then cleared, so a listener must be set again for each opening.
			if (onMenuClosing != null) {
				onMenuClosing();
				onMenuClosing = null;
			}

			// Shrinks with Back.EaseIn and fades to 0, deactivating the object at the end. The new
			// tweenID makes further Close calls during the shrink return early.
			if (animated) {
				CanvasGroup group = contents.GetComponent<CanvasGroup>();
				GetComponent<EmptyBlockingGraphic>().enabled = false;
				contents.localScale = Vector3.one;
				group.blocksRaycasts = false;
				GoKitLite.Tween tween = GoKitLite.instance.scaleTo(contents, animDuration, Vector3.zero, false);
				tweenID = tween.getId();
				tween.setEaseFunction(GoKitLiteEasing.Back.EaseIn);
				tween.setTimeScaleIndependent();
				tween.setCompletionHandler((tr) => {
					tweenID = 0;
					gameObject.SetActive(false);
				});
				CanvasGroupFade fade = group.gameObject.AddOrGetComponent<CanvasGroupFade>();
				group.alpha = 1;
				fade.enabled = false;
				fade.delay = 0;
				fade.timeScaleIndependent = true;
				fade.targetAlpha = 0;
				fade.fadeTime = animDuration;
				fade.enabled = true;
			} else {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Expects children named Icon, Overlay and Overlay 2. A null level becomes a disabled,
		/// empty slot.
		/// </summary>
		private void InitLevelButton(GameObject levelButton, GameLevel level) {
			levelButton.SetActive(true);
			var button = levelButton.GetComponent<Button>();
			var icon = button.transform.Find("Icon").gameObject;
			var overlay = button.transform.Find("Overlay").gameObject;
			var overlay2 = button.transform.Find("Overlay 2").gameObject;

			if (level == null) {
				button.interactable = false;
				icon.SetActive(false);
				overlay.SetActive(false);
				overlay2.SetActive(false);
				return;
			}

			// Levels of the Generic module are shown but can't be clicked.
			button.interactable = level.moduleSettings.gameModule != IngameModule.Generic;

			// Buttons are reused, so old listeners must go, or one click would also select levels
			// from earlier openings.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				// A copy is left in the button's place and made non-interactive with a white
				// disabled tint so it looks unchanged. It waits 0.5 s, fades over 0.5 s and is
				// destroyed after 1 s, while the real button is hidden.
				var button2 = Instantiate(button);
				button2.transform.SetParent(button.GetComponentInParent<Canvas>().transform, false);
				button2.transform.position = button.transform.position;
				var uiButton = button2.GetComponent<Button>();
				var colors = uiButton.colors;
				colors.disabledColor = new Color(1, 1, 1, 1);
				uiButton.colors = colors;
				uiButton.interactable = false;
				button2.gameObject.AddComponent<CanvasGroup>();
				Destroy(button2.gameObject, 1);

				var fade = button2.gameObject.AddOrGetComponent<CanvasGroupFade>();
				fade.enabled = false;
				fade.delay = 0.5f;
				fade.targetAlpha = 0;
				fade.fadeTime = 0.5f;
				fade.enabled = true;
				fade.timeScaleIndependent = true;

				button.gameObject.SetActive(false);
				SelectLevel(level);
			});


			LevelIconCollection levelIconCollection = AdventureMapLevelSelector.Instance.levelIcons;
			// The first sprite fills the icon and the second fills the overlay. The progress icon
			// appears only when progressType is non-negative and progress can be read.
			Sprite[] pictures = level.GetLevelPicture(levelIconCollection);
			if (pictures != null && pictures.Length > 0 && pictures[0] != null) {
				icon.SetActive(pictures[0] != null);
				icon.GetComponent<Image>().sprite = pictures[0];
				if (pictures.Length > 1) {
					overlay.SetActive(true);
					overlay.GetComponent<Image>().sprite = pictures[1];
				} else {
					overlay.SetActive(false);
				}

				if (level.moduleSettings.progressType >= 0 && ProgressFeedback.CanGetProgress(level)) {
					overlay2.GetComponent<Image>().sprite = ProgressFeedback.GetProgressIcon(level);
				} else {
					overlay2.SetActive(false);
				}
			} else {
				// With no usable picture, the collection's missing-level icon is shown instead.
				icon.SetActive(true);
				icon.GetComponent<Image>().sprite = levelIconCollection.missingLevelIcon;
				overlay.SetActive(false);
				overlay2.SetActive(false);
			}
		}

		private void SelectLevel(GameLevel level) {
			// The callback must run before Close, which clears it.
			if (onLevelChosen != null) {
				onLevelChosen(level);
			}
			Close(true);
		}

		private void AddLevelButton() {
			GameObject button = Instantiate(levelButtonModel) as GameObject;
			button.transform.SetParent(buttonsHolder, false);
			// Clones start inactive because the model was hidden in Awake.
			button.SetActive(true);
			levelButtons.Add(button);
		}
	}
}
