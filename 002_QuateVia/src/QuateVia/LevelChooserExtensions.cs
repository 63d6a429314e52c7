using System.Collections.Generic;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.levelselector;

namespace QuateVia
{
    /// <summary>
    /// Lets callers ask for levels without a restriction list.
    /// </summary>
    public static class LevelChooserExtensions
    {
        public static List<GameLevel> FindNextPlayLevels(this LevelChooser chooser, int preferredCount, IGenericModuleChooser genericModuleChooser)
        {
            return chooser.FindNextPlayLevels(preferredCount, genericModuleChooser, null);
        }
    }
}
