/*
 * Kinds of event written to game logs, the scope of a log, and the end types and keys recorded
 * with a level result.
 */
namespace QuateVia.game.Logging {
    public enum GameLogEventType {
        None,
        SceneStart,
        SceneEnd,
        PauseStart,
        PauseEnd,
        Quit,
        AutoAbort,
        LevelStart,
        LevelEnd,
        LevelTimeOut,
        Trial,
        TrialStart,
        TrialEnd,
        TrialFinished,
        TrialSoundStart,
        TrialSoundEnd,
        TrialSelection,
        TrialTimeOut,
        TrialItemsSelectable,
        TrialItemsUnselectable,
        TrialAnimationStart,
        TrialAnimationEnd,
        AdaptationParams,
        LevelInstructionStart,
        LevelInstructionEnd,
        ClickThrough
    }

    public enum GameLogType {
        Session, Level
    }

    public static class LevelResultParams {
        /// <summary>
        /// How a level ended, kept apart from the pass or fail outcome that LevelResult gives.
        /// </summary>
        public enum LevelEndType {
            Finished, Cheated, Aborted, AppQuit
        }

        /// <summary>
        /// Keys under which a level's result parameters are stored, including its pass type, limits
        /// and values.
        /// </summary>
        public enum ParamKey {
            LevelResult,
            LevelEndType,
            LevelPassType,
            PassParameter,
            PassValue,
            PerItemLimit,
            PerItemValue,
            SkipLimit
        }
    }
}
