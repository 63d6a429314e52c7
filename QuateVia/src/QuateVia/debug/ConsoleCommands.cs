/*
 * Runs a debug console's commands. The constructor fills a case-insensitive dictionary that maps
 * command names to command objects. AutoCompleteCommand completes a typed prefix to one command
 * name. ParseCommand splits an input line at its first space into a name and a parameter string,
 * then returns the text produced by the matching command's Execute. Each command is a private
 * nested subclass of BaseCommand that supplies a name, help text and an Execute method, and
 * replies may carry rich-text color tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using QuateVia;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.user;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quatevia.debug
{
	public class ConsoleCommands
	{
		/// <summary>
		/// Keyed by each command's commandName; the set of commands is fixed once the constructor
		/// returns.
		/// </summary>
		private Dictionary<string, BaseCommand> commands;

		/// <summary>
		/// exitDelegate is handed to the exit command, which calls it when the user types exit.
		/// </summary>
		public ConsoleCommands(DefaultDelegate exitDelegate)
		{
			AddCommands(exitDelegate);
		}

		private void AddCommands(DefaultDelegate exitDelegate)
		{
			// The ignore-case comparer lets "FPS" or "Fps" find the fps command in ParseCommand.
			commands = new Dictionary<string, BaseCommand>(StringComparer.InvariantCultureIgnoreCase);
			// ListCommand receives this same dictionary instance before the others are added, so
			// its listing still includes every command registered after it.
			AddCommand(new ListCommand(commands));
			AddCommand(new ExitCommand(exitDelegate));
			AddCommand(new FPSCommand());
			AddCommand(new TestPlayerCommand());
			AddCommand(new DeletePlayerCommand());
			AddCommand(new SoundTestCommand());
			AddCommand(new StartAnalysisCommand());
			AddCommand(new AddCoinsCommand());
			AddCommand(new AllCardsCommand());
			AddCommand(new GiveCardCommand());
			AddCommand(new AllPetsCommand());
			AddCommand(new TimeScaleCommand());
			AddCommand(new LevelQueueCommand());
			AddCommand(new VSyncCommand());
			// These checks run only once, here, so a settings or build change after construction
			// does not add or remove commands.
			if (GameSettings.dimensionSettings.IsActive)
			{
				AddCommand(new DimensionVisualizerCommand());
			}
			if (Game.IsDebugBuild)
			{
				AddCommand(new TestRobotCommand());
				AddCommand(new StartSceneCommand());
				AddCommand(new AddSessionTimeCommand());
			}
		}

		private void AddCommand(BaseCommand command)
		{
			// Indexer assignment means a command with an already registered name (ignoring case)
			// replaces the earlier one instead of throwing.
			commands[command.commandName] = command;
		}

		/// <summary>
		/// Returns the input unchanged if it already contains a space. Otherwise it returns the
		/// first command name that starts with the input, ignoring case, but only when that match
		/// is unique or exact. Two or more matches return the input unchanged, and no match returns
		/// null. Example: "vs" gives "vSync", while "all" matches allPets and allCards and stays
		/// "all". Empty input matches every command and so comes back as it is.
		/// </summary>
		public string AutoCompleteCommand(string partialCommand)
		{
			string result = null;
			int spaceIndex = partialCommand.Trim().IndexOf(' ');
			if (spaceIndex > 0)
			{
				return partialCommand;
			}
			foreach (BaseCommand command in commands.Values)
			{
				if (!command.commandName.StartsWith(partialCommand, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				if (result == null)
				{
					result = command.commandName;
					if (partialCommand.Equals(result, StringComparison.OrdinalIgnoreCase))
					{
						return result;
					}
				}
				else
				{
					return partialCommand;
				}
			}
			return result;
		}

		/// <summary>
		/// Example: "giveCard 12 34" gives the name "giveCard" and the parameters "12 34". Commands
		/// split parameter strings themselves. With no space, the whole line is the name and
		/// commands receive null parameters, which is why several Execute methods test
		/// IsNullOrEmpty.
		/// </summary>
		public string ParseCommand(string commandLine)
		{
			int spaceIndex = commandLine.Trim().IndexOf(' ');
			string name = null;
			string commandParams = null;
			if (spaceIndex > 0)
			{
				name = commandLine.Substring(0, spaceIndex);
				commandParams = commandLine.Substring(spaceIndex + 1);
			}
			else
			{
				name = commandLine;
			}
			if (!commands.ContainsKey(name))
			{
				// An unknown name returns a red error text instead of throwing.
				return "<color=\"red\">Command " + name + " not found</color>";
			}
			BaseCommand baseCommand = commands[name];
			return baseCommand.Execute(commandParams);
		}

		/// <summary>
		/// commandName is the dictionary key and the word typed in the console. info is the help
		/// text that the list command prints after the name.
		/// </summary>
		private abstract class BaseCommand
		{
			public abstract string commandName { get; }

			public abstract string info { get; }

			public abstract string Execute(string commandParams);
		}

		private class AllPetsCommand : BaseCommand
		{
			public override string commandName => "allPets";

			public override string info => "Gives all the pets to the player";

			/// <summary>
			/// Reads the stored inventory, or a new empty one if none is stored. It adds only
			/// PETS-category cards whose prefabID is not already owned, writes the inventory back,
			/// and refreshes avatar button availability.
			/// </summary>
			public override string Execute(string commandParams)
			{
				PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
				List<CardInfo> cards = new List<CardInfo>();
				CardsMap.Instance.GetFilteredCardInfoList(ref cards);
				for (int i = 0; i < cards.Count; i++)
				{
					CardInfo cardInfo = cards[i];
					if (cardInfo.cardCategory == CardCategory.PETS && !inventory.HasCard(cardInfo.prefabID))
					{
						inventory.AddCard(cardInfo);
					}
				}
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
				AvatarButtonManager.UpdateButtonsAvailability();
				return "All pets added to player inventory";
			}
		}

		private class AllCardsCommand : BaseCommand
		{
			public override string commandName => "allCards";

			public override string info => "Gives all the cards to the player";

			/// <summary>
			/// Unlike allPets, this has no category filter and no HasCard check, so every card in
			/// the filtered list is passed to AddCard.
			/// </summary>
			public override string Execute(string commandParams)
			{
				PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
				List<CardInfo> cards = new List<CardInfo>();
				CardsMap.Instance.GetFilteredCardInfoList(ref cards);
				for (int i = 0; i < cards.Count; i++)
				{
					inventory.AddCard(cards[i]);
				}
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
				AvatarButtonManager.UpdateButtonsAvailability();
				return "All items added to player inventory";
			}
		}

		private class GiveCardCommand : BaseCommand
		{
			public override string commandName => "giveCard";

			public override string info => "[int/string](+)\n\tGives specified cards (list of ids or names) to the player";

			/// <summary>
			/// Parameters are split on spaces and commas. A token that parses to a nonzero int is
			/// looked up by id, and any other token, including "0", is looked up by name. Example:
			/// "12,Fox" looks up id 12 and the name "Fox". "12, 34" also yields an empty token
			/// between the separators.
			/// </summary>
			public override string Execute(string commandParams)
			{
				if (string.IsNullOrEmpty(commandParams))
				{
					return "No parameters";
				}
				PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
				string[] cardKeys = commandParams.Split(' ', ',');
				foreach (string cardKey in cardKeys)
				{
					int.TryParse(cardKey, out int cardID);
					CardInfo cardInfo;
					if (cardID != 0)
					{
						cardInfo = CardsMap.Instance.GetCardInfo(cardID);
					}
					else
					{
						cardInfo = CardsMap.Instance.FindCardInfoByName(cardKey);
					}
					// Only lookups with a nonzero prefabID are added, and the reply text is the
					// same however many cards were found.
					if (cardInfo.prefabID != 0)
					{
						inventory.AddCard(cardInfo);
					}
				}
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
				return "Added cards to player inventory";
			}
		}

		private class DeletePlayerCommand : BaseCommand
		{
			public override string commandName => "deletePlayer";

			public override string info => "Delete a player (by ID)";

			/// <summary>
			/// Active only in the PlayerSelector or PlayerManager scene, which is checked by
			/// comparing the enum names with the active scene name.
			/// </summary>
			public override string Execute(string commandParams)
			{
				string name = SceneManager.GetActiveScene().name;
				if (name != SceneName.PlayerSelector.ToString() && name != SceneName.PlayerManager.ToString())
				{
					return "Deleting players only available in PlayerSelector/PlayerManager!";
				}
				long.TryParse(commandParams, out long playerID);
				Player player = null;
				// A nonzero numeric parameter selects a player by ID. Anything else, including
				// null, goes to the string overload of GetPlayer.
				player = ((playerID != 0) ? UserHandler.Instance.CurrentUser.GetPlayer(playerID) : UserHandler.Instance.CurrentUser.GetPlayer(commandParams));
				if (player == null)
				{
					return "Could not find player " + commandParams;
				}
				PlayerHandler.DeletePlayer(player);
				// The reply reads the ID and name from the player object after
				// PlayerHandler.DeletePlayer has run.
				return "Deleted player " + player.playerID + " - " + player.playerName;
			}
		}

		private class FPSCommand : BaseCommand
		{
			public override string commandName => "fps";

			public override string info => "Toggle FPS info";

			public override string Execute(string commandParams)
			{
				// Searches the children of the persistent object. If no DebugCommands component is
				// found, nothing toggles, but the reply still says the info was toggled.
				DebugCommands componentInChildrenRecursive = Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands>();
				if (componentInChildrenRecursive != null)
				{
					componentInChildrenRecursive.ToggleFPSMeter();
				}
				return "FPS info toggled";
			}
		}

		private class AddSessionTimeCommand : BaseCommand
		{
			public override string commandName => "addSessionTime";

			public override string info => "Add player session time (sec)";

			public override string Execute(string commandParams)
			{
				// double.Parse uses the current culture and throws on null or non-numeric input.
				// Example: "1.5" becomes 1500 ms, and that amount is added to both the level play
				// time and the session play time.
				double seconds = double.Parse(commandParams);
				PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionLevelPlayTime((long)(seconds * 1000.0));
				PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionPlayTime((long)(seconds * 1000.0));
				return $"Increased player's session play time by {seconds:0.0} seconds";
			}
		}

		private class TestRobotCommand : BaseCommand
		{
			public override string commandName => "robot";

			public override string info => "Toggle test robot";

			public override string Execute(string commandParams)
			{
				// The reply mirrors the bool returned by ToggleTestRobot: true means the robot is
				// now on.
				if (Ekapeli.EkapeliInstance.ToggleTestRobot())
				{
					return "Test robot enabled";
				}
				return "Test robot disabled";
			}
		}

		private class TestPlayerCommand : BaseCommand
		{
			public override string commandName => "testPlayer";

			public override string info => "Play with test player";

			/// <summary>
			/// Only allowed in the PlayerSelector scene, because the PlayerSelector module is
			/// looked up and told to start the test player.
			/// </summary>
			public override string Execute(string commandParams)
			{
				string name = SceneManager.GetActiveScene().name;
				if (name != SceneName.PlayerSelector.ToString())
				{
					return "Starting test player only available in PlayerSelector!";
				}
				PlayerSelector playerSelector = GameModule.FindModule<PlayerSelector>();
				playerSelector.StartTestPlayer();
				return "Playing with test player";
			}
		}

		private class SoundTestCommand : BaseCommand
		{
			public override string commandName => "soundTest";

			public override string info => "Listen to the game sounds";

			/// <summary>
			/// Limited to the PlayerSelector scene. It activates the SoundTest module without a
			/// loading screen.
			/// </summary>
			public override string Execute(string commandParams)
			{
				string name = SceneManager.GetActiveScene().name;
				if (name != SceneName.PlayerSelector.ToString())
				{
					return "Sound test only available in PlayerSelector!";
				}
				Game.Instance.ActivateModule(SceneName.SoundTest, showLoadingScreen: false);
				return "Loading sound test scene";
			}
		}

		private class AddCoinsCommand : BaseCommand
		{
			public override string commandName => "addCoins";

			public override string info => "Add n amount of silver coins";

			/// <summary>
			/// Any parsed int, including a negative one such as "-5", goes straight to
			/// ChangeCoinCount. Missing or non-numeric input returns the usage text.
			/// </summary>
			public override string Execute(string commandParams)
			{
				int coins = 0;
				if (int.TryParse(commandParams, out coins))
				{
					PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
					progress.ChangeCoinCount(coins);
					return $"Player coint count: {progress.CoinCount}";
				}
				return "Usage:\n\taddCoins [COIN_COUNT]\nOptions:\n\tCOIN_COUNT\tThe amount of silver coins.";
			}
		}

		private class LevelQueueCommand : BaseCommand
		{
			public override string commandName => "levelQueue";

			public override string info => "Print the level queue for the current player";

			/// <summary>
			/// Without a loaded player it replies instead of reading progress. A missing queue
			/// falls back to an empty list and is printed comma-separated.
			/// </summary>
			public override string Execute(string commandParams)
			{
				if (PlayerHandler.CurrentPlayer != null)
				{
					PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
					List<string> levelQueue = progress.GetSetting(ProgressID.levelQueue, new List<string>());
					return $"Level queue is: {levelQueue.ListToString(",")}";
				}
				return "No player loaded!";
			}
		}

		private class VSyncCommand : BaseCommand
		{
			public override string commandName => "vSync";

			public override string info => "Turn vSync (on) or (off)";

			/// <summary>
			/// With no parameter it only reports the stored flag. "on" and "off" (ignoring case)
			/// store the flag and set Unity's vSyncCount to 1 (sync every vertical blank) or 0 (no
			/// sync), and any other word returns usage.
			/// </summary>
			public override string Execute(string commandParams)
			{
				if (string.IsNullOrEmpty(commandParams))
				{
					return $"vSync is {(LocalSettingsManager.Instance.VSyncEnabled ? "<color=green>on</color>" : "<color=red>off</color>")}";
				}
				if ("on".Equals(commandParams, StringComparison.OrdinalIgnoreCase))
				{
					LocalSettingsManager.Instance.VSyncEnabled = true;
					QualitySettings.vSyncCount = 1;
					return "vSync <color=green>on</color>";
				}
				if ("off".Equals(commandParams, StringComparison.OrdinalIgnoreCase))
				{
					LocalSettingsManager.Instance.VSyncEnabled = false;
					QualitySettings.vSyncCount = 0;
					return "vSync <color=red>off</color>";
				}
				return "Usage:\n\tvSync [on]|[off]";
			}
		}

		private class DimensionVisualizerCommand : BaseCommand
		{
			public override string commandName => "dimensionVisualizer";

			public override string info => "Show dimension adaptation visualizer";

			/// <summary>
			/// Registered only when the dimension settings are active. It switches the menu to
			/// "DimensionKnowledge" and passes null as the second argument.
			/// </summary>
			public override string Execute(string commandParams)
			{
				MenuManager.Instance.SwitchMenu("DimensionKnowledge", null);
				return "Menu opened";
			}
		}

		private class StartSceneCommand : BaseCommand
		{
			public override string commandName => "startScene";

			public override string info => "Start a scene, param: sceneName";

			/// <summary>
			/// Enum.Parse is case-sensitive and throws on null or unknown names. It also accepts
			/// numeric strings, so the 'none' check below applies to parsed values only.
			/// </summary>
			public override string Execute(string commandParams)
			{
				SceneName sceneName = (SceneName)Enum.Parse(typeof(SceneName), commandParams);
				if (sceneName == SceneName.none)
				{
					return "Cannot load scene 'none'.";
				}
				Game.Instance.ActivateModule(sceneName, showLoadingScreen: false);
				return "Loading scene " + sceneName;
			}
		}

		private class ListCommand : BaseCommand
		{
			private Dictionary<string, BaseCommand> commands;

			public ListCommand(Dictionary<string, BaseCommand> commands)
			{
				this.commands = commands;
			}

			public override string commandName => "list";

			public override string info => "[string] List available commands.\n\tList only commands starting with str with $str.\n\tParams: players, cards, scenes.";

			/// <summary>
			/// A first token starting with "$" becomes a name prefix. Without a prefix, the single
			/// token is the mode; with a prefix, an optional second token is the mode. Tokens are
			/// split on single spaces, and a mode parses case-sensitively into ListParams, throwing
			/// on unknown words. Example: "$all" lists allPets and allCards, while "players" lists
			/// the current group.
			/// </summary>
			public override string Execute(string commandParamsStr)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine("Available commands:");
				string namePrefix = null;
				string[] tokens = null;
				ListParams listParams = ListParams.listCommands;
				if (!string.IsNullOrEmpty(commandParamsStr))
				{
					tokens = commandParamsStr.Split(' ');
					if (tokens[0].StartsWith("$"))
					{
						namePrefix = tokens[0].Substring(1);
					}
					if (tokens.Length >= 1)
					{
						string mode = null;
						if (namePrefix == null)
						{
							if (tokens.Length > 1)
							{
								return "Max 1 parameter allowed with optional search limit";
							}
							mode = tokens[0];
						}
						else if (tokens.Length > 1)
						{
							if (tokens.Length > 2)
							{
								return "Max 1 parameter allowed with optional search limit";
							}
							mode = tokens[1];
						}
						if (mode != null)
						{
							listParams = (ListParams)Enum.Parse(typeof(ListParams), mode);
						}
					}
				}
				// The prefix filters only the listCommands mode, and the "Available commands:"
				// header is written in every mode.
				switch (listParams)
				{
				case ListParams.listCommands:
					foreach (BaseCommand command in commands.Values)
					{
						// This prefix test is case-sensitive, unlike dictionary lookups and
						// auto-completion.
						if (namePrefix != null && !command.commandName.StartsWith(namePrefix))
						{
							continue;
						}
						stringBuilder.Append(command.commandName);
						stringBuilder.Append(" - ");
						stringBuilder.Append(command.info);
						stringBuilder.Append("\n");
					}
					break;
				case ListParams.players:
					// Prints "id - name" lines, whose IDs can be used with deletePlayer.
					foreach (Player iterablePlayer in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers)
					{
						stringBuilder.Append(iterablePlayer.playerID);
						stringBuilder.Append(" - ");
						stringBuilder.Append(iterablePlayer.playerName);
						stringBuilder.Append("\n");
					}
					return stringBuilder.ToString();
				case ListParams.scenes:
				{
					// Lists every SceneName value, including none, which startScene then refuses.
					SceneName[] sceneNames = (SceneName[])Enum.GetValues(typeof(SceneName));
					for (int i = 0; i < sceneNames.Length; i++)
					{
						stringBuilder.AppendLine(sceneNames[i].ToString());
					}
					break;
				}
				case ListParams.cards:
				{
					// Prints "name - prefabID" lines; either form can be passed to giveCard.
					List<CardInfo> cards = new List<CardInfo>();
					CardsMap.Instance.GetFilteredCardInfoList(ref cards);
					for (int j = 0; j < cards.Count; j++)
					{
						CardInfo cardInfo = cards[j];
						stringBuilder.Append(cardInfo.name);
						stringBuilder.Append(" - ");
						stringBuilder.Append(cardInfo.prefabID);
						stringBuilder.Append("\n");
					}
					break;
				}
				}
				return stringBuilder.ToString();
			}

			public enum ListParams
			{
				listCommands,
				players,
				cards,
				scenes
			}
		}

		private class StartAnalysisCommand : BaseCommand
		{
			public override string commandName => "startAnalysis";

			public override string info => "Start an analysis tool";

			/// <summary>
			/// Has no scene guard and activates the analysis module without a loading screen.
			/// </summary>
			public override string Execute(string commandParams)
			{
				Game.Instance.ActivateModule(SceneName.AnalysisDemo, showLoadingScreen: false);
				return "Loading analysis scene";
			}
		}

		private class ExitCommand : BaseCommand
		{
			private DefaultDelegate exitDelegate;

			public ExitCommand(DefaultDelegate exitDelegate)
			{
				this.exitDelegate = exitDelegate;
			}

			public override string commandName => "exit";

			public override string info => "Exits the console";

			public override string Execute(string commandParams)
			{
				// Calls the delegate given to the ConsoleCommands constructor before replying.
				exitDelegate();
				return "Exit";
			}
		}

		private class TimeScaleCommand : BaseCommand
		{
			public override string commandName => "timeScale";

			public override string info => "Set the time scale to the given parameter, default is 1.0. If no parameter is given, print the current time scale.";

			/// <summary>
			/// With no parameter it only reports the current Time.timeScale.
			/// </summary>
			public override string Execute(string commandParams)
			{
				float value = Time.timeScale;
				if (string.IsNullOrEmpty(commandParams))
				{
					return "Time scale is " + value;
				}
				// Parsing uses the invariant culture, so "0.5" means half speed in every locale.
				// If parsing fails, the scale stays as it was, and the reply shows the unchanged
				// value.
				if (float.TryParse(commandParams, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					Time.timeScale = value;
				}
				return "Time scale set to " + Time.timeScale;
			}
		}
	}
}
