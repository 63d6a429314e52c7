using System.Collections.Generic;
using QuateVia.levels;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Monilukutaito (multiliteracy) on the desk: one level from each stream, the first
    /// unpassed of each, so the desk offers a task of every kind. Passed streams offer a
    /// random level of theirs.
    /// </summary>
    public class MonilukutaitoLevelChooser : BaseLevelChooser {
        protected override List<GameLevel> ChooseLevels(int preferredCount) {
            List<GameLevel> result = new List<GameLevel>();
            foreach (GameLevelStream stream in GameLevels.Instance.GetStreamsReference()) {
                result.AddRange(NextOfStream(stream.streamName, 1, false));
            }
            // Streams with something left to pass come first.
            List<GameLevel> sorted = result.FindAll(l => !IsPassed(l));
            sorted.AddRange(result.FindAll(IsPassed));
            return sorted;
        }

        public override bool NeedToAlwaysHaveLevels() {
            return true;
        }
    }
}
