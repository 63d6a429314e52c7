/*
 * Kinds of item set, and what a level is intended as.
 */
namespace QuateVia.levels {
    public enum ItemSetType {
        itemSet, groupedSet, contentSet
    }

    public enum LevelIntention {
        LEVEL, ASSESSMENT_LEVEL, DEMO
    }
}
