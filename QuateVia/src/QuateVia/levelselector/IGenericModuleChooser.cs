/*
 * Picks generic modules for one level or for many; the optional System.Random may be left null.
 */
using QuateVia.levels;
using System;
using System.Collections.Generic;

namespace QuateVia.levelselector {
    public interface IGenericModuleChooser {
        void ChooseGenericModules(List<GameLevel> availableLevels, Random random = null);
        void ChooseGenericModule(GameLevel level, Random random = null);
    }
}// namespace
