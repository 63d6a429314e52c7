/*
 * Lighting setup for a scene: lightmaps as textures or as resource names, with ambient, sun,
 * player light, sky, fog, cloud and background settings. LightingChangeListener is a callback that
 * receives a LightmapManager.
 */
using System;
using UnityEngine;

public delegate void LightingChangeListener(LightmapManager manager);

[Serializable]
public struct LightingInfo {
    public Texture2D[] lightmaps;
    public string[] lightmapResources;
    public Color ambientLightColor;
    public Transform sunLightDirection;
    public Vector3 sunLightDirectionVector;
    public Color sunLightColor;
    public float sunLightIntensity;
    public Vector3 playerLightDirection;
    public Color playerLightColor;
    public float playerLightIntensity;
    public Gradient skyGradient;
    public Color fogColor;
    public GameObject cloudPrefab;
    public Color backgroundColor;
}
