/*
 * Lists this device's unregistered local players that are not in the archived group, and registers
 * the ticked ones to the logged-in user one at a time. Ticking a toggle enables the adopt button.
 * RegisterSelected fills a queue of entries and then either detours through the group assign
 * dialog, whose completion is acted on when this menu is shown again, or starts at once. Each
 * queued player goes through code validation when settings require it, then registration,
 * game-state upload and minilog upload as a chain of callbacks. PlayerRegistrationDone then
 * dequeues the head and moves on. Hiding the menu resets phase and selection state, except while
 * the group dialog is open.
 */
using System;
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles registration of local player profiles, when the user (e.g. parent) registers from a platform that was used to play Grapho.
/// For example, if parent and child played pilot version, after documenting parent's consent, parent can register by logging in. 
/// This will trigger adoption of the unregistered players by the logged in user, enabling one player to be moved to a different platform.
/// </summary>
namespace QuateVia.playerregistration
{
    public class PlayerAdopter : BaseMenu
    {
        /// <summary>
        /// Tracks where the flow stands across the hide and show caused by switching to the group
        /// assign dialog and back.
        /// </summary>
        enum AdoptionPhase
        {
            AdoptablePlayerSelection,
            AssignGroups,
            GroupsAssigned
        }

        public AdoptablePlayerEntry adoptablePlayerPrefab;
        public RectTransform playersHolder;

        [SerializeField]
        private Button adoptButton;

        /// <summary>
        /// Set when any player registers successfully, so that OnHideMenu knows the player selector
        /// must be reloaded.
        /// </summary>
        private bool registered = false;
        /// <summary>
        /// False while the group dialog is open, so coming back keeps the existing rows and their
        /// ticks instead of rebuilding the list.
        /// </summary>
        private bool shouldRepopulate = true;
        /// <summary>
        /// Passed to the group dialog; it becomes false after the first completed assignment, so a
        /// later visit does not reselect the current group.
        /// </summary>
        private bool shouldSelectCurrentGroup = true;
        private AdoptionPhase adoptionPhase;
        /// <summary>
        /// Set by OpenPlayerAdopterIfRequired so the automatic prompt starts with every row ticked;
        /// it is reset at the end of each OnShowMenu, so other openings start unticked.
        /// </summary>
        public static bool PlayersSelectedByDefault = false;

        private List<AdoptablePlayerEntry> playerEntries = new List<AdoptablePlayerEntry>();
        /// <summary>
        /// Work queue of entries to register; its head is the player being processed, and it is
        /// removed only in PlayerRegistrationDone.
        /// </summary>
        private Queue<AdoptablePlayerEntry> selectedEntries = new Queue<AdoptablePlayerEntry>();
        /// <summary>
        /// The same list object is given to the group dialog as SelectedGroups and later passed to
        /// each registration call; it is cleared when the menu hides or when the dialog is skipped.
        /// </summary>
        private List<long> selectedGroupsForAdoptedPlayers = new List<long>();

        internal override void OnShowMenu()
        {
            // Back from the group dialog after it reported completion: the entries queued before
            // the switch are still there, because OnHideMenu returned early, so registration
            // continues with them.
            if (adoptionPhase == AdoptionPhase.GroupsAssigned)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Registering adopted players with following groups (+ default):");
                    selectedGroupsForAdoptedPlayers.PrintList(" , ");
                }
                StartAdoption();
            }
            else if (adoptionPhase == AdoptionPhase.AssignGroups)
            {
                // Back from the group dialog without its completion callback having run: return to
                // selection with the previous rows still shown.
                adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
            }
            
            // False when returning from the group dialog, so the rows built before the switch stay
            // as they were.
            if (shouldRepopulate)
            {
                adoptButton.interactable = false;
                Populate();

                if (playerEntries.Count > 4)
                {
                    // Adopting more than 4 users, menu will need to be longer
                    RectTransform rt = GetComponent<RectTransform>();
                    // Moves the bottom edge to 10 units above the parent's bottom and the top edge
                    // to 40 below its top, so more rows fit.
                    rt.offsetMin = new Vector2(rt.offsetMin.x, 10f);
                    rt.offsetMax = new Vector2(rt.offsetMax.x, -40f);
                }
            }

            // Reset the default only check
            PlayersSelectedByDefault = false;
        }

        internal override void OnHideMenu()
        {
            if (adoptionPhase == AdoptionPhase.AssignGroups)
            {
                // While adopting players we might move to player group assign menu,
                // adoption phase and visibility get lost if player group assign menu is triggered.
                return;
            }

            // Captured before the reset below clears registered.
            bool shouldReloadPlayerData = registered;

            registered = false;
            shouldRepopulate = true;
            shouldSelectCurrentGroup = true;
            adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
            selectedGroupsForAdoptedPlayers.Clear();
            // Also empties the selection queue, so an unfinished run does not carry over to the
            // next show.
            ClearEntries();

            // Eek eek, hack. Quit and resetup player selector
            if (shouldReloadPlayerData && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.PlayerSelector)
            {
                PlayerSelector.ForcePlayersReload();
                Ekapeli.EkapeliInstance.ActivateModule(SceneName.PlayerSelector, true);
            }
        }

        public void Close()
        {
            BackToPreviousMenu();
        }

        /// <summary>
        /// Rebuilds one row per adoptable player, sorts the rows, and sets the adopt button from
        /// the initial tick state.
        /// </summary>
        private void Populate()
        {
            adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
            ClearEntries();
            List<Player> players = GetUserPlayers();

            if (players != null)
            {
                for (int i = 0; i < players.Count; ++i)
                {
                    AdoptablePlayerEntry entry = Instantiate(adoptablePlayerPrefab);
                    entry.transform.SetParent(playersHolder, false);
                    entry.Player = players[i];                    
                    // Set before the listener is attached, so the initial value does not fire
                    // SelectionChanged; the call after the loop sets the button instead.
                    entry.toggle.isOn = PlayersSelectedByDefault;
                    // Clears listeners added at runtime so that SelectionChanged runs once per
                    // toggle change.
                    entry.toggle.onValueChanged.RemoveAllListeners();
                    entry.toggle.onValueChanged.AddListener(SelectionChanged);
                    playerEntries.Add(entry);
                }

                // Compare on last played timestamp
                playerEntries.Sort(delegate(AdoptablePlayerEntry a, AdoptablePlayerEntry b)
                                   {
                                       // When both players have a progress overview, they sort
                                       // oldest played first; when either lacks one, the names
                                       // decide.
                                       if (a.Player.progressOverview != null && b.Player.progressOverview != null)
                                       {
                                           return a.Player.progressOverview.lastPlayedTimeStamp.CompareTo(b.Player.progressOverview.lastPlayedTimeStamp);
                                       }
                                       else
                                       {
                                           return a.Player.playerName.CompareTo(b.Player.playerName);
                                       }
                                   }
                                  );
            }

            // Sets the adopt button to match the default tick state of the new rows.
            SelectionChanged(PlayersSelectedByDefault);
        }

        /// <summary>
        /// Turning a toggle on enables the button at once; turning one off keeps it enabled only
        /// while another row is still ticked. For example, unticking one of two ticked rows leaves
        /// it enabled, and unticking the last one disables it.
        /// </summary>
        private void SelectionChanged(bool selected)
        {
            if (selected)
            {
                adoptButton.interactable = true;
                return;
            }

            foreach (AdoptablePlayerEntry entry in playerEntries)
            {
                if (entry.toggle.isOn)
                {
                    adoptButton.interactable = true;
                    return;
                }
            }

            adoptButton.interactable = false;
        }

        private void ClearEntries()
        {
            // Emptied together with the rows, because queued entries refer to the rows destroyed
            // below.
            selectedEntries.Clear();

            for (int i = 0; i < playerEntries.Count; ++i)
            {
                Destroy(playerEntries[i].gameObject);
            }
            playerEntries.Clear();
        }

        /// <summary>
        /// Returns the local user's players that are unregistered and not in the archived group, in
        /// the local group's order. Returns null when the local group is missing or empty, which
        /// Populate treats as no rows.
        /// </summary>
        public List<Player> GetUserPlayers()
        {
            PlayerGroup allPlayers = null;
            allPlayers = User.LoadLocalUserPlayerGroup();
            PlayerGroup archive = PlayerGroup.LoadPlayerGroupByName(User.GetArchivedPlayerGroupName());
            
            if (allPlayers != null && allPlayers.count > 0)
            {
                List<Player> playersToRegister = new List<Player>();
                foreach (Player p in allPlayers.iterablePlayers)
                {
                    if (!p.IsRegistered)
                    {
                        if (archive != null && archive.ContainsPlayerID(p.playerID))
                        {
                            continue;
                        }
                        playersToRegister.Add(p);
                    }
                }
                return playersToRegister;
            }
            return null;
        }

        /// <summary>
        /// Queues the ticked rows in their sorted list order, so players register in that order;
        /// with nothing ticked it does nothing.
        /// </summary>
        public void RegisterSelected()
        {
            selectedEntries.Clear();
            for (int i = 0; i < playerEntries.Count; ++i)
            {
                AdoptablePlayerEntry ae = playerEntries[i];
                
                if (ae.toggle.isOn)
                {
                    selectedEntries.Enqueue(ae);
                }
            }

            if (selectedEntries.Count > 0)
            {
                // The group dialog opens only when the count exceeds two: three rights open it,
                // while two go straight to StartAdoption with an empty group list.
                if (UserHandler.Instance.CurrentUser.playerGroupRights.Count > 2)
                {
                    // Associate the special bundle only, don't show the menu if there's only < 2 rights
                    shouldRepopulate = false;
                    // Set before SwitchMenu hides this menu, so that OnHideMenu sees AssignGroups
                    // and keeps the queue and rows.
                    adoptionPhase = AdoptionPhase.AssignGroups;
                    MenuManager.Instance.SwitchMenu("PlayerGroupAssignDialog", delegate (GameObject dialogObj)
                    {
                        PlayerGroupAssignDialog dialog = dialogObj.GetComponent<PlayerGroupAssignDialog>();
                        dialog.DialogPurpose = PlayerGroupAssignDialog.GroupDialogType.NewPlayerGroupAssignment;
                        dialog.SelectedGroups = selectedGroupsForAdoptedPlayers;
                        dialog.ShowDefaultGroup = true;
                        dialog.ShouldSelectCurrentGroup = shouldSelectCurrentGroup;
                        // This callback only changes the phase; registration actually starts in
                        // OnShowMenu when this menu becomes visible again.
                        dialog.OnPlayerGroupsAssigned = delegate ()
                        {
                            adoptionPhase = AdoptionPhase.GroupsAssigned;
                            shouldSelectCurrentGroup = false;
                        };
                    });
                }
                else
                {
                    // Clear and pretend that none were selected
                    selectedGroupsForAdoptedPlayers.Clear();
                    StartAdoption();
                }
            }
        }

        /// <summary>
        /// The progress dialog stays up until PlayerRegistrationDone closes it, after the last
        /// player or when the connection is lost.
        /// </summary>
        private void StartAdoption()
        {
            ProgressDialogUI.ShowProgressDialog(Language.Get("registerLocalPlayersWait", "Servers"), true);

            RegisterNextQueued();
        }

        /// <summary>
        /// Works on the head of the queue without removing it; every callback path ends in
        /// PlayerRegistrationDone, which removes it. The code is validated first only when all four
        /// setting and user conditions hold; otherwise the player is registered directly with the
        /// chosen groups.
        /// </summary>
        private void RegisterNextQueued()
        {
            Player peekedPlayer = selectedEntries.Peek().Player;
            peekedPlayer.LoadLocalData();
            
            if (GameSettings.playerCreation.askPlayerResearchCode &&
                GameSettings.onlineSettings.useServers &&
                !UserHandler.Instance.CurrentUser.isLocal &&
                GameSettings.playerCreation.validatePlayerCode)
            {
                PlayerHandler.ValidateLocalPlayerCode(UserHandler.Instance.CurrentUser, peekedPlayer, peekedPlayer.ResearchCode, ValidationCallback);
            }
            else
            {
                PlayerHandler.RegisterLocalPlayer(peekedPlayer, peekedPlayer.playerID, peekedPlayer.ResearchCode, RegisterCallback, selectedGroupsForAdoptedPlayers);
            }
        }

        /// <summary>
        /// On success, stores the code returned by validation on the player and then registers. On
        /// failure, the player is skipped and the queue advances.
        /// </summary>
        private void ValidationCallback(bool result, Player player, string newResearchCode)
        {
            if (result)
            {
                string researchCode = player.ResearchCode;
                if (researchCode != newResearchCode)
                {
                    player.ResearchCode = newResearchCode;
                }
                
                PlayerHandler.RegisterLocalPlayer(player, player.playerID, researchCode, RegisterCallback, selectedGroupsForAdoptedPlayers);
            }
            else
            {
                Debug.LogWarning("Failed to validate research code " + player.ResearchCode + " for player " + player.playerName);
                PlayerRegistrationDone(player.playerID);
                return;
            }
        }

        /// <summary>
        /// On success, removes the player's row, saves the player locally and queues the game-state
        /// upload, which continues in PlayerDataSent. On failure, shows an error and advances the
        /// queue.
        /// </summary>
        private void RegisterCallback(GraphoStatusCode result, Player updatedPlayer, long oldPlayerID, long newPlayerID)
        {
            if (result == GraphoStatusCode.OK)
            {
                registered = true;

                Debug.Log("Local player " + oldPlayerID + " registered as " + newPlayerID);

                // Remove entry
                for (int i = 0; i < playerEntries.Count; ++i)
                {
                    AdoptablePlayerEntry ae = playerEntries[i];
                    // Matched on oldPlayerID, the ID the player had before registration.
                    if (ae.PlayerID == oldPlayerID)
                    {
                        playerEntries.RemoveAt(i);
                        Destroy(ae.gameObject);
                        break;
                    }
                }

                // Save to disk so that selection to start playing works without reboot
                updatedPlayer.LoadLocalData();
                
                // Update maxgraphopoints local, server/player info is queued below
                updatedPlayer.ChangeGraphoPointsCount(1);
                PlayerHandler.SavePlayerToDisk(updatedPlayer);
                PlayerDataSaver.Instance.SaveToDisk();
                
                GameServer.Instance.QueueNetworkCall(
                    delegate
                    {
                        GameServer.Instance.SetGameState(updatedPlayer, PlayerDataSent);
                    },
                    10
                ); 
            }
            else
            {
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerCreationFailed", "Servers") + oldPlayerID + ", " + result, null);
                PlayerRegistrationDone(oldPlayerID);
                return;
            }

        }

        /// <summary>
        /// Second upload step: on success, queues the minilog upload, which ends in MiniLogsSent;
        /// on failure, shows an error and advances the queue.
        /// </summary>
        private void PlayerDataSent(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
        {
            if (result == GraphoStatusCode.OK)
            {
                Debug.Log("Game state set for player " + player.playerID + ", sending minilogs");
                
                GameServer.Instance.QueueNetworkCall(
                    delegate
                    {
                        GameServer.Instance.SendMinilogs(player, MiniLogsSent);
                    },
                    10
                ); 
            }
            else
            {
                MenuManager.Instance.ShowErrorDialog("Error sending data", "Failed to send game data of player" + player.playerName + ", result code: " + result, null);
                PlayerRegistrationDone(player.playerID);
                return;
            }
        }

        /// <summary>
        /// Last step for one player. A minilog failure is shown, but the queue still advances
        /// because the player is already registered.
        /// </summary>
        private void MiniLogsSent(GraphoStatusCode result, User user, Player player)
        {
            if (result == GraphoStatusCode.OK)
            {
                Debug.Log("Minilogs sent for player " + player.playerID);
            }
            else
            {
                MenuManager.Instance.ShowErrorDialog("Error sending data", "Failed to send minilogs of player" + player.playerName + ", result code: " + result, null);
            }
            PlayerRegistrationDone(player.playerID);
        }

        /// <summary>
        /// Removes the finished head. It then either continues with the next queued player or, when
        /// the queue is empty or the server connection is gone, ends the run: the phase returns to
        /// selection, the button is recomputed from the remaining ticks, the list is rebuilt on the
        /// next show and the progress dialog closes.
        /// </summary>
        private void PlayerRegistrationDone(long playerID)
        {
            if (selectedEntries.Count > 0)
            {
                selectedEntries.Dequeue();
            }

            // A lost connection stops the run with the rest of the queue still in it; the next
            // RegisterSelected clears and refills it.
            if (selectedEntries.Count <= 0 || !GameServer.ConnectionAvailable)
            {
                shouldRepopulate = true;
                adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
                SelectionChanged(false);
                ProgressDialogUI.CloseProgressDialog();

                // Each successful registration removes its row, so an empty list means nothing is
                // left to adopt.
                if (playerEntries.Count <= 0)
                {
                    // No more players to adopt, quit
                    Close();
                }
            }
            else
            {
                // Register next
                RegisterNextQueued();
            }
        }

        /// <summary>
        /// Opens the adoption menu automatically the first time for each user ID, using a
        /// PlayerPrefs flag, or whenever the user currently has no players. It opens only when
        /// unregistered local players exist, and only then is the flag set, so a check that finds
        /// none is repeated next time.
        /// </summary>
        internal static void OpenPlayerAdopterIfRequired(int currentPlayerCount)
        {
            string key = "localPlayersChecked_" + UserHandler.Instance.CurrentUser.UserID;
            if (PlayerPrefs.GetInt(key, 0) == 0 || currentPlayerCount == 0)
            {
                // Not checked yet for this user
                if (HasUnregisteredPlayers())
                {
                    PlayerPrefs.SetInt(key, 1);
                    PlayersSelectedByDefault = true;
                    MenuManager.Instance.SwitchMenu("PlayerAdoption");
                }
            }
        }

        private static bool HasUnregisteredPlayers()
        {
            // Returns false when no local player group exists.
            PlayerGroup allPlayers = User.LoadLocalUserPlayerGroup();
            if (allPlayers != null)
            {
                return allPlayers.HasUnregisteredPlayers();
            }
            return false;
        }
    }
}
