/*
 * Toggles only the text of each active item on pause, switching the first TMP_Text found among
 * each object's children and leaving the objects themselves visible.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class ItemTextPauseDisabler : BaseItemPauseDisabler {

	public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> activeItemObjects, bool visible) {
		for (int i = 0; i < activeItemObjects.Count; i++) {
			BaseTrialObject itemObj = activeItemObjects [i];
			TMP_Text itemText = itemObj.gameObject.GetComponentInChildrenRecursive<TMP_Text> ();
			if (itemText != null) {
				itemText.gameObject.SetActive (visible);
			}
		}
	}

}
