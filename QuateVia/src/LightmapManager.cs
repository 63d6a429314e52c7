using UnityEngine;

/// <summary>
/// Keeps a scene's lighting setup (LightingInfo); lighting listeners are handed the manager that
/// changed it.
/// </summary>
public class LightmapManager : MonoBehaviour
{
}
