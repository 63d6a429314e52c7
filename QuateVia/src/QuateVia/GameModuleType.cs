using QuateVia.ingame;

namespace QuateVia
{
    /// <summary>
    /// The module types of a level under the name the game controller uses; they are the
    /// IngameModule values (a level's moduleSettings.gameModule).
    /// </summary>
    public static class GameModuleType
    {
        /// <summary>
        /// A level whose module is chosen when it is started.
        /// </summary>
        public const IngameModule Generic = IngameModule.Generic;
    }
}
