/*
 * Edits an ordered list of level names and writes it to the progress of several players at once.
 * Add, remove and reorder change LevelQueue and set IsDirty, and PopulateList rebuilds the visible
 * rows after each change. ApplyChanges stores a copy of the list as each selected player's level
 * queue setting, saves it locally and queues a server send. The static EnsurePlayerDataIsLoaded
 * loads player data from the server first and counts completions in shared static fields.
 */
using QuateVia.connection;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class EditLevelQueueMenu : BaseMenu
    {
        [Header("Edit Level Queue Menu")]
        [SerializeField]
        private GameObject queueItemModel;

        [SerializeField]
        private RectTransform queueContents;

        [SerializeField]
        private Transform addLevelButton;

        [Space]
        [SerializeField]
        private LevelIconCollection levelIcons;
        [SerializeField]
        private Sprite missingLevelIconSprite;
        [SerializeField]
        private Sprite demoLevelIconSprite;

        public List<Player> SelectedPlayers { get; set; }
        public List<string> LevelQueue { get; set; }
        public bool IsDirty { get; set; }

        private void PopulateList(bool scrollToBottom = true)
        {
            // Destroy old entries
            for (int i = queueContents.childCount - 2; i > 0; i--)
            {
                // The loop walks from the second-to-last child down to index 1, so the first child
                // and the last child survive; after an earlier call, the last child is the add
                // button. With 5 children, indices 3, 2 and 1 are destroyed. DestroyImmediate
                // removes them now, before new rows are added in this same call.
                DestroyImmediate(queueContents.GetChild(i).gameObject);
            }

            if (LevelQueue != null && LevelQueue.Count > 0)
            {
                // The model is switched on so its clones start active, and it is switched off
                // again after the loop.
                queueItemModel.SetActive(true);

                for (int i = 0; i < LevelQueue.Count; i++)
                {
                    var levelName = LevelQueue[i];
                    var level = GameLevels.Instance.GetLevel(levelName, true);
                    if (level == null)
                    {
                        // Names with no matching level are dropped from LevelQueue itself. i--
                        // makes the next pass re-read the entry that moved into this index.
                        LevelQueue.RemoveAt(i--);
                        continue;
                    }

                    var entry = Instantiate(queueItemModel, queueContents);
                    var levelUIEntry = entry.GetComponent<LevelQueueUIEntry>();
                    // Rows are numbered from 1 with a dimmed, bold number; for example, index 0
                    // shows as "1. Stream : Name".
                    levelUIEntry.levelName.text = $"<alpha=#80><b>{i + 1}.</b><alpha=#ff> {level.StreamName} : {level.VisibleName}";
                    levelUIEntry.levelIcon.sprite = level.GetLevelPicture(levelIcons, missingLevelIconSprite, demoLevelIconSprite) ;

                    // A per-row copy is needed because a for loop's variable is shared by all
                    // closures. Capturing i would make every button act on its final value.
                    int levelIndex = i;
                    // Disabling up on the first row and down on the last keeps ReorderLevel's
                    // index plus offset inside the list.
                    levelUIEntry.upButton.interactable = i > 0;
                    levelUIEntry.downButton.interactable = i < LevelQueue.Count - 1;
                    levelUIEntry.upButton.onClick.AddListener(() => ReorderLevel(levelIndex, -1));
                    levelUIEntry.downButton.onClick.AddListener(() => ReorderLevel(levelIndex, 1));
                    levelUIEntry.removeButton.onClick.AddListener(() => RemoveLevel(levelIndex));
                }
            }
            queueItemModel.SetActive(false);

            // Move add button back to the end
            addLevelButton.SetAsLastSibling();

            // The scroll is deferred to the next frame through EventScheduler. A normalized
            // vertical position of 0 is the bottom of the ScrollRect, where appended rows sit.
            if (scrollToBottom)
            {
                EventScheduler.Instance.ScheduleNextFrame(() =>
                {
                    queueContents.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 0;
                });
            }
        }

        internal override void OnShowMenu()
        {
            PopulateList();
        }

        public void AddLevelToQueue()
        {
            MenuManager.Instance.SwitchMenu("LevelPickerMenu", (menu) =>
            {
                var lpm = menu.GetComponent<LevelPickerMenu>();
                lpm.OnLevelSelected = OnLevelSelected;
            });
        }

        private void OnLevelSelected(GameLevel level)
        {
            IsDirty = true;
            if (LevelQueue == null)
            {
                LevelQueue = new List<string>();
            }
            // Stores the level's FullName, the key PopulateList later passes to GetLevel, then
            // scrolls to the new last row.
            LevelQueue.Add(level.FullName);
            PopulateList();
        }

        private void RemoveLevel(int index)
        {
            IsDirty = true;
            LevelQueue.RemoveAt(index);
            PopulateList(false);
        }

        private void ReorderLevel(int index, int offset)
        {
            IsDirty = true;
            // Swaps the entry with its neighbour: with [A, B, C], ReorderLevel(2, -1) yields [A,
            // C, B].
            var previousLevel = LevelQueue[index + offset];
            LevelQueue[index + offset] = LevelQueue[index];
            LevelQueue[index] = previousLevel;
            PopulateList(false);
        }

        public void ApplyChanges()
        {
            if (!IsDirty)
            {
                BackToPreviousMenu();
                return;
            }

            // SelectedPlayers must be non-null here, or the foreach throws.
            foreach (var player in SelectedPlayers)
            {
                if (player.progress == null)
                {
                    Debug.LogWarning("Player progress should be loaded at this point! Player " + player.playerName + " / " + player.playerID);
                    continue;
                }

                if (LevelQueue == null || LevelQueue.Count <= 0)
                {
                    // An empty queue removes the setting instead of storing an empty list.
                    // Otherwise a new list is stored, so later edits to LevelQueue do not change
                    // what the player holds.
                    player.progress.RemoveSetting(ProgressID.levelQueue, DataChangeImportance.DoesNotTriggerSaveToServer);
                }
                else
                {
                    player.progress.SetSetting(ProgressID.levelQueue, new List<string>(LevelQueue), DataChangeImportance.DoesNotTriggerSaveToServer);
                }
                player.ChangeGraphoPointsCount(1);
                PlayerHandler.SavePlayerToDisk(player);
                PlayerDataSaver.Instance.SaveToDisk();

                // The server send is queued only when servers are enabled and a connection is
                // available, and its result is reported to PlayerDataSent.
                if (GameSettings.onlineSettings.useServers && GameServer.ConnectionAvailable)
                {
                    GameServer.Instance.QueueNetworkCall(() =>
                    {
                        GameServer.Instance.SetGameState(player, PlayerDataSent, false);
                    }, 10d);
                }
            }

            Debug.Log("Updated level queue for " + SelectedPlayers.Count + " players.");
            BackToPreviousMenu();
        }

        internal override void OnLeavingMenus()
        {
            base.OnLeavingMenus();
            LevelQueue = null;
            SelectedPlayers = null;
        }

        /// <summary>
        /// These counters are shared by all calls of EnsurePlayerDataIsLoaded and reset at the
        /// start of each. PlayerDataLoaded compares playersLoaded with the list length to detect
        /// completion.
        /// </summary>
        private static int playersLoaded = 0;
        private static int playersWithErrors = 0;

        public static void EnsurePlayerDataIsLoaded(List<Player> players, BoolDelegate finishedCallback)
        {
            playersLoaded = playersWithErrors = 0;
            ProgressDialogUI.ShowProgressDialog(Language.Get("loadingPlayers", "Servers"));
            foreach (var player in players)
            {
                PlayerHandler.LoadGameStateFromServer(player, null, (success) =>
                {
                    // Each load result is passed through Loom.QueueOnMainThread, so the counters
                    // and dialogs are updated from the main thread.
                    Loom.QueueOnMainThread(() =>
                    {
                        PlayerDataLoaded(players, player, success, finishedCallback);
                    });
                });
            }
        }

        private static void PlayerDataLoaded(List<Player> players, Player loadedPlayer, bool success, BoolDelegate finishedCallback)
        {
            playersLoaded++;
            if (!success)
            {
                playersWithErrors++;
                Debug.LogError(" - failed to load player data for " + loadedPlayer.playerName + "/" + loadedPlayer.playerID);
            }

            // The callback fires once the last player reports, with true only if none failed; for
            // example, 3 players with one failure gives false.
            if (playersLoaded >= players.Count)
            {
                ProgressDialogUI.CloseProgressDialog();
                if (finishedCallback != null)
                {
                    finishedCallback(playersWithErrors == 0);
                }
            }
        }

        private static void PlayerDataSent(GraphoStatusCode result, Player player,
            int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints,
            int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
        {
            // Only failures are logged, with the local and server version, timestamp and point
            // values side by side.
            if (result != GraphoStatusCode.OK)
            {
                Debug.LogWarning(" - Failed attempt to send data for " + player.playerName + "/" + player.playerID +
                                 ":\nlocal ver:" + localDataVersion + ", local ts:" + localDataTimeStamp +
                                 ", local points:" + localGraphoPoints +
                                 ", server ver: " + serverDataVersion + ", server ts: " + serverDataTimeStamp +
                                 ", server points:" + serverGraphopoints);
                Debug.LogError("Failed to send player data after level queue edit! Result: " + result);
            }
        }
    }
}
