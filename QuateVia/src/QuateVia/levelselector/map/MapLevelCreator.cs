/*
 * Builds and keeps the list of level batches that make up the map, either rebuilt from saved
 * progress or appended one at a time. Each new batch gets the next index and a ten-column span
 * right after the previous one. It is then filled with shuffled game levels, optional sticker book
 * and shop pawns, and random decorators. Selection events from every batch are relayed through one
 * event on this component. Shop ids come from a static shuffled queue that lasts until
 * ResetShopQueue clears it, and GetProgress returns one entry per batch in the order LoadLevels
 * reads them back.
 */
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using System.Linq;

using Prime31.GoKitLite;

using System.Collections.Generic;

using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class MapLevelCreator : MonoBehaviour
    {
        // Creates a number of empty columns in the beginning of the level map that are used for the player character
        // and place holder level
        private const int COLUMNS_TO_FIRST_LEVEL = 2;

        /// <summary>
        /// Width of each batch in columns: the first batch spans columns 2 to 11, the next 12 to
        /// 21, and so on.
        /// </summary>
        private const int COLUMNS_PER_LEVEL_BATCH = 10;

        public MapLevelBatch mapLevelBatchPrefab;

        public MapScreenGrid grid;
        public MapPositionRandomizer positionRandomizer;

        public MapPawnFactory shopPawnFactory;

        /// <summary>
        /// Static, so the queue and its remaining count are shared by every MapLevelCreator until
        /// ResetShopQueue sets the queue to null.
        /// </summary>
        private static List<string> shopPawnQueue;
        /// <summary>
        /// Number of queue entries not yet handed out in the current round; GetNextShop counts it
        /// down.
        /// </summary>
        private static int shopsLeft;

        [System.NonSerialized]
        public List<MapLevelBatch> levelBatches = new List<MapLevelBatch>();

        public event MapLevelBatch.LevelSelectedHandler LevelSelectedListeners;

        /// <summary>
        /// Builds a new list on each read, with the level pawns of every batch in batch order.
        /// </summary>
        public IList<MapPawn> AllLevelPawns {
            get {
                var allPawns = new List<MapPawn>();
                foreach (var batch in levelBatches) {
                    allPawns.AddRange(batch.levels.Pawns);
                }
                return allPawns;
            }
        }

        public IList<MapPawn> AllDecoratorPawns {
            get {
                var allPawns = new List<MapPawn>();
                foreach (var batch in levelBatches) {
                    allPawns.AddRange(batch.decorators.Pawns);
                }
                return allPawns;
            }
        }

        public IList<MapPawn> GetAllPawns() {
            var allPawns = new List<MapPawn>();
            allPawns.AddRange(AllLevelPawns);
            allPawns.AddRange(AllDecoratorPawns);
            return allPawns;
        }

        public MapLevelBatch LastLevel {
            get {
                return levelBatches.Count > 0 ? levelBatches[levelBatches.Count - 1] : null;
            }
        }

        /// <summary>
        /// Relays a batch's selection to this component's listeners; the null check covers the case
        /// where nothing has subscribed.
        /// </summary>
        void HandleLevelSelected(MapPawn levelPawn, MapLevelBatch levelBatch) {
            if (LevelSelectedListeners != null) {
                LevelSelectedListeners(levelPawn, levelBatch);
            }
        }

        /// <summary>
        /// Replaces the batch list with one batch per saved entry, in saved order, each
        /// instantiated from the prefab and subscribed to the relay.
        /// </summary>
        public void LoadLevels(List<MapLevelProgress> history) {
            levelBatches = new List<MapLevelBatch>(history.Count);
            foreach (var savedLevel in history) {
                var batch = Instantiate(mapLevelBatchPrefab);
                batch.CreateFrom(savedLevel, this);
                batch.LevelSelectedListeners += HandleLevelSelected;
                levelBatches.Add(batch);
            }
        }

        public MapLevelBatch AddNewLevel(IList<GameLevel> gameLevels) {
            var index = levelBatches.Count > 0 ? LastLevel.index + 1 : 0;

            var levelBatch = Instantiate(mapLevelBatchPrefab);
            levelBatch.Initialize(index, this);
            levelBatch.LevelSelectedListeners += HandleLevelSelected;
            // Columns continue right after the previous batch; the first batch starts at
            // COLUMNS_TO_FIRST_LEVEL.
            levelBatch.firstColumn = levelBatches.Count > 0 ? LastLevel.lastColumn + 1 : COLUMNS_TO_FIRST_LEVEL;
            levelBatch.lastColumn = levelBatch.firstColumn + COLUMNS_PER_LEVEL_BATCH - 1;
            levelBatches.Add(levelBatch);

            // Sticker book, shop and shop-progress steps run only when at least one game level was
            // given; decorators are added in every case.
            if(gameLevels != null && gameLevels.Count>0) {
                gameLevels.Shuffle();
                levelBatch.AddLevels(gameLevels);

                var player = PlayerHandler.CurrentPlayer;
                var playedLevels = player.playedLevels.GetTimesPassed();

                // With an extra-activity time limit set, the sticker book and a shop are added
                // together whenever the session reports extras available, and the played-count
                // schedule below is skipped.
                if (GameSettings.researchSettings.limitExtraActivitySeconds > 0f)
                {
                    if(PlayerHandler.CurrentPlayerSessionTimes.extrasAvailable)
                    {
                        levelBatch.AddLevels(new string[] { "StickerBook Pawn" });
                        string nextShop = GetNextShop();
                        levelBatch.AddLevels(new string[] { nextShop });
                    }
                }
                else
                {
                    // Without the limit, the sticker book appears when the passed count is 1, 4, 7
                    // and so on, leaving a remainder of 1 when divided by 3.
                    if (playedLevels % 3 == 1 && GameSettings.rewardSettings.useStickerBook)
                    {
                        levelBatch.AddLevels(new string[] { "StickerBook Pawn" });
                    }

                    if (GameSettings.shopSettings.shopSystem != GameConstants.ShopSystem.None)
                    {
                        int nextShopLevel = player.progress.GetSetting(ProgressID.levelsPlayedBeforeShowingNextShopScreen, 0);

                        // A stored threshold four or more above the passed count is reset to 0, so
                        // the shop becomes due now; e.g. stored 9 with 5 passed resets, stored 8
                        // with 5 passed does not.
                        if (nextShopLevel >= playedLevels + 4)
                        {
                            // level number is corrected

                            player.progress.SetSetting(ProgressID.levelsPlayedBeforeShowingNextShopScreen, 0,
                                DataChangeImportance.DoesNotTriggerSaveToServer);
                            nextShopLevel = 0;
                        }

                        // When due, a new threshold is stored: 1 when nothing has been passed,
                        // otherwise the passed count plus a RandInt(2, 4) step. No shop is added
                        // at 0 passed, so for a fresh player the first shop comes at 1 passed.
                        if (playedLevels >= nextShopLevel)
                        {
                            // next shop will be dynamically calculated after x amount of levels played again
                            if (playedLevels == 0)
                            {
                                nextShopLevel = 1;
                            }
                            else
                            {
                                nextShopLevel = playedLevels + RandRange.RandInt(2, 4);
                            }
                            player.progress.SetSetting(ProgressID.levelsPlayedBeforeShowingNextShopScreen, nextShopLevel,
                                DataChangeImportance.DoesNotTriggerSaveToServer);

                            if (playedLevels > 0)
                            {
                                var shopPawnId = GetNextShop();
                                levelBatch.AddLevels(new string[] { shopPawnId });
                            }
                        }

                        // also update shop progress
                        if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.Dynamic)
                        {
                            // Scans every level pawn of the batch, including a shop pawn added
                            // just above, and advances the named inventory once for each shop pawn
                            // that has an inventory prefab.
                            for (var levelIndex = 0; levelIndex < levelBatch.levels.Pawns.Count; ++levelIndex)
                            {
                                var pawn = levelBatch.levels.Pawns[levelIndex];
                                var shopPawn = pawn as MapShopPawn;
                                if (shopPawn != null)
                                {
                                    if (shopPawn.shopInventoryPrefab != null)
                                    {
                                        var shopInventoryName = shopPawn.shopInventoryPrefab.name;
                                        ShopInventory.AdvanceShopProgress(shopInventoryName);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The decorator count is drawn from RandInt(8, 13).
            var decorators = RandRange.RandInt(8, 13);
            levelBatch.AddDecorators(decorators);

            return levelBatch;
        }
        /// <summary>
        /// Makes the next GetNextShop call rebuild the queue from the shop factory.
        /// </summary>
        public static void ResetShopQueue() {
            shopPawnQueue = null;
        }

        /// <summary>
        /// Hands out shop ids in shuffled rounds: the queue is filled once, reshuffled when a round
        /// is used up, and read from the end toward the front, so each id comes once per round.
        /// With three ids a round returns positions 2, 1, then 0 before reshuffling.
        /// </summary>
        private string GetNextShop()
        {
            if (shopPawnQueue == null)
            {
                shopPawnQueue = shopPawnFactory.GetIds();
                shopsLeft = 0;
                // shoe shop is available but should never be accessed
                shopPawnQueue.Remove("Shop Pawn - Shoes");
            }

            if (shopsLeft <= 0)
            {
                shopPawnQueue.Shuffle();
                shopsLeft = shopPawnQueue.Count;
            }

            shopsLeft--;
            return shopPawnQueue[shopsLeft];
        }

        public List<MapLevelProgress> GetProgress() {
            var progress = new List<MapLevelProgress>(levelBatches.Count);
            for (int i = 0; i < levelBatches.Count; ++i) {
                progress.Add(levelBatches[i].GetProgress());
            }

            return progress;
        }
    }
}
