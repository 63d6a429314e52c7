using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levelselector;
using QuateVia.levels;
using QuateVia.player;
using Localization;

namespace QuateVia.adaptation {
    /// <summary>
    /// Identifies the content that is being handled. Used as a key to the adaptation systems.
    ///
    /// Do not change these.
    /// </summary>

    public enum ContentType {
        /// <summary>
        /// Values count up in order, from Letters 1 to Sentences 4. Inserting or reordering members
        /// changes these keys.
        /// </summary>
        Undefined = 0,
        Letters,
        Syllables,
        Words,
        Sentences
    }

    /// <summary>
    /// DEFAULT is 0, the value of an unset difficulty.
    /// </summary>
    public enum TrialDifficulty {
        DEFAULT,
        EASY,
        HARD
    }

    public enum LevelPassType {
        AdaptationDetermines, //- All games except chain games
        Always, // - Chain games
        CorrectAnswersCount, //- Chain games
        CorrectAnswersCountAtEnd, //- Hurdle
        CorrectPercentage,
        MaxMistakes,//- Flow game type see ladder game in desktop
        AfterTries,

        //valid only for content == letter
        NeverPass //Zoo level, Word soup (BreakWords) level 1
    }
} // Namespace
