using QuateVia.ingame;

namespace QuateVia.player
{
    /// <summary>
    /// The level the player finished last and how it ended, kept until the level selector has
    /// used it.
    /// </summary>
    public class LastFinishedLevelInfo
    {
        public readonly string levelName;
        public readonly LevelResult result;

        public LastFinishedLevelInfo(string levelName, LevelResult result)
        {
            this.levelName = levelName;
            this.result = result;
        }
    }
}
