using QuateVia.adaptation;
using QuateVia.levelselector;
using QuateVia.levels;
using System.Collections.Generic;

namespace QuateVia.levelchooser {
    /*
     * Interface that has to be implemented by all the different concrete level choosers
     */

    public interface LevelChooser {
        /*
         * This returns the list of free availabe levels, typically used when returning
         * from map screen. May return null.
         */
        List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels = null);

        /*
         *This is called when a new levelChooser is created by level Selector because the levelSets are changed
         */
        void OnLevelSetChanged();

        /*
         * This provides the maximum type that the level chooser can provide for the player to play
         */
        bool CanRead(ContentType content);

        /*
         * This answers if the level chooser can skip a level that has received too many tries before finishing it
         */
        bool CanSkipLevelsAfterTries();

        /*
         * This answers if the level chooser can provide alternative levels during playing time (last level is done)
         */
        bool NeedToAlwaysHaveLevels();
    }
} // namespace QuateVia
