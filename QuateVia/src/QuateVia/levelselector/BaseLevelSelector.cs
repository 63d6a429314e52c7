/*
 * Base for level-selection screens. On Start it loads the player's level set, marks the player as
 * having played, credits pending coins and completes any pending removal from the persisted level
 * queue. Picking a level prefers the queue head: it is deep-copied, flagged IsFromLevelQueue, and
 * its name is stored in RemoveFromLevelQueue so the next Start removes it, unless LevelCanceled
 * clears that first. Otherwise the configured level chooser supplies levels, and
 * DefaultGenericModuleChooser turns Generic levels into concrete modules. Static helpers pick the
 * selector scene and apply per-language level overrides; instances also handle exit and session
 * timeout.
 */
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia;
using QuateVia.game;
using QuateVia.GraphoTools.Localization;
using QuateVia.levelchooser;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.playerselector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateVia.levelselector
{
    public abstract class BaseLevelSelector : GameModule
	{
		/// <summary>
		/// When this is NONE, DefaultLevelSelectorType works out the selector itself.
		/// </summary>
		private static SceneName overrideSelector;

		public LevelIconCollection levelIcons;
		private GameObject timeOutDialogue;

		/// <summary>
		/// Name of a level taken from the queue that still has to be dropped from it. The field is
		/// static and shared by all selector instances.
		/// </summary>
		internal static string _removeFromLevelQueue = null;
		internal static string RemoveFromLevelQueue
		{
			get { return _removeFromLevelQueue;  }
			// Writing through the property also stores the value, including null, in the current
			// player's progress when there is one. Writing the field directly does not.
			set {
                _removeFromLevelQueue = value; 
				if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null) 
				{
					PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.LevelToBeRemovedFromQueue, value);
				}
			}
		}

		/// <summary>
		/// Keyed by player ID. UpdateLastLevel moves an entry from here into previousLevels.
		/// </summary>
		protected internal static Dictionary<long, string> nextLevels = null; //Scheduled level ID
		protected internal static Dictionary<long, List<string>> previousLevels = null; // Previous generated levels IDs

		protected IGenericModuleChooser _genericModuleChooser = null;

		/// <summary>
		/// Created lazily, so a subclass can preassign _genericModuleChooser or override this
		/// property; otherwise DefaultGenericModuleChooser is used.
		/// </summary>
		internal virtual IGenericModuleChooser genericModuleChooser
		{
			get
			{
				if (_genericModuleChooser == null)
				{
					_genericModuleChooser = new DefaultGenericModuleChooser();
				}
				return _genericModuleChooser;
			}
		}

		protected virtual void Start () 
		{
			// Restores normal game speed on entering the selector, except while the test robot
			// runs.
			if (!Ekapeli.EkapeliInstance.testRobotActive)
				Time.timeScale = 1f;
			LoadLevelSet(PlayerHandler.CurrentPlayer);
			if (!PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.hasPlayed, false)) {
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.hasPlayed, true);
			}
			// The pending counter is zeroed before the coins are credited, so the same coins are
			// not credited on a later Start.
			int pendingCoins = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.pendingCoins, 0);
			if (pendingCoins != 0) {
				PlayerHandler.CurrentPlayer.progress.SetSetting (ProgressID.pendingCoins, 0);
				PlayerHandler.CurrentPlayer.progress.ChangeCoinCount (pendingCoins);
			}
			
			HandleLevelQueue ();
		}

        /// <summary>
        /// Completes a removal recorded in RemoveFromLevelQueue. The name is seeded from progress
        /// when the static field is null, removed from the persisted queue, and the queue setting
        /// is deleted instead of saved once empty. Example: queue [a, b] with pending a saves [b];
        /// queue [a] with pending a removes the setting.
        /// </summary>
        protected void HandleLevelQueue()
        {
			if (_removeFromLevelQueue == null)
			{
                // Assigned to the field, not the property, so reading from progress does not write
                // the same value back.
                _removeFromLevelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.LevelToBeRemovedFromQueue, (string)null);
            }
			if (RemoveFromLevelQueue != null)
			{
				if (Game.IsDebugBuild) 
				{
					Debug.Log(" REMOVE FROM LEVEL QUEUE: " + RemoveFromLevelQueue);
				}
				List<string> levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
				if (levelQueue == null || levelQueue.Count <= 0) {
					Debug.LogError("Trying to remove level (" + RemoveFromLevelQueue + ") from empty queue");
				} else {
					if (!levelQueue.Remove(RemoveFromLevelQueue))
                    {
                        Debug.LogError(RemoveFromLevelQueue + " did not exist in queue!");
                    }
					if (levelQueue.Count > 0) {
						PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.levelQueue, levelQueue);
					} else {
						PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.levelQueue);
					}
				}
				// Cleared even when removal failed, so the error is logged only once. Goes through
				// the property so the cleared value is persisted too.
				RemoveFromLevelQueue = null;
			}
        }

        /// <summary>
        /// Unless ignoreQueue is set, the queue head replaces the requested level. The queue is not
        /// shortened here; its head is only marked for removal by the next HandleLevelQueue.
        /// </summary>
        protected internal virtual void StartLevel(GameLevel level, bool ignoreQueue)
		{
			GameLevel newLevel;

			var levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
			if (!ignoreQueue && levelQueue != null && levelQueue.Count > 0)
			{
				string nextLevelName = levelQueue[0];
				GameLevel queueLevel = GameLevels.Instance.GetLevel(nextLevelName, true).DeepCopy();
				queueLevel.IsFromLevelQueue = true;
				newLevel = queueLevel;
				RemoveFromLevelQueue = nextLevelName;
			}
			else
			{
				newLevel = level;
			}
			GameHandler.Instance.StartLevel(newLevel);
		}

		/// <summary>
		/// FindNextPlayLevels already prefers the queue, and StartLevel checks the queue again
		/// before starting.
		/// </summary>
		public void StartNextLevel()
		{
			var playLevels = FindNextPlayLevels();
			StartLevel(playLevels[0]);
		}

		public virtual void StartLevel(GameLevel level)
		{
			StartLevel(level, false);
		}

		public void HandleLevelCheat()
		{
			// The cheat is ignored while paused or when a subclass returns false from
			// AllowLevelsCheat.
			if (!Game.Paused && AllowLevelsCheat()) {
				ProcessLevelCheat ();
			}
		}

		public override void ProcessModuleCheat()
		{
			ProcessLevelCheat();
		}

		protected internal virtual void ProcessLevelCheat()
		{
			Game.Instance.ActivateModule(SceneName.LEVEL_LIST_SELECTOR);
		}

        protected internal virtual bool AllowExit()
        {
            return true;
        }

        protected internal virtual bool AllowLevelsCheat()
		{
			return true;
		}

		/// <summary>
		/// Paths in order: when paused and the game asks to exit after this pause, it only unpauses
		/// with QUITTING. Otherwise it records progress times and disables GUI buttons, then opens
		/// the nagging screen for a non-test player when that screen is enabled, or else the player
		/// selector. Every path returns true.
		/// </summary>
		public override bool ExitModule()
		{
			if (Game.Paused && Ekapeli.EkapeliInstance.ShouldExitAfterCurrentPause())
			{
				Game.SetPaused(false, PauseCause.QUITTING);
				return true;
			}

			PlayerHandler.CurrentPlayer.UpdateProgressOverviewTimes();
			DisableGUIButtons();
			if (GameSettings.uiSettings.showNaggingScreen &&
			    PlayerHandler.CurrentPlayer != null && !PlayerHandler.CurrentPlayer.IsTestPlayer)
			{
				Debug.Log ("Show nagging screen");
				Game.Instance.ActivateModule (SceneName.NAGGING_SCREEN);
				return true;
			}
			PlayerSelector.StartPlayerSelector ();
			return true;
		}

		/// <summary>
		/// When the queue has a head, that level alone is returned and preferredCount is ignored.
		/// Otherwise the configured chooser is asked, using this selector's generic module chooser.
		/// </summary>
		protected internal List<GameLevel> FindNextPlayLevels(int preferredCount = 1)
		{
			var queueLevel = GetQueuedLevel();
			if (queueLevel != null)
			{
				List<GameLevel> levelList = new List<GameLevel>();
				levelList.Add(queueLevel);
				return levelList;
			}


			return GameSettings.levelSelection.levelChooser.FindNextPlayLevels(preferredCount, genericModuleChooser);
		}

		/// <summary>
		/// Reads the queue head without removing it, but stores its name in RemoveFromLevelQueue,
		/// so a call marks that level for removal on the next HandleLevelQueue. Returns null when
		/// the setting is missing or empty, or when its head is null.
		/// </summary>
		public static GameLevel GetQueuedLevel()
		{
			if (PlayerHandler.CurrentPlayer.progress.Contains(ProgressID.levelQueue)) {
				var levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
				if (levelQueue != null && levelQueue.Count > 0) {
					var nextLevel = levelQueue [0];
					if (nextLevel != null) {
						Debug.Log ("Next level is " + nextLevel + " (from queue)");
						RemoveFromLevelQueue = nextLevel;
						var level = GameLevels.Instance.GetLevel (nextLevel, true).DeepCopy ();
						level.IsFromLevelQueue = true;
						return level;
					}
				}
			}
			return null;
		}

        /// <summary>
        /// Order of resolution: first an override from OverrideLevelSelector. Next, for the two
        /// listed games and a current player, the adventure map when there is no mapScreenProgress
        /// yet or the adventure-map setting is on. Last, the selector type in GameSettings.
        /// Example: mapScreenProgress present and the setting false gives the configured selector.
        /// </summary>
        public static SceneName DefaultLevelSelectorType
        {
            get
            {
                bool TRUE = true; // Please leave this as not readonly constant. Otherwise hard to read widely used hack
                SceneName sceneName = overrideSelector;

                if (sceneName == SceneName.NONE)
                {
					// Some game modes use the adventure map until mapScreenProgress exists, after that only if the adventure map setting is on
					if (LaunchConfig.Instance.gameID == GameID.EKAPELI_QUATEVIA || LaunchConfig.Instance.gameID == GameID.OPPIKA_SV)
					{
						if (PlayerHandler.CurrentPlayer != null)
						{
							bool hadToSetAdventureMapSettingOn = PlayerHandler.CurrentPlayer.progress.Contains(ProgressID.mapScreenProgress);
							bool adventureMapSettingIsOn = PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.adventureMapEnabledSetting, false) == TRUE;
							if (!hadToSetAdventureMapSettingOn || adventureMapSettingIsOn){
								sceneName = SceneName.ADVENTURE_MAP_LEVEL_SELECTOR;
							}
						}
					}

					if (sceneName == SceneName.NONE)
					{
						sceneName = ResolveLevelSelector(GameSettings.levelSelection.levelSelector);
					}
				}

                return sceneName;
            }
        }

        public static void StartLevelSelector()
        {
            SceneName sceneName = DefaultLevelSelectorType;
			Game.Instance.ActivateModule(sceneName);
        }

        /// <summary>
        /// Unknown types fall back to the list selector with a warning.
        /// </summary>
        public static SceneName ResolveLevelSelector(QuateVia.game.LevelSelectorType selector)
        {
			switch (selector)
			{
				case QuateVia.game.LevelSelectorType.LIST:
					return SceneName.LEVEL_LIST_SELECTOR;
				case QuateVia.game.LevelSelectorType.MAP:
					return SceneName.MAP_LEVEL_SELECTOR;					
				case QuateVia.game.LevelSelectorType.STARS:
					return SceneName.STAR_SELECTOR;
				case QuateVia.game.LevelSelectorType.DESK:
					return SceneName.DESK_LEVEL_SELECTOR;
				case QuateVia.game.LevelSelectorType.ADVENTURE_MAP:
					return SceneName.ADVENTURE_MAP_LEVEL_SELECTOR;
				default:
					Debug.LogWarning("Level selector type " + selector + " not implemented, defaulting to ListLevelSelector");
					return SceneName.LEVEL_LIST_SELECTOR;
			}
        }
		
        /// <summary>
        /// Kept in a static until changed; passing NONE restores normal resolution.
        /// </summary>
        public static void OverrideLevelSelector(SceneName overrideScene)
        {
            overrideSelector = overrideScene;
        }

		/// <summary>
		/// Moves the scheduled level for the current player into that player's previous-levels
		/// list, without duplicates. A missing entry for this player means there is no last
		/// level.
		/// </summary>
		protected internal virtual void UpdateLastLevel()
		{
			string lastLevel = null;
			if (nextLevels != null)
			{
				// The entry is removed after being read, so the same scheduled level is not moved
				// twice.
				nextLevels.TryGetValue(PlayerHandler.CurrentPlayer.playerID, out lastLevel);
				nextLevels.Remove(PlayerHandler.CurrentPlayer.playerID);
			}

			if (lastLevel != null)
			{
				List<string> lastLevels = null;
				// Created on first use and shared through the static field by all selector
				// instances.
				if (previousLevels == null)
				{
					previousLevels = new Dictionary<long, List<string>>();
				}
				if (previousLevels.ContainsKey(PlayerHandler.CurrentPlayer.playerID))
				{
					lastLevels = previousLevels[PlayerHandler.CurrentPlayer.playerID];
				}
				else
				{
					lastLevels = new List<string>();
					previousLevels[PlayerHandler.CurrentPlayer.playerID] = lastLevels;
				}
				if (!lastLevels.Contains(lastLevel))
				{
					lastLevels.Add(lastLevel);
				}
			}
		}

		/// <summary>
		/// Clears the pending removal and its persisted copy, so the canceled queued level stays at
		/// the head of the queue.
		/// </summary>
		public static void LevelCanceled()
		{
			RemoveFromLevelQueue = null;
		}

        /// <summary>
        /// Acts only for OPPIKA_SV. Returns true after switching to player creation to ask for a
        /// missing content language. With a language set, it points GameLevels at
        /// levels/levels-&lt;language&gt;.txt, rebuilds it, reloads the chooser and returns false.
        /// Example: language en loads levels/levels-en.txt.
        /// </summary>
        public static bool PrepareImmigrantContent(Player selectedPlayer)
        {
            if (LaunchConfig.Instance.gameID == GameID.OPPIKA_SV)
            {
                if (String.IsNullOrEmpty(selectedPlayer.ImmigrantContentLanguage))
                {
                    Debug.Log("Content language not set, asking..");
                    BasePlayerCreationForm.AdjustImmigrantContentLanguage = true;
                    BasePlayerCreationForm.newPlayer = selectedPlayer;
                    Game.Instance.ActivateModule(SceneName.PLAYER_CREATION);
					return true;
                }
                else
                {
                    string overrideLevelsPath = "levels/levels-" + selectedPlayer.ImmigrantContentLanguage + ".txt";
                    Debug.Log("Immigrant game detected, overriding levels with " + overrideLevelsPath + "..");
                    GameLevels.LevelsResourcePath = overrideLevelsPath;
                    GameLevels.CreateInstance();
                    (GameSettings.levelSelection.levelChooser as EkapeliMaahanmuuttajaLevelChooser).ReloadLevels();
                }
            }

			return false;
        }

        /// <summary>
        /// Uses the player's stored set name or, when that is blank, the default set, which is
        /// saved without triggering a server save. GameLevels is rebuilt and the chooser notified
        /// only when levels/&lt;name&gt;.txt differs from the current path. With no default set it
        /// returns early and leaves the levels unchanged.
        /// </summary>
        private static void LoadLevelSet(Player selectedPlayer)
		{
			if (GameSettings.levelSelection.UseLevelSets)
			{
				string levelSetName = null;
				if (selectedPlayer != null && selectedPlayer.progress != null) {
					levelSetName = selectedPlayer.progress.GetSetting(ProgressID.LevelSetName, string.Empty);
				}
				if (String.IsNullOrEmpty(levelSetName))
				{
					levelSetName = LevelSetAsset.GetDefaultLevelSetName();
					if (levelSetName == null)
					{
						Debug.LogError("Failed to get default level set!");
						return;
					}

					if (selectedPlayer != null && selectedPlayer.progress != null) {
						selectedPlayer.progress.SetSetting (ProgressID.LevelSetName, levelSetName, DataChangeImportance.DoesNotTriggerSaveToServer);
					}
				}
				string nextLevelsResourcePath = "levels/" + levelSetName + ".txt";
				if (!nextLevelsResourcePath.Equals(GameLevels.LevelsResourcePath))
				{
					Debug.Log("Using level set " + nextLevelsResourcePath + "..");
					GameLevels.LevelsResourcePath = nextLevelsResourcePath;
					GameLevels.CreateInstance();
					GameSettings.levelSelection.levelChooser.OnLevelSetChanged();
				}
			}
		}
	
		/// <summary>
		/// The dialogue is created at most once per selector instance, because a non-null
		/// timeOutDialogue blocks a second one on later frames. It appears only when maxSessionTime
		/// is positive and the remaining time is negative. Its button exits the player.
		/// </summary>
		public void Update()
		{
			// prevent playing if maxSessionTime has elapsed
			if (PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining < 0 &&
				GameSettings.generalSettings.maxSessionTime > 0 &&
				timeOutDialogue == null)
			{
				Debug.Log("Maximum session time reached, exiting game.");
				timeOutDialogue = GameObject.Instantiate(Resources.Load<GameObject>("SessionTimeout"));
				timeOutDialogue.GetComponentInChildren<Button>().onClick.AddListener(() =>
				{ Ekapeli.EkapeliInstance.ExitPlayer(); });
			}
		}
	}

	/// <summary>
	/// Assigns a concrete module to levels whose module is Generic by picking from their possible
	/// modules.
	/// </summary>
	public class DefaultGenericModuleChooser : IGenericModuleChooser
	{
		/// <summary>
		/// Uses UnityEngine.Random unless a System.Random is passed, so a seeded generator gives
		/// repeatable choices. Non-Generic levels are left unchanged.
		/// </summary>
		public virtual void ChooseGenericModule(GameLevel level, Random random = null)
		{
			if (level.settings.moduleSettings.gameModule == IngameModule.Generic)
			{
				var possibleModules = level.settings.moduleSettings.possibleGameModules;
				var module = random == null
					? possibleModules[UnityEngine.Random.Range(0, possibleModules.Length)]
					: possibleModules[random.Next(possibleModules.Length)];
				level.settings.SetBaseSettings(module);
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift unvisited items, and keeps at most one level
		/// per module. A fixed-module level whose module is taken is dropped. A Generic level gets
		/// an unused module at random, or is dropped if none is left. Example: [Generic{A,B}, A, A]
		/// keeps the last A, drops the middle A and gives the Generic level B.
		/// </summary>
		public virtual void ChooseGenericModules(List<GameLevel> availableLevels, Random random = null)
		{
			List<IngameModule> usedIngameModules = new List<IngameModule>();
			for (int i = availableLevels.Count - 1; i >= 0; i--)
			{
				GameLevel level = availableLevels[i];
				IngameModule module = level.settings.moduleSettings.gameModule;
				if (module == IngameModule.Generic)
				{
					List<IngameModule> possibleModules = new List<IngameModule>(level.settings.moduleSettings.possibleGameModules);
					possibleModules.Shuffle();
					if (!SetRandomModule(level, possibleModules, ref usedIngameModules))
					{
						availableLevels.RemoveAt(i);
					}
				}
				else if (usedIngameModules.Contains(module))
				{
					availableLevels.RemoveAt(i);
				}
				else
				{
					usedIngameModules.Add(module);
				}
			}
		}

		/// <summary>
		/// Tries modules from the end of the list and takes the first one not in usedModules. It
		/// marks that module used, sets the base settings and then reapplies any override data on
		/// top. Returns false when every module is used, the list is empty, or an exception was
		/// logged.
		/// </summary>
		public bool SetRandomModule(GameLevel level, List<IngameModule> modules, ref List<IngameModule> usedModules)
		{
			try
			{
				for (int i = modules.Count - 1; i >= 0; i--)
				{
					IngameModule module = modules[i];
					if (!usedModules.Contains(module))
					{
						usedModules.Add(module);
						level.settings.SetBaseSettings(module);
						if (level.overrideSettingsRawData != null)
						{
							level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);
						}
						return true;
					}
				}
			} catch (System.Exception e) {
				Debug.Log("Exception while assigning random module for level " + level.FullName);
				Debug.LogException(e);
			}

			return false;
		}
	}
}
