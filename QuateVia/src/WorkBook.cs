/*
 * Click handler that starts the assigned selector's next play level, queue first.
 */
using QuateVia.levels;
using UnityEngine;
using UnityEngine.UI;

public class WorkBook : MonoBehaviour
{
	public QuateVia.levelselector.BaseLevelSelector levelSelector;

	private void OnClick()
	{
		levelSelector.StartLevel(levelSelector.FindNextPlayLevels()[0]);
	}
}
