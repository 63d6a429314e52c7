using System.Collections.Generic;
using QuateVia.levels;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Reads through all levels like ReadAllLevelChooser, but a support level (extra practice)
    /// is only played when the level before it in its stream was failed, unless
    /// ForceAllSupportLevels makes every support level part of the way.
    /// </summary>
    public class SwissGermanLevelChooser : ReadAllLevelChooser {
        public bool ForceAllSupportLevels;

        protected override List<GameLevel> MainLevels() {
            List<GameLevel> levels = base.MainLevels();
            if (ForceAllSupportLevels) {
                return levels;
            }
            List<GameLevel> kept = new List<GameLevel>();
            for (int i = 0; i < levels.Count; i++) {
                GameLevel previous = i > 0 ? levels[i - 1] : null;
                bool previousFailed = previous != null && TimesTried(previous) > TimesPassed(previous);
                if (!levels[i].IsSupportLevel || previousFailed) {
                    kept.Add(levels[i]);
                }
            }
            return kept;
        }
    }
}
