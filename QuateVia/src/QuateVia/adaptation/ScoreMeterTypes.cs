/*
 * Styles of score meter, and which trial results move its progress.
 */
namespace QuateVia.adaptation {
    public enum ScoreMeterProgressType {
        GAME_DEFAULT, ONLY_CORRECT, CORRECT_AND_INCORRECT, ALL
    }

    public enum ScoreMeterType {
        GAME_DEFAULT, NONE, RADIAL
    }
}
