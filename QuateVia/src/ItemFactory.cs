/*
 * Keeps a pool of trial item objects and the subset currently shown, parenting each object under
 * either a pool holder or an active holder and tracking the shown ones in activeTrialObjects.
 * Subclasses create objects into trialItemPool. The reset methods send objects back to the pool
 * holder, and the pause handler passes the active list to a pause disabler chosen in Awake. The
 * text helpers write into a child named "Text" and apply a font loaded by name from Resources,
 * cached in static fields shared by every factory.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using System;
using TMPro;
using UnityEngine;

public abstract class ItemFactory : BaseItemFactory {

	public const string TRIAL_ITEMS_POOL_NAME = "TrialItemsPool";
	public const string TRIAL_ITEMS_OBJ_NAME = "ActiveTrialItems";

	[Header("ItemFactory")]
	[SerializeField]
	private Transform _itemsPoolHolder;
	[SerializeField]
	[Tooltip("The items holder transform that will act as a parent to all the active trial item objects.")]
	private Transform activeTrialItemsHolder;
	[SerializeField]
	[Tooltip("The items holder that will be disabled when the game is paused. If no value is set, use activeTrialItemsHolder.")]
	private Transform itemsHolderToDisable;
	[SerializeField]
	protected BaseTrialObject itemPrefab;

	protected List<BaseTrialObject> trialItemPool;

	public BaseItemPauseDisabler itemPauseDisabler;

	/// <summary>
	/// Created on first access from a scene object named TRIAL_ITEMS_POOL_NAME, found or made, so a
	/// factory with no holder assigned still has a parent for pooled items.
	/// </summary>
	public Transform ItemsPoolHolder {
		get {
			if (_itemsPoolHolder == null) {
				GameObject itemsObject = GameObjectExtensions.FindOrCreateGameObject (TRIAL_ITEMS_POOL_NAME);
                _itemsPoolHolder = itemsObject.transform;
			}
			return _itemsPoolHolder;
		}
	}

	public Transform ActiveTrialItemsHolder {
		get { 
			if (activeTrialItemsHolder == null) {
				GameObject itemsObject = GameObjectExtensions.FindOrCreateGameObject (TRIAL_ITEMS_OBJ_NAME);
                activeTrialItemsHolder = itemsObject.transform;
			}
			return activeTrialItemsHolder; 
		}
	}

	public override BaseTrialObject ItemPrefab {
		get { return itemPrefab; }
	}

	public override List<BaseTrialObject> activeTrialObjects {
		get;
		protected set;
	}

	/// <summary>
	/// When no disabler is assigned, the first BaseItemPauseDisabler in the scene is used, and an
	/// ItemTextPauseDisabler is added to this GameObject only if none exists.
	/// </summary>
	protected virtual void Awake() {
		trialItemPool = new List<BaseTrialObject>(8);
		activeTrialObjects = new List<BaseTrialObject>(8);

        Game.Instance.PauseEvent += OnPause;

		if (itemsHolderToDisable == null) {
			itemsHolderToDisable = ActiveTrialItemsHolder;
		}

		if (itemPauseDisabler == null) {
			itemPauseDisabler = FindObjectOfType<BaseItemPauseDisabler>();
			if (itemPauseDisabler == null) {
				itemPauseDisabler = gameObject.AddComponent<ItemTextPauseDisabler>();
			}
		}
	}

	/// <summary>
	/// The pause handler is removed only while Game has not exited. The font fields are static, so
	/// destroying any factory unloads and clears the font for all of them.
	/// </summary>
	private void OnDestroy() {
		if (!Game.Exited) {
			Game.Instance.PauseEvent -= OnPause;
		}
		if (customFont != null) {
			Resources.UnloadAsset (customFont);
		}
		customFont = null;
		_overrideFont = null;
	}

    private void OnPause(bool value, PauseCause cause) {
		// value is passed inverted, so pausing hides items and resuming shows them; nothing
		// happens while no item is active.
		if (itemPauseDisabler != null && itemsHolderToDisable != null && activeTrialObjects.Count > 0) {
			itemPauseDisabler.SetTrialItemsVisible (itemsHolderToDisable.gameObject, activeTrialObjects, !value);
		}
	}

	public override void ResetTrialItems() {
		if (trialItemPool != null) {
			// Walks backwards so RemoveAt on entries whose objects were destroyed does not shift
			// indices still to be visited.
			for (int i = trialItemPool.Count - 1; i >= 0; i--) {
				BaseTrialObject item = trialItemPool [i];
				if (item == null) {
					trialItemPool.RemoveAt (i);
				} else {
					ResetItemObject (trialItemPool [i]);
				}
			}
		}
	}

	public void ResetActiveTrialItems() {
		// Backwards iteration is needed twice over here: destroyed entries are removed, and
		// ResetItemObject also removes each live item from activeTrialObjects through
		// SetTrialItemParent.
		for (int i = activeTrialObjects.Count - 1; i >= 0; i--) {
			BaseTrialObject item = activeTrialObjects [i];
			if (item == null) {
				activeTrialObjects.RemoveAt (i);
			} else {
				ResetItemObject (item);
			}
		}
	}

	public override void SetTrialItemsClickable (bool value) {
		for (int i = 0; i < activeTrialObjects.Count; i++) {
			BaseTrialObject trialItem = activeTrialObjects [i];
			if (trialItem.Item != null && trialItem.Item.canClick) {
				trialItem.ItemState = (value ? 
					BaseTrialObject.TrialItemState.ACTIVE : 
					BaseTrialObject.TrialItemState.DISABLED);
			}
		}
	}

	public override void ResetItemObject (BaseTrialObject trialObject) {
		trialObject.ResetTrialObject ();
		SetTrialItemParent (trialObject.transform, false);
	}

    /// <summary>
    /// Keeps activeTrialObjects in step with the parent: moving under the active holder adds the
    /// object once, and moving to the pool holder removes it.
    /// </summary>
    public override void SetTrialItemParent(Transform item, bool activeParent, bool worldPositionStays = true) {
		BaseTrialObject trialObject = item.GetComponent<BaseTrialObject> ();
		if (activeParent) {
			if (trialObject != null && !activeTrialObjects.Contains (trialObject)) {
				activeTrialObjects.Add (trialObject);
			}
            item.SetParent(ActiveTrialItemsHolder, worldPositionStays);
		} else {
			if (trialObject != null && activeTrialObjects.Contains (trialObject)) {
				activeTrialObjects.Remove (trialObject);
			}
            item.SetParent(ItemsPoolHolder, worldPositionStays);
		}
    }

	public static void SetText(GameObject gameObject, string text, string overrideFont = null) {
		// Transform.Find with a plain name searches only direct children; with no such child
		// nothing happens, but a child without TextMeshPro throws.
		Transform textObject = gameObject.transform.Find ("Text");
		if (textObject != null) {
			textObject.gameObject.SetActive (true);
			TextMeshPro tmp = textObject.GetComponent<TextMeshPro> ();
			if (tmp != null) {
				tmp.text = text;
				SetOverrideFont (tmp, overrideFont);
			} else {
				throw new InvalidOperationException ("Only TextMeshPro is supported");
			}
		}
	}
		
	private static string _overrideFont;
	public static string OverrideFont {
		get { return _overrideFont; }
		set { 
			// Setting the same name again skips the Resources lookup; a name that loads nothing
			// leaves customFont null after a warning.
			if (_overrideFont == value) {
				return;
			}
			if (!string.IsNullOrEmpty (value)) {
				customFont = Resources.Load<TMP_FontAsset> (value);
				if (customFont == null) {
					Debug.LogWarning ("Didn't find override font " + value);
				}
			} else {
				customFont = null;
			}
			_overrideFont = value;
		}
	}

	private static TMP_FontAsset customFont;

	public static void SetOverrideFont(TMP_Text text, string overrideFont) {
		if (text == null) {
			return;
		}
		OverrideFont = overrideFont;
		// The font is applied only when the named asset loaded; otherwise the text keeps its
		// current font.
		if (customFont != null && !string.IsNullOrEmpty (overrideFont)) {
			text.font = customFont;
		}
	}

	public void SetTrialItemEnabled(BaseTrialObject trialObject, bool value) {
		SetTrialItemParent (trialObject.transform, value, true);
		trialObject.ItemState = value ? 
			BaseTrialObject.TrialItemState.ACTIVE : 
			BaseTrialObject.TrialItemState.DISABLED;
		trialObject.TextEnabled = value;
	}


	/// <summary>
	/// Drops the object from both lists without destroying or reparenting it.
	/// </summary>
	internal void RemoveItemObject(BaseTrialObject trialObject) {
		activeTrialObjects.Remove (trialObject);
		trialItemPool.Remove (trialObject);
	}

	internal void ClearPooledItemObjects() {
		for (int i = 0; i < trialItemPool.Count; i++) {
			BaseTrialObject obj = trialItemPool [i];
			GameObject.Destroy (obj.gameObject);
		}
		trialItemPool.Clear ();
	}
}
