/*
 * Forwards toggle changes to eventActivate, but drops a switch-on whenever
 * LimitExtraActivitiesHandler.HandleRestriction returns true.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorChooserButton : MonoBehaviour
{
	public Toggle.ToggleEvent eventActivate;

	public void Toggle(bool value)
	{
		if (value && LimitExtraActivitiesHandler.HandleRestriction())
		{
			return;
		}
		eventActivate.Invoke(value);
	}
}
