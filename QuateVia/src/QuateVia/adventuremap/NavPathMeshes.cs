using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// The asset of the walkable meshes made for the paths of a map, which MapPathManager refers
    /// to; no code reads the meshes.
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Nav Path Meshes")]
    public class NavPathMeshes : ScriptableObject {
    }
}
