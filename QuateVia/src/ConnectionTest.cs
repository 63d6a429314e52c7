using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.connection;
using System;
using QuateVia.user;
using QuateVia.player;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using QuateVia.game.Logging;

/// <summary>
/// Simple graphical interface for testing new server API calls
/// </summary>
public class ConnectionTest : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	public InputField emailField;
	public InputField passwordField;
	public InputField deviceNameField;
	public InputField refreshTokenField;
	public InputField authTokenField;
	public InputField newPlayerNameField;
	public InputField newPlayerIDField;
	public Toggle newPlayerGenderGirl;
	public InputField newPlayerCodeField;

	private void Start()
	{
		// find the user by email that was entered into the box
		var user = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		if (user != null && user.RefreshToken != null)
		{
			// populate refresh token and device name with found user's final token
			refreshTokenField.text = user.RefreshToken;
			deviceNameField.text = user.deviceName;
		} 
		else
		{
			// use current device name by default
			deviceNameField.text = QuateVia.Ekapeli.deviceName; 
		}
	}

	/// <summary>
	/// Register a user and ignore result.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void RegisterUser()
	{
		Debug.Log("Registering " + emailField.text);
		// Input is blocked until RegisterUserCallback re-enables it, so a second registration
		// cannot be queued meanwhile.
		canvasGroup.interactable = false;
		AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.RegisterUser(emailField.text, passwordField.text, RegisterUserCallback));
	}

	/// <summary>
	/// Callback for registering a user.
	/// </summary>
	/// <param name="result"></param>
	private void RegisterUserCallback(AuthServer.RegisterUserResult result)
	{
		canvasGroup.interactable = true;
		Debug.Log("register user result: " + result);
		// The user is looked up again by email after registration; if registration failed and no
		// user exists, the next line throws.
		var user = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		Debug.Log("Username " + user.UserName + ", ID " + user.UserID);
	}

	/// <summary>
	/// Login with password.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void LoginUser()
	{
		Debug.Log("Logging in " + emailField.text);
		// Login uses the device name field, which Start fills from the stored user or the current
		// device.
		AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.LoginWithPassword(
			emailField.text, passwordField.text, deviceNameField.text, true, LoginWithPasswordCallback));
	}

	/// <summary>
	/// Login with password callback.
	/// </summary>
	/// <param name="result"></param>
	/// <param name="loginAgainTimer"></param>
	private void LoginWithPasswordCallback(GraphoStatusCode result, long loginAgainTimer)
	{
		if (result == GraphoStatusCode.SUCCESS)
		{
			var user = UserHandler.Instance.CurrentUser;
			Debug.Log("Login successful, refresh token: " + user.RefreshToken);
			string updatedToken = user.RefreshToken;
			refreshTokenField.text = updatedToken;
			// Reassigning the current user stores the same object back unchanged.
			UserHandler.Instance.CurrentUser = user;
		}
		else
		{
			Debug.Log("Login failed: " + result);
			// A failed login clears the shown token so a stale one is not reused from the field.
			refreshTokenField.text = string.Empty;
		}
	}

	/// <summary>
	/// Callback for getting app auth token.
	/// </summary>
	/// <param name="result"></param>
	/// <param name="user"></param>
	private void getAuthTokenCallback(GraphoStatusCode result, User user)
	{
		// The callback can arrive off the main thread, so UI changes are marshalled through Loom
		// before touching Unity objects.
		Loom.QueueOnMainThread(() =>
		{
			canvasGroup.interactable = true;
			if (result == GraphoStatusCode.SUCCESS)
			{
				var token = user.AuthToken;
				Debug.Log("Auth token: " + token);
				authTokenField.text = token;
			}
			else
			{
				Debug.LogError("Get auth token result: " + result);
			}
		});
	}

	/// <summary>
	/// Callback for changing password.
	/// </summary>
	/// <param name="result"></param>
	private void ChangePasswordCallback(AuthServer.ChangePasswordResult result)
	{
		Debug.Log("change password result: " + result);
	}

	/// <summary>
	/// Callback for requesting a password reset.
	/// </summary>
	/// <param name="result"></param>
	private void RequestPasswordCallback(AuthServer.RequestPasswordResult result)
	{
		Debug.Log("request password result: " + result);
	}

	/// <summary>
	/// Register a new player and ignore result.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void RegisterPlayer()
	{
		// The typed ID must parse as an int or this throws; the player is registered with an empty
		// list of extra IDs.
		var newPlayer = new QuateVia.player.Player(int.Parse(newPlayerIDField.text));
		newPlayer.playerName= newPlayerNameField.text;
		newPlayer.gender = newPlayerGenderGirl.isOn? QuateVia.player.Gender.girl : QuateVia.player.Gender.boy;
		newPlayer.excludedFromAnalysis = false;
		newPlayer.ResearchCode = newPlayerCodeField.text;

		Debug.Log($"Registering player {newPlayer.playerName} for user {UserHandler.Instance.CurrentUser.UserName}");
		GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.RegisterPlayer(newPlayer, new List<long>(), RegisterPlayerCallback));
	}

	/// <summary>
	/// Callback for registering a new player.
	/// </summary>
	/// <param name="result"></param>
	/// <param name="player"></param>
	/// <param name="oldPlayerID"></param>
	/// <param name="playerid"></param>
	private void RegisterPlayerCallback(GraphoStatusCode result, QuateVia.player.Player player, long oldPlayerID, long playerid)
	{
		Debug.Log("register player result: " + result + " player id " + playerid);
		// The field is overwritten with the ID returned by the server, which GetMiniLogLinks then
		// reads.
		newPlayerIDField.text = playerid.ToString();
	}

	/// <summary>
	/// Get all player IDs.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void GetPlayers()
	{
		var user = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		Debug.Log("Getting players of user " + user.UserName);
		// A null group with true is passed; the found user is used only for the log line, and a
		// missing user throws there.
		GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.GetPlayersOfGroup(null, true, GetPlayersCallback));
	}

	private void GetPlayersCallback(GraphoStatusCode result, List<long> playerIDs, List<DateTime> serverTimeStamps)
	{
		if (result == GraphoStatusCode.SUCCESS)
		{
			Debug.Log("Players fetched:");
			foreach (var id in playerIDs)
			{
				Debug.Log("Player " + id);
			}
		}
		else
		{
			Debug.LogError("Could not fetch players - " + result);
		}
	}

	/// <summary>
	/// Get player profiles .
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void GetPlayerProfiles()
	{
		// The current user is switched to the emailed user before the request, and the profile
		// callback reads its name from it.
		QuateVia.user.UserHandler.Instance.CurrentUser = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		// An empty player list is passed, so the server call works from no local profiles.
		var players = new List<Player>();
		Debug.Log("Getting player profiles of user " + QuateVia.user.UserHandler.Instance.CurrentUser.UserName);
		GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.UpdatePlayerProfiles(players, GetPlayerProfilesCallback));
	}
	/// <summary>
	/// Callback for player profiles.
	/// </summary>
	/// <param name="result"></param>
	/// <param name="updatedPlayers"></param>
	private void GetPlayerProfilesCallback(GraphoStatusCode result, List<QuateVia.player.Player> updatedPlayers)
	{
		if (result == GraphoStatusCode.SUCCESS)
		{
			Debug.Log("Updated player profiles fetched for user: " + QuateVia.user.UserHandler.Instance.CurrentUser.UserName);
			foreach (var p in updatedPlayers)
			{
				Debug.Log(p.playerID + " - " + p.playerName);
			}
		}
		else
		{
			Debug.LogError("Could not fetch player profiles - " + result);
		}
	}

	/// <summary>
	/// Attempt to sync game data.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void SendGameData()
	{
		var user = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		// Only the first player of the current group is synced; if the group is empty, Current is
		// null and the next line throws.
		var playerEnumerator = user.CurrentGroup.iterablePlayers.GetEnumerator();
		playerEnumerator.MoveNext();
		var player = playerEnumerator.Current;
		// Coins, a played level and points are changed before sending, so every call pushes a
		// different game state; repeated calls keep adding to the local progress.
		player.progress.ChangeCoinCount(100);
		player.progress.playedLevels.AddTimes("Stream 1:Level 1", 1, 1);
		player.ChangeGraphoPointsCount(5);
		Debug.Log("Updating game data for player " + player.playerName);

		GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SetGameState(player, SetGameDataCallback));
	}

	/// <summary>
	/// Callback for syncing game data.
	/// </summary>
	/// <param name="result"></param>
	/// <param name="player"></param>
	/// <param name="localDataVersion"></param>
	/// <param name="localDataTimeStamp"></param>
	/// <param name="localGraphoPoints"></param>
	/// <param name="serverDataVersion"></param>
	/// <param name="serverDataTimeStamp"></param>
	/// <param name="serverGraphopoints"></param>
	private void SetGameDataCallback(GraphoStatusCode result, QuateVia.player.Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
	{
		if (result == GraphoStatusCode.SUCCESS)
		{
			Debug.Log("Game data sent, new time stamp:" + serverDataTimeStamp);
		}
		else
		{
			Debug.LogError("Failed! " + result);
		}
	}

	/// <summary>
	/// Create some fake logs.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void SendLogs()
	{
		var user = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		foreach (var player in user.CurrentGroup.iterablePlayers)
		{
			var gameLog = CreateTestLog(user, player);
			// Ending the log is the only step taken here; no send call or SendLogsCallback is
			// used, so sending depends on what EndLog triggers.
			gameLog.EndLog();
		}
		Debug.Log("Created fake logs, sending now");
	}

	/// <summary>
	/// Create a fake log for testing.
	/// </summary>
	/// <param name="user"></param>
	/// <param name="player"></param>
	/// <returns></returns>
	private GameLog CreateTestLog(User user, QuateVia.player.Player player)
	{
		// The log is tagged with the user's and player's IDs and the player's research code, so
		// the fake log is attributed to the chosen account and learner.
		var gameLog = GameLog.StartLog(GameLogType.Level, LaunchConfig.Instance.gameID, user.UserID, player.playerID, player.ResearchCode);
		gameLog.LogEvent(GameLogEventType.SceneStart);
		var level = new QuateVia.levels.GameLevel("Generic-PseudoRandom");
		level.FullName = "TestStream: Fake Test Level 1"; // gives a dummy stream
		gameLog.StartLevel(level);
		// The short sleeps keep consecutive log events from sharing a timestamp, so event order
		// stays visible in the log.
		System.Threading.Thread.Sleep(5);
		// A fixed seed makes every run pick the same sequence of correct and wrong first answers,
		// so fake logs from repeated runs are alike.
		var random = new System.Random(123456);
		var helper = new QuateVia.UnitTest.FakeLevelHelper(0);
		for (int trialCount = 0; trialCount < 10; trialCount++)
		{
			var trial = helper.CreateFakeTrial();
			gameLog.StartTrial();
			gameLog.LogTrialValues(trial, trial.Items);
			System.Threading.Thread.Sleep(5);
			gameLog.LogTrialEvent(GameLogEventType.TrialSoundStart);
			System.Threading.Thread.Sleep(5);
			gameLog.LogTrialEvent(GameLogEventType.TrialSoundEnd);
			System.Threading.Thread.Sleep(5);
			gameLog.LogTrialEvent(GameLogEventType.TrialItemsSelectable);
			System.Threading.Thread.Sleep(5);

			var result = QuateVia.ingame.TrialResult.Undetermined;
			// Next(0, 2) returns 0 or 1, so this branch is taken on 0 and gives roughly half the
			// trials a correct first answer.
			if (random.Next(0, 2) <= 0)
			{
				gameLog.ItemSelected(trial.firstTarget.loggingName, true);
				result = QuateVia.ingame.TrialResult.CorrectOnFirst;
			}
			else
			{
				// A wrong pick uses the first distractor, so the trial must have at least one
				// distractor or indexing fails.
				gameLog.ItemSelected(trial.GetDistractors()[0].loggingName, false);
				result = QuateVia.ingame.TrialResult.Wrong;
				System.Text.StringBuilder distractors = new System.Text.StringBuilder();
				foreach (var item in trial.GetDistractors())
				{
					if (distractors.Length > 0)
						distractors.Append(',');
					distractors.Append(item.name);
				}
				// The remaining distractors are logged as a comma-joined list, e.g. "a,b", and
				// made unselectable before the target is picked, so a wrong trial always ends on
				// the correct item.
				gameLog.LogTrialEvent(GameLogEventType.TrialItemsUnselectable, new LogEventParameter("items", distractors.ToString()));
				System.Threading.Thread.Sleep(5);
				gameLog.ItemSelected(trial.firstTarget.loggingName, true);
			}
			gameLog.EndTrial(result, 0);
			gameLog.TrialFinished();
			System.Threading.Thread.Sleep(5);
		}
		// The level is always ended with a Quit result, whatever the trials scored.
		gameLog.EndLevel(new List<LogEventParameter> { new LogEventParameter("result", QuateVia.ingame.LevelResult.Quit.ToString()) });
		gameLog.LogEvent(GameLogEventType.SceneEnd);

		return gameLog;
	}

	private void SendLogsCallback(GraphoStatusCode result, User user, QuateVia.player.Player player)
	{
		if (result == GraphoStatusCode.SUCCESS)
		{
			Debug.Log("Logs sent for player " + player.playerID);
		}
		else
		{
			Debug.LogError("Log sending failed for player " + player.playerID + " - " + result);
		}
	}

	/// <summary>
	/// Placeholder for getting logs; download links are used instead.
	/// </summary>
	public void GetLogs()
	{
		Debug.Log("Using download links now");
	}

	/// <summary>
	/// Get logs of players.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void GetMiniLogLinks()
	{
		var user = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		Player chosen = null;
		Debug.Log("Checking " + user.CurrentGroup.count + " players");
		if (!string.IsNullOrEmpty(newPlayerIDField.text))
		{
			// An ID typed into the player ID field takes priority over searching the group; a
			// non-numeric entry throws in long.Parse.
			chosen = PlayerHandler.LoadPlayer(long.Parse(newPlayerIDField.text), 0);
			chosen.LoadLocalData();
		}

		if (chosen == null)
		{
			foreach (var player in user.CurrentGroup.iterablePlayers)
			{
				if (!player.IsRegistered)
				{
					Debug.Log("Player " + player.playerID + " is local");
					continue;
				}
				player.LoadLocalData();
				// A player qualifies only when registered, with loaded progress, at least one
				// tried level and more than one minilog; the first match wins.
				if (player.progress != null && player.playedLevels != null && player.playedLevels.GetTimesTriedAllLevels() > 0 &&
					player.MiniLogs.miniLogs.Count > 1)
				{
					chosen = player;
					break;
				}
			}
		}
		if (chosen == null)
		{
			Debug.LogError("no suitable player");
			return;
		}
		// The panel stays locked until GetMiniLogLinksCallback re-enables it.
		canvasGroup.interactable = false;
		GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.GetLogs(
			chosen, null, GetMiniLogLinksCallback));
	}
	private void GetMiniLogLinksCallback(GraphoStatusCode result, Player player, string cursor)
	{
		canvasGroup.interactable = true;
		if (result == QuateVia.connection.GraphoStatusCode.SUCCESS)
		{
			Debug.Log("Got minilogs!");
		}
		else
		{
			Debug.LogError("Failed to get minilog links: " + result);
		}
	}


	/// <summary>
	/// Send some logs when sending them is possible.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void SendMiniLogs()
	{
		var user = QuateVia.user.UserHandler.Instance.FindUser(emailField.text);
		Debug.Log("Checking " + user.CurrentGroup.count + " players for minilogs");
		foreach (var player in user.CurrentGroup.iterablePlayers)
		{
			if (!player.IsRegistered)
			{
				continue;
			}
			player.LoadLocalData();
			// Unlike the minilog link lookup, any registered player with at least one tried level
			// is queued, so several sends can be queued in one click.
			if (player.progress != null && player.playedLevels != null && player.playedLevels.GetTimesTriedAllLevels() > 0)
			{
				SendPlayerMiniLogs(user, player);
			}
		}
	}

	private void SendPlayerMiniLogs(User user, Player player)
	{
		Debug.Log("Player " + player.playerID + " has logs, queuing");
		GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SendMinilogs(player, SendMiniLogsCallbackMethod));
	}

	private void SendMiniLogsCallbackMethod(GraphoStatusCode result, User user, QuateVia.player.Player player)
	{
		if (result == GraphoStatusCode.SUCCESS)
		{
			Debug.Log("Sent minilogs for player " + player.playerID);
		}
		else
		{
			Debug.LogError("Minilog sending failed: " + result);
		}
	}

	/// <summary>
	/// Validate a research code.
	/// Actual event would be better to be handled by a relevant HandlingMode.
	/// </summary>
	public void ValidateResearchCode()
	{
		// Validation uses the current user, not the one typed in the email field.
		GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.ValidatePlayerCode(UserHandler.Instance.CurrentUser, newPlayerCodeField.text,
			delegate (GraphoStatusCode result) { Debug.Log("Validation result: " + result); }));
	}

	public void PingAuth()
	{
		Debug.Log("Pinging auth server...");
		// Each ping is queued on its own server's queue, so the three servers are checked
		// independently.
		AuthServer.Instance.QueueNetworkCall(delegate { AuthServer.Instance.GetServerTime(delegate (GraphoStatusCode result, DateTime serverTime)
			{
				if (result == GraphoStatusCode.SUCCESS)
				{
					Debug.Log("Auth server time is " + serverTime);
				}
				else
				{
					Debug.LogError("Failed to get auth server time: " + result);
				}
			});
		});
	}

	public void PingLog()
	{
		Debug.Log("Pinging log server...");
		LogServer.Instance.QueueNetworkCall(delegate { LogServer.Instance.GetServerTime(delegate (GraphoStatusCode result, DateTime serverTime)
			{
				if (result == GraphoStatusCode.SUCCESS)
				{
					Debug.Log("Log server time is " + serverTime);
				}
				else
				{
					Debug.LogError("Failed to get log server time: " + result);
				}
			});
		});
	}

	public void PingGame()
	{
		Debug.Log("Pinging game server...");
		GameServer.Instance.QueueNetworkCall(delegate { GameServer.Instance.GetServerTime(delegate (GraphoStatusCode result, DateTime serverTime)
			{
				if (result == GraphoStatusCode.SUCCESS)
				{
					Debug.Log("Game server time is " + serverTime);
				}
				else
				{
					Debug.LogError("Failed to get game server time: " + result);
				}
			});
		});
	}
}
