using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// The older map level selector: the map grows batch by batch to the right; in each batch the
    /// player picks one level pawn (or a shop, the sticker book). The batches are saved in the
    /// player's progress (mapScreenProgress), and a batch whose level was played is finished and
    /// a new one added.
    /// </summary>
    public class MapScreen : BaseLevelSelector
    {
        public MapLevelCreator levelCreator;

        private static MapScreen _instance;

        public static MapScreen Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A card to be used as soon as the map is shown (set by the inventory, used by the adventure
        /// map after loading).
        /// </summary>
        public static Card UseCardQueue { get; set; }

        /// <summary>
        /// Forgets what belonged to the previous player.
        /// </summary>
        public static void PlayerChanged()
        {
            UseCardQueue = null;
            MapLevelCreator.ResetShopQueue();
        }

        private void Awake()
        {
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) { _instance = null; }
        }

        protected override void Start()
        {
            base.Start();
            if (levelCreator == null) { return; }

            levelCreator.LevelSelectedListeners += HandleLevelSelected;
            levelCreator.LoadLevels(LoadHistory(PlayerHandler.CurrentPlayer));

            MapLevelBatch last = levelCreator.LastLevel;
            // Only its own level is taken: one started from the adventure map is left for the map.
            var finishedLevel = GameHandler.Instance != null ? GameHandler.Instance.LastFinishedLevel : null;
            if (last != null && finishedLevel != null && !last.IsFinished)
            {
                var selected = last.SelectedPawn as MapLevelPawn;
                if (selected != null && selected.gameLevel.FullName == finishedLevel.levelName)
                {
                    GameHandler.Instance.UseLastFinishedLevelInfo();
                    last.MarkFinished();
                }
            }
            if (levelCreator.LastLevel == null || levelCreator.LastLevel.IsFinished)
            {
                levelCreator.AddNewLevel(FindNextPlayLevels(3));
            }
            Save();
        }

        /// <summary>
        /// The batches saved for the player.
        /// </summary>
        public static List<MapLevelProgress> LoadHistory(Player player)
        {
            return player.progress.GetSetting<List<MapLevelProgress>>(ProgressID.mapScreenProgress, null) ?? new List<MapLevelProgress>();
        }

        public void Save()
        {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.mapScreenProgress, levelCreator.GetProgress(), DataChangeImportance.Normal);
        }

        private void HandleLevelSelected(MapPawn pawn, MapLevelBatch batch)
        {
            Save();
            pawn.Activate();
        }

        /// <summary>
        /// Replaces the batch that the player has not played yet with the levels that the chooser
        /// gives now (a change of the player's settings).
        /// </summary>
        internal override void RecreateNextPlayLevels(bool forceRecreate = false)
        {
            MapLevelBatch last = levelCreator != null ? levelCreator.LastLevel : null;
            if (last == null || last.IsFinished) { return; }
            levelCreator.levelBatches.Remove(last);
            Destroy(last.gameObject);
            levelCreator.AddNewLevel(FindNextPlayLevels(3));
            Save();
        }

        public override bool ExitModule()
        {
            if (levelCreator != null) { Save(); }
            return base.ExitModule();
        }
    }
}
