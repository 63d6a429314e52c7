/*
 * Turns one batch's level and decorator containers into saved progress and back again. A new batch
 * runs Initialize, and its column range must be set before AddLevels and AddDecorators place pawns
 * through the creator's position randomizer. A saved batch is rebuilt by CreateFrom, which calls
 * Initialize itself. Clicks from both containers go through HandlePawnSelected to
 * LevelSelectedListeners until MarkFinished is called.
 */
using System.Collections.Generic;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// One stretch of the map screen (a range of columns): the level pawns to choose from and the
    /// decorations around them. The player picks one level of the batch; once it is finished
    /// only that pawn stays.
    /// </summary>
    public class MapLevelBatch : MonoBehaviour
    {
        public delegate void LevelSelectedHandler(MapPawn levelPawn, MapLevelBatch levelBatch);

        public event LevelSelectedHandler LevelSelectedListeners;

        public MapPawnContainer levels;
        public MapPawnContainer decorators;

        [System.NonSerialized]
        public int index;
        [System.NonSerialized]
        public int firstColumn;
        [System.NonSerialized]
        public int lastColumn;

        private MapLevelCreator creator;
        /// <summary>
        /// -1 means nothing is chosen. SelectedPawn gives null for it and for any index past the
        /// level pawns.
        /// </summary>
        private int selectedLevelPawnIndex = -1;
        private bool finished;

        public bool IsFinished
        {
            get { return finished; }
        }

        public MapPawn SelectedPawn
        {
            get
            {
                return selectedLevelPawnIndex >= 0 && selectedLevelPawnIndex < levels.Pawns.Count
                    ? levels.Pawns[selectedLevelPawnIndex] : null;
            }
        }

        public void Initialize(int batchIndex, MapLevelCreator levelCreator)
        {
            index = batchIndex;
            creator = levelCreator;
            // Both containers feed the same handler, so a decorator click also reaches
            // LevelSelectedListeners.
            levels.MapPawnSelectedListeners += HandlePawnSelected;
            decorators.MapPawnSelectedListeners += HandlePawnSelected;
        }

        /// <summary>
        /// Rebuilds the batch from its saved progress.
        /// </summary>
        public void CreateFrom(MapLevelProgress progress, MapLevelCreator levelCreator)
        {
            Initialize(progress.index, levelCreator);
            firstColumn = progress.areaFirstColumn;
            lastColumn = progress.areaLastColumn;
            finished = progress.IsFinished;
            levels.AddPawns(progress, levelCreator.grid);
            if (progress.decoratorPawns != null && progress.decoratorPawns.Length > 0)
            {
                // Decorators are saved in their own array. It is wrapped in a temporary progress
                // because AddPawns reads levelPawns.
                var decoratorProgress = new MapLevelProgress { levelPawns = progress.decoratorPawns };
                decorators.AddPawns(decoratorProgress, levelCreator.grid);
            }
            // A finished batch was saved with only its chosen pawn, so index 0 points at it. An
            // unfinished batch keeps its saved index, e.g. 2 for the third of three pawns.
            selectedLevelPawnIndex = finished && levels.Pawns.Count > 0 ? 0 : progress.selectedLevelPawnIndex;
        }

        private MapPositionRandomizer Randomizer
        {
            get
            {
                // The column range is written on every read, so each pawn added here is placed
                // between this batch's firstColumn and lastColumn. It needs Initialize first,
                // because creator is set there.
                MapPositionRandomizer randomizer = creator.positionRandomizer;
                randomizer.firstColumn = firstColumn;
                randomizer.lastColumn = lastColumn;
                return randomizer;
            }
        }

        public void AddLevels(IList<GameLevel> gameLevels)
        {
            foreach (GameLevel level in gameLevels)
            {
                levels.AddPawn(level, Randomizer);
            }
        }

        /// <summary>
        /// Adds pawns by ID (shops, the sticker book).
        /// </summary>
        public void AddLevels(string[] pawnIDs)
        {
            foreach (string id in pawnIDs)
            {
                levels.AddPawn(id, Randomizer);
            }
        }

        public void AddDecorators(int count)
        {
            // With no factories or no ids nothing is added. Otherwise the whole id list is passed
            // to AddRandomPawn once for each of the count pawns.
            if (decorators.factories == null || decorators.factories.Length == 0) { return; }
            List<string> ids = decorators.GetIds();
            if (ids.Count == 0) { return; }
            for (int i = 0; i < count; i++)
            {
                decorators.AddRandomPawn(ids, Randomizer);
            }
        }

        /// <summary>
        /// The batch's level is done: only the chosen pawn stays.
        /// </summary>
        public void MarkFinished()
        {
            // Setting finished first makes HandlePawnSelected ignore later clicks. If nothing was
            // selected, SelectedPawn is null and every level pawn is hidden.
            finished = true;
            MapPawn selected = SelectedPawn;
            foreach (MapPawn pawn in levels.Pawns)
            {
                if (pawn != selected) { pawn.gameObject.SetActive(false); }
            }
        }

        private void HandlePawnSelected(MapPawn pawn)
        {
            if (finished) { return; }
            // The index is looked up among level pawns only. A decorator gives -1, and a level
            // pawn that is not a MapLevelPawn leaves the selection unchanged, but both are still
            // forwarded.
            int pawnIndex = levels.Pawns.IndexOf(pawn);
            if (pawnIndex >= 0 && pawn is MapLevelPawn)
            {
                selectedLevelPawnIndex = pawnIndex;
            }
            if (LevelSelectedListeners != null)
            {
                LevelSelectedListeners(pawn, this);
            }
        }

        public MapLevelProgress GetProgress()
        {
            var progress = new MapLevelProgress();
            progress.index = index;
            progress.areaFirstColumn = firstColumn;
            progress.areaLastColumn = lastColumn;
            progress.IsFinished = finished;
            progress.selectedLevelPawnIndex = selectedLevelPawnIndex;
            progress.levelPawns = PawnData(levels.Pawns, false);
            progress.decoratorPawns = PawnData(decorators.Pawns, true);
            // Once finished, only the chosen pawn's data stays and its index becomes 0, which
            // CreateFrom relies on. For example, index 1 of three pawns becomes a one-item array
            // with index 0.
            if (finished && selectedLevelPawnIndex >= 0 && selectedLevelPawnIndex < progress.levelPawns.Length)
            {
                progress.levelPawns = new[] { progress.levelPawns[selectedLevelPawnIndex] };
                progress.selectedLevelPawnIndex = 0;
            }
            return progress;
        }

        /// <summary>
        /// Saved data of the pawns; onlySaved leaves out pawns that are not to be saved (level
        /// pawns keep them all so the selected index stays right).
        /// </summary>
        private static MapLevelProgress.Pawn[] PawnData(List<MapPawn> pawns, bool onlySaved)
        {
            var data = new List<MapLevelProgress.Pawn>();
            foreach (MapPawn pawn in pawns)
            {
                if (pawn != null && (!onlySaved || pawn.ShouldSave))
                {
                    data.Add(pawn.GetProgressData());
                }
            }
            return data.ToArray();
        }
    }
}
