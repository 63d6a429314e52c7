/*
 * A Robot that clicks the apply button each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerAvatarCustomizationRobot : Robot
{
	[SerializeField]
	private Button applyButton;

	void OnEnable()
	{
		applyButton.onClick.Invoke();
	}
}
