/*
 * Asset holding a temple theme's wall material, tile atlas material and ambient colour. The
 * materials are assigned as sharedMaterial, so renderers use the asset's materials instead of
 * per-renderer copies.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "TempleGame/Theme")]
public class TempleGameTheme : ScriptableObject
{
    public Material tileAtlasMaterial;
    public Material roomWallMaterial;
    public Color ambientLightColor = Color.black;

    public void ApplyWallTheme(MeshRenderer[] wallRenderers)
    {
        foreach (MeshRenderer wallRenderer in wallRenderers)
        {
            wallRenderer.sharedMaterial = roomWallMaterial;
        }
    }
    
    public void ApplyTheme(TempleTile tile)
    {
        // Only the first MeshRenderer found on the tile or its children is themed; a tile without
        // one is left unchanged.
        MeshRenderer meshRenderer = tile.GetComponentInChildren<MeshRenderer>();

        if (meshRenderer != null)
        {
            meshRenderer.sharedMaterial = tileAtlasMaterial;
        }
    }
}
