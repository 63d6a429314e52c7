using UnityEngine.SceneManagement;

/// <summary>
/// Helpers on scenes.
/// </summary>
public static class SceneExtensions
{
    /// <summary>
    /// Whether the scene exists and has finished loading.
    /// </summary>
    public static bool IsValidAndLoaded(this Scene scene)
    {
        return scene.IsValid() && scene.isLoaded;
    }
}
