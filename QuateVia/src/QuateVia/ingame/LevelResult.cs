/*
 * Outcomes of a level with fixed values, from Passed as 0 to Cheated as 3.
 */
namespace QuateVia.ingame {

    public enum LevelResult {
        Passed = 0,
        Failed = 1,
        Quit = 2,
        Cheated = 3
    }

} // namespace QuateVia
