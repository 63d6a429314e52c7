/*
 * Exits the current screen on Escape or on click, either by activating SceneToStart or by asking
 * the scene's game module to exit. The Escape handler is hooked only while the component is
 * enabled. It declines, returning false, when a Button on this object is not interactable.
 */
using QuateVia;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ExitModule : MonoBehaviour
{
	[SerializeField]
	private GameModule gameModule;
	/// <summary>
	/// NONE selects the game-module exit path instead of jumping to a scene.
	/// </summary>
	public SceneName SceneToStart;
	public bool exitInMenus = false;
	
	private void OnEnable()
	{
		GInput.OnEscapePressedEvent += OnEscPressed;
	}

	private void OnDisable()
	{
		GInput.OnEscapePressedEvent -= OnEscPressed;
	}
	
	private bool OnEscPressed()
	{
		Button button = GetComponent<Button>();
		if (button != null && !button.IsInteractable())
		{
			return false;
		}
		Debug.Log("ExitModule");
		QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
		DoExit();
		return true;
	}

	public void OnClick()
	{
		if (enabled)
		{
			// Only continue if not in menus / dialog, or exitInMenus mode is ON
			if (exitInMenus || !MenuManager.Instance.InMenus())
			{
				DoExit();
			}
		}
	}

	public void DoExit()
	{
		if (SceneToStart != SceneName.NONE)
		{
			Game.Instance.ActivateModule(SceneToStart);
		}
		else
		{
			if (gameModule == null)
			{
				// The found module is cached for later exits; if there is none, exit falls back to
				// the player selector.
				gameModule = GameModule.FindModule();
				if (gameModule == null)
				{
					Debug.LogError("Could not find GameModule!");
					PlayerSelector.StartPlayerSelector();
					return;
				}
			}
			gameModule.ExitModule();
		}
	}
}
