using System.Collections.Generic;
using UnityEngine;
using QuateVia.user;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.connection;
using QuateVia.avatar.customization;
using QuateVia.playerselector;

namespace QuateVia.avatar.customization
{
	public class PlayerAvatarCustomization : GameModule
	{
		public PlayerAvatar playerAvatar;
		public GameObject applyButton;

		private static SceneName nextModule;

		public ColorChoosers colorChoosers;

		private void Awake() 
		{
			// Only logs. The lines below then throw when the creation form prepared no player.
			if (BasePlayerCreationForm.newPlayer == null)
			{
				Debug.LogError("No player data!");
			}
			colorChoosers.SetPlayer(BasePlayerCreationForm.newPlayer);
			playerAvatar.playerData = BasePlayerCreationForm.newPlayer;
			// The avatar edits the new player's settings object itself, so chooser changes land on
			// newPlayer directly.
			playerAvatar.playerAvatarSettings = BasePlayerCreationForm.newPlayer.avatarSettings;

			playerAvatar.gameObject.SetActive(true);
		}

		public override bool OnAvatarScale (ref Vector3 scaleMul, AvatarBodyPart bodyPart)
		{
			return false;
		}

		public override bool ExitModule()
		{
			DisableGUIButtons();
			// MainMenu is never a way back from here. It is replaced by PlayerSelector.
			if (nextModule == SceneName.MainMenu)
			{
				nextModule = SceneName.PlayerSelector;
			}

			// Going to the selector drops the unfinished player so it is not reused.
			if (nextModule == SceneName.PlayerSelector)
			{
				BasePlayerCreationForm.newPlayer = null;
			}
			Game.Instance.ActivateModule(nextModule);
			return true;
		}

		internal void CreatePlayer()
		{
			// HACK! Prevent user from clicking Apply-button multiple times.
			if (!enabled)
			{
				return;
			}
			// Stays disabled until the server answers. A failed registration enables the module
			// again.
			enabled = false;
		    
			// Now create the new player account on the server
			// NOTE: this is a callback and will start new workflow after its done
			var currentGroup = UserHandler.Instance.CurrentUser.CurrentGroup;
			// The current non-default group is added at most once.
			if (NewPlayerAssignGroupsButton.ShouldSelectCurrentGroup && !currentGroup.isDefault)
			{
				if (!BasePlayerCreationForm.SelectedGroupsForNewPlayer.Contains(currentGroup.groupID))
				{
					BasePlayerCreationForm.SelectedGroupsForNewPlayer.Add(currentGroup.groupID);
				}
			}
			
			if (Game.IsDebugBuild)
			{
					Debug.Log("Registering new player with following groups (+ default):");
					CollectionExtensions.PrintList(BasePlayerCreationForm.SelectedGroupsForNewPlayer, " , ");
			}
			
			PlayerHandler.RegisterNewPlayer(BasePlayerCreationForm.newPlayer, BasePlayerCreationForm.SelectedGroupsForNewPlayer, RegisterPlayerCallback);
		}

		public void RegisterPlayerCallback(connection.GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID)
		{
			if (result == GraphoStatusCode.Success)
			{
				// The analytics event is sent from the main thread via Loom.
				Loom.QueueOnMainThread(() =>
				{
					AnalyticsHelper.CustomEvent("newPlayer", new Dictionary<string, object>()
					{
						{"local", UserHandler.Instance.CurrentUser.isLocal}
					});
				});
					
				Debug.Log("Player registered: " + result);
				List<long> playerIDs = PlayerSelector.LoadLatestPlayersFile();
				// The new player is put first in the saved list of latest players.
				playerIDs.Insert(0, newPlayerID);
				PlayerSelector.SaveLatestPlayersFile(playerIDs);
				PlayerSelector.highlightNewPlayer = true;
				BasePlayerCreationForm.newPlayer = null;
				// Cleared so the next creation starts without these groups.
				BasePlayerCreationForm.SelectedGroupsForNewPlayer.Clear();
				nextModule = SceneName.PlayerSelector; // lets return to player selection screen
				ExitModule();
			} else
			{
				Debug.LogWarning("Failed to create player " + result);
				
				// Activate the module again when the error dialog is closed
				enabled = true;
				
				// We dont want the creation form to re-appear and overwrite our error dialog
				nextModule = SceneName.PlayerSelector;
				colorChoosers.gameObject.SetActive(false);
				
				// Closing the dialog exits to PlayerSelector, set just above.
				MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerCreationFailed", "Servers") + " " + result, () => ExitModule());
			}
		}

		/// <summary>
		/// This method should be called before this module has been activated so that exit
		/// of this module will take us to the correct module after this module.
		/// </summary>
		/// <param name="previousModule">The module that was active before this module</param>
		public static void SetPreviousModule(SceneName previousModule)
		{
			nextModule = previousModule;
		}

		internal void Apply()
		{
			// Copies the edited settings back before registering, since newPlayer is what gets
			// sent.
			BasePlayerCreationForm.newPlayer.avatarSettings = playerAvatar.playerAvatarSettings;
			CreatePlayer();
		}
	}
}
