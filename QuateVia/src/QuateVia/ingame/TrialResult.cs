/*
 * Outcomes of a trial with fixed values, from Undetermined as 0 to Canceled as 4.
 */
namespace QuateVia.ingame {

    public enum TrialResult {
        Undetermined = 0,
        CorrectOnFirst = 1,
        Wrong = 2,
        Skipped = 3,
        Canceled = 4
    }
}
