/*
 * Test robot for the desk selector. Once a second it clicks the level button. Every 30 seconds it
 * checks for a next level and resets the attached Watchdog when none exists. The coroutine
 * restarts on each enable.
 */
using QuateVia.levelselector;
using UnityEngine;

public class RobotDeskLevelSelector : Robot
{
	private const float WATCHDOG_TEST_INTERVAL = 30f;
	private float lastWatchdogTest;

	private QuateVia.levelselector.DeskLevelSelector _module;
	private Watchdog _watchdog;

	public QuateVia.levelselector.DeskLevelSelector Module
	{
		get
		{
			// Looked up again on each access while it stays null.
			if (_module == null)
			{
				_module = GameModule.FindModule<QuateVia.levelselector.DeskLevelSelector>();
			}
			return _module;
		}
	}

	private void Start()
	{
		lastWatchdogTest = UnityEngine.Time.time;
	}

	private void OnEnable()
	{
		StartCoroutine(RunRobot());
	}

	System.Collections.IEnumerator RunRobot()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);
			Module.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();

			float time = Time.time;
			if (time - lastWatchdogTest >= WATCHDOG_TEST_INTERVAL)
			{
				QuateVia.levels.GameLevel level = Module.GetNextLevel();
				if (level == null)
				{
					if (_watchdog == null)
					{
						_watchdog = gameObject.GetComponent<Watchdog>();
					}
					if (_watchdog != null)
					{
						_watchdog.Reset();
					}
				}
				lastWatchdogTest = time;
			}
		}
	}
}
