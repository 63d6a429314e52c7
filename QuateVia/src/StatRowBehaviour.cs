using TMPro;
using UnityEngine;

/// <summary>
/// A stats row of the player manager's expanded card: the stat's name and its value.
/// </summary>
public class StatRowBehaviour : CustomStatRowBehaviour {
	[SerializeField] private TMP_Text labelText;
	[SerializeField] private TMP_Text valueText;

	public override void PopulateWithData(PlayerManagerExpandedElement.CustomStatRow statRow) {
		labelText.text = statRow.label;
		valueText.text = statRow.value;
	}
}
