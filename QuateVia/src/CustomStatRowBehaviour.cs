/*
 * Base for stat rows that subclasses fill from a custom stat row, with a shared tooltip that is
 * hidden for null or empty text and shown otherwise.
 */
using TMPro;
using UnityEngine;

public abstract class CustomStatRowBehaviour : MonoBehaviour {
	[SerializeField] private TouchTooltipTrigger tooltip;

	public abstract void PopulateWithData(PlayerManagerExpandedElement.CustomStatRow statRow);

	public virtual void SetTooltip(string tip) {
		if (tooltip != null) {
			if (string.IsNullOrEmpty(tip)) {
				tooltip.gameObject.SetActive(false);
			}
			else {
				tooltip.gameObject.SetActive(true);
				tooltip.tooltipText = tip;
			}
		}
	}
}
