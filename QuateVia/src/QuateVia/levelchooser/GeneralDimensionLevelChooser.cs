using System.Collections.Generic;
using QuateVia.game;
using QuateVia.levels;

namespace QuateVia.levelchooser {
    /// <summary>
    /// For games whose levels adapt along content dimensions: the pre-assessment levels first
    /// (when UseCustomPretests is on), then the level stream of the game's settings in order.
    /// When the stream is passed, GiveRandomLevelsAtEnd gives random levels of it.
    /// </summary>
    public class GeneralDimensionLevelChooser : BaseLevelChooser {
        public string preAssessmentStreamName;
        public bool UseCustomPretests = true;
        public bool GiveRandomLevelsAtEnd = true;

        protected override List<GameLevel> ChooseLevels(int preferredCount) {
            List<GameLevel> result = new List<GameLevel>();
            if (UseCustomPretests) {
                result.AddRange(Unpassed(preAssessmentStreamName));
            }
            string stream = GameSettings.levelSelection != null ? GameSettings.levelSelection.levelStreamName : null;
            List<GameLevel> unpassed = Unpassed(stream);
            result.AddRange(unpassed);
            if (unpassed.Count == 0 && GiveRandomLevelsAtEnd) {
                result.AddRange(RandomLevels(StreamLevels(stream), preferredCount));
            }
            return result;
        }

        public override bool NeedToAlwaysHaveLevels() {
            return GiveRandomLevelsAtEnd;
        }
    }
}
