/*
 * Ways the level selector can present levels, from a list to an adventure map.
 */
namespace QuateVia.game {
    public enum LevelSelectorType {
        LIST, MAP, STARS, DESK, ADVENTURE_MAP
    }
}
