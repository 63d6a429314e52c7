/*
 * Hides the whole item holder on pause, and on resume restores the active state it had when the
 * pause began, so a holder that was already hidden stays hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemHolderPauseDisabler : BaseItemPauseDisabler {

	private bool itemsHolderActiveBeforePause;

	public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible) {
		if (itemsHolder != null) {
			if (!visible) {
				itemsHolderActiveBeforePause = itemsHolder.activeSelf;
				if (itemsHolderActiveBeforePause) {
					itemsHolder.SetActive (false);
				}
			} else {
				itemsHolder.SetActive(itemsHolderActiveBeforePause);
			}
		}
	}
}
