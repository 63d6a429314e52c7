/*
 * Map pawn for a playable level: activating it logs the level's name and starts that level, and
 * its saved data adds the level's game module to the base pawn data so the module can be restored.
 */
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.game;

namespace QuateVia.levelselector.map
{
    public class MapLevelPawn : MapSpritePawn
    {
        public GameLevel gameLevel;

        public override void Activate()
        {
            ErrorLog.LogInfo("Starting level " + gameLevel.FullName);
            ingame.GameHandler.Instance.StartLevel(gameLevel);
        }

        #region ICustomSerializable
        public override MapLevelProgress.Pawn GetProgressData()
        {
            MapLevelProgress.Pawn pawn = base.GetProgressData();
            pawn.module = gameLevel.settings.moduleSettings.gameModule;
            return pawn;
        }
        #endregion
    }
}
