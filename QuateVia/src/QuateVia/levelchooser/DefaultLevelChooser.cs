using System.Collections.Generic;
using QuateVia.game;
using QuateVia.levels;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Plays the level stream of the game's level selection settings in order (every stream in
    /// file order when none is named), the first unpassed level first. With an assessment
    /// stream and repeatAssessmentAfterLevels, an assessment level comes after every that many
    /// passed levels. When all are passed, loopLevels replays the least passed ones, else
    /// random ones.
    /// </summary>
    public class DefaultLevelChooser : BaseLevelChooser {
        protected override List<GameLevel> ChooseLevels(int preferredCount) {
            Quatevia.levels.LevelSelectionSettings selection = GameSettings.levelSelection;
            List<GameLevel> result = new List<GameLevel>();
            if (selection != null && !string.IsNullOrEmpty(selection.assessmentStreamName) && selection.repeatAssessmentAfterLevels > 0 &&
                TotalPassed > 0 && TotalPassed % selection.repeatAssessmentAfterLevels == 0) {
                List<GameLevel> assessments = StreamLevels(selection.assessmentStreamName);
                if (assessments.Count > 0) {
                    result.Add(assessments[(TotalPassed / selection.repeatAssessmentAfterLevels - 1) % assessments.Count]);
                }
            }
            bool loop = selection != null && selection.loopLevels;
            if (selection != null && !string.IsNullOrEmpty(selection.levelStreamName)) {
                result.AddRange(NextOfStream(selection.levelStreamName, preferredCount, loop));
                return result;
            }
            List<GameLevel> all = new List<GameLevel>(GameLevels.Instance.AllLevels).FindAll(l => !l.settings.inactive);
            List<GameLevel> unpassed = all.FindAll(l => !IsPassed(l));
            result.AddRange(unpassed.Count > 0 ? unpassed : RandomLevels(all, preferredCount));
            return result;
        }
    }
}
