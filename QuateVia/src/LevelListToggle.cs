/*
 * Click handler that asks the scene's level selector to run its level cheat.
 */
using QuateVia;
using QuateVia.levelselector;
using UnityEngine;
using UnityEngine.UI;

public class LevelListToggle : MonoBehaviour
{
	public void OnClick()
	{
		var levelSelector = GameModule.FindModule<BaseLevelSelector>();
		levelSelector.ProcessLevelCheat();
	}
}
