/*
 * Builds a trial's objects. Selection, text and distractor items are laid out on a grid by
 * PlaceItems, then each item gets an object from CreateItem, which reuses a deactivated pooled
 * object or instantiates the prefab. Clickable selection and distractor items that show a
 * background get the base material and a MeshItemHighlighter.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;

public class MeshItemFactory : PositioningItemFactory {
	[Header("MeshItemFactory")]
	public Material baseMaterial;
	public Material highlightMaterial;
	public Material correctMaterial;

	public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, 
		GameEventListener<QuateVia.game.MouseClickedEvent> clickListener) {
		lastLayout = layout;
		List<BaseTrialObject> tempItemObjects = new List<BaseTrialObject>();

		List<TrialItem> itemsToPlace = new List<TrialItem>();
		List<TrialItem> trialItems = activeTrial.Items;
        for (int i = 0; i < trialItems.Count; i++) {
            TrialItem item = trialItems [i];
            if (item.itemType == ItemType.SELECTION || 
				item.itemType == ItemType.TEXT || 
				item.itemType == ItemType.DISTRACTOR) {
                itemsToPlace.Add(item);
            }
        }

		// PlaceItems writes logicalPosition into each listed TrialItem and returns one item size,
		// which is then used for every object, including items left out of the layout.
		float itemSize = PlaceItems(itemsToPlace, layout, 0f, DEFAULT_ITEM_AREA_X, DEFAULT_ITEM_AREA_Y, DEFAULT_ITEM_AREA_WIDTH, DEFAULT_ITEM_AREA_HEIGHT);

        foreach (TrialItem item in trialItems) {
			BaseTrialObject tempItem = CreateItem(itemSize, item, item.RichText);

			if (item.canClick && item.itemType != ItemType.MODEL) {
				tempItem.gameObject.AddEventListener (clickListener);
			}

			// CreateItem has already scaled each object and placed non-sprite ones at (0,0), so
			// the positions set here afterwards are final. Models sit at y -0.8, and postviews
			// start hidden at y -0.5.
			if (item.itemType == ItemType.MODEL) {
				tempItem.gameObject.SetLogicalPosition(0f, -0.8f);
			} else if (item.itemType == ItemType.POSTVIEW) {
				tempItem.gameObject.SetActive (false);
				tempItem.gameObject.SetLogicalPosition(0f, -0.5f);
			} else {
				tempItem.gameObject.SetLogicalPosition(item.logicalPosition.x, item.logicalPosition.y);
			}
			tempItemObjects.Add(tempItem);
		}

		return tempItemObjects;
	}

	public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true,
		float x = 0.0f, float y = 0.0f, float speedX = 0.0f, float speedY = 0.0f) {

		if (item == null) {
			return null;
		}

		if (itemPrefab == null) {
			itemPrefab = Resources.Load ("ItemObject") as TrialObject;
		}

		BaseTrialObject trialItem = null;
		// Reuses the first DEACTIVATED pooled object; ResetItemObject parks it in the pool holder
		// and SetTrialItemParent below moves it back to the active holder. A new instance is made
		// only when none is free, and it joins the pool, so the pool also holds active objects.
		for (int i = 0; i < trialItemPool.Count; i++) {
			if (trialItemPool [i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
				trialItem = trialItemPool[i];
                ResetItemObject (trialItem);
				if (item.canClick) {
					trialItem.gameObject.SetClickable (true);
				}
				break;
			}
		}
		if (trialItem == null) {
            trialItem = Object.Instantiate(itemPrefab) as TrialObject;
			trialItemPool.Add (trialItem);
		}

		trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        
		SetTrialItemParent (trialItem.transform, true);

		trialItem.name = "ItemObject " + item.name; 

		trialItem.Item = item;

		trialItem.gameObject.SetObjectLayer(ObjectLayer.INGAME);

		// With a custom layout the object keeps its existing scale and position.
		if (lastLayout == null || !lastLayout.customLayout) {
			PositionAndScaleItem (trialItem.gameObject, new Vector2(x, y),
				itemSize);
		}

		if (showText && text != null && text.Length > 0 && item.itemType != ItemType.TEXT) {
			SetText (trialItem.gameObject, text, OverrideFont);
		}

		trialItem.tag = GameObjectType.INGAME.tag;

		if (item.itemType == ItemType.SELECTION || item.itemType == ItemType.DISTRACTOR) {
			if (item.canClick && item.GetShowItemBackground()) {
				Renderer tempRenderer = trialItem.GetComponent<Renderer> ();
				if (tempRenderer != null) {
					tempRenderer.material = baseMaterial;
				}

				MeshItemHighlighter highlighter = trialItem.gameObject.AddComponent<MeshItemHighlighter> ();
				highlighter.baseMaterial = baseMaterial;
				highlighter.highlightMaterial = highlightMaterial;
			}
		}

		return trialItem;
	}
}
