/*
 * Feedback options after a correct and after a wrong trial answer, with fixed numbers.
 */
using QuateVia.ingame;
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.game.Logging;



namespace QuateVia.ingame {
    public enum TrialCorrectFeedback {
        NoFeedback = 0, ShowCorrect = 1
    }

    public enum TrialWrongFeedback {
        EndNoFeedback = 0, EndShowCorrect = 1, ForceCorrect = 2, DisableAnswer = 3
    }
}
