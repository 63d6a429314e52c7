/*
 * Creates map pawns for levels, both when rebuilding a saved batch and when asked for a single
 * level or level name. Saved pawn ids are looked up among the game's levels. A match becomes a
 * level pawn on its own deep copy, and a Generic level is given the saved module. Other ids go to
 * the id-based CreatePawn overload. A finished batch recreates only its selected pawn, hidden and
 * unclickable.
 */
using UnityEngine;
using QuateVia.levels;
using QuateVia.ingame;
using QuateVia.ingame.lettertracing;

using System.Collections.Generic;
namespace QuateVia.levelselector.map
{
    public class MapLevelPawnFactory : MapPawnFactory
    {
        [SerializeField]
        private Sprite defaultLevelIcon;

        public override List<MapPawn> CreatePawns(MapLevelProgress level, MapScreenGrid grid,
            GameEventListener<game.MouseClickedEvent> clickHandler)
        {
            var pawns = new List<MapPawn>();

            MapLevelProgress.Pawn[] pawnDatas;
            // A finished batch with a valid selection keeps only the chosen pawn; otherwise every
            // saved level pawn is recreated.
            if (level.IsFinished && level.SelectedLevelPawn.HasValue)
            {
                pawnDatas = new[] { level.SelectedLevelPawn.Value };
            }
            else
            {
                pawnDatas = level.levelPawns;
            }

            foreach (MapLevelProgress.Pawn pawnData in pawnDatas)
            {
                MapPawn pawn = null;
                GameLevel pawnLevel = GameLevels.Instance.GetLevel(pawnData.id, false);
                if (pawnLevel != null)
                {
                    // Copied so applying the saved module below changes only this pawn's level,
                    // not the shared one held by GameLevels.
                    pawnLevel = pawnLevel.DeepCopy();
                    if (pawnLevel.settings.moduleSettings.gameModule == IngameModule.Generic)
                    {
                        pawnLevel.settings.SetBaseSettings(pawnData.module);
                    }
                    pawn = CreatePawn(pawnLevel, grid, new MapScreenGrid.Coordinate(pawnData.row, pawnData.column), clickHandler);
                }
                else
                {
                    // Ids that match no level go to the overload taking an id and a grid position.
                    pawn = CreatePawn(pawnData.id, grid, new MapScreenGrid.Coordinate(pawnData.row, pawnData.column), clickHandler);
                }

                // Pawns that could not be created are dropped, so the result can hold fewer pawns
                // than the saved data.
                if (pawn != null)
                {
                    if (level.IsFinished)
                    {
                        pawn.gameObject.SetActive(false);
                        pawn.gameObject.SetClickable(false);
                    }

                    pawns.Add(pawn);
                }
            }

            return pawns;
        }

        /// <summary>
        /// The ids this factory makes pawns of: the full names of the game's levels.
        /// </summary>
        public override List<string> GetIds()
        {
            var ids = new List<string>();
            foreach (GameLevel level in GameLevels.Instance.AllLevels) { ids.Add(level.FullName); }
            return ids;
        }

        public override MapPawn CreatePawn<T>(T id)
        {
            // Types are compared exactly, so any other type, including one derived from GameLevel,
            // yields null.
            if (id.GetType() == typeof(string)) { return CreateLevelPawn(id as string); }
            if (id.GetType() == typeof(GameLevel)) { return CreateLevelPawn(id as GameLevel); }

            return null;
        }

        private MapPawn CreateLevelPawn(GameLevel level)
        {
            // The first sprite is the pawn's picture and a second one, if present, becomes an
            // overlay. With no sprites the default icon is used, and with no default icon no pawn
            // is made.
            Sprite[] levelSprites = level.GetLevelPicture(MapScreen.Instance.levelIcons);
            if (levelSprites == null)
            {
                if (defaultLevelIcon == null) { return null; }

                levelSprites = new[] { defaultLevelIcon };
            }

            var pawn = Instantiate(pawnPrefab) as MapLevelPawn;
            pawn.name = level.FullName;
            pawn.gameLevel = level;
            pawn.Picture = levelSprites[0];

            if (levelSprites.Length > 1) {

                var overlayIcon = new GameObject("OverlayIcon");
                var spriteRenderer = overlayIcon.AddComponent<SpriteRenderer>();
                spriteRenderer.sprite = levelSprites[1];
                spriteRenderer.sortingLayerName = "Items";
                overlayIcon.transform.SetParent(pawn.gameObject.transform, false);
                // Child of the pawn at its origin, offset only along z and drawn on the Items
                // sorting layer.
                overlayIcon.transform.localPosition = new Vector3(0f, 0f, -0.45f);
            }

            return pawn;
        }

        private MapPawn CreateLevelPawn(string ekapeliLevelName)
        {
            // Unknown names give null; known levels are deep-copied so the pawn does not share the
            // stored level.
            var level = GameLevels.Instance.GetLevel(ekapeliLevelName, false);
            if (level != null) {
                return CreateLevelPawn(level.DeepCopy());
            } else {
                return null;
            }
        }

    }
}
