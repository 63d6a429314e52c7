/*
 * Stores level sets as a project asset; GetDefaultLevelSetName loads it from Resources and returns
 * the first set's levels file name, or null if it is missing.
 */
using UnityEngine;

[CreateAssetMenu]
public class LevelSetAsset : ScriptableObject {
    public const string LEVEL_SETS_RESOURCE = "LevelSets";

    public LevelSet[] levelSets;

    public static string GetDefaultLevelSetName() {
        LevelSetAsset levelSetAsset = Resources.Load<LevelSetAsset>(LEVEL_SETS_RESOURCE);
        if (levelSetAsset != null) {
            return levelSetAsset.levelSets[0].levelsFile.name;
        }
        return null;
    }
}
