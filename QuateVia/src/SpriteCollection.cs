using System;
using UnityEngine;

/// <summary>
/// A named set of sprites (the images that text may show inline), looked up by sprite name.
/// </summary>
[CreateAssetMenu]
public class SpriteCollection : ScriptableObject
{
    public Sprite[] sprites = new Sprite[0];

    /// <summary>
    /// The sprite of the given name (case ignored), or null.
    /// </summary>
    public Sprite FindSprite(string spriteName)
    {
        if (sprites == null || string.IsNullOrEmpty(spriteName))
        {
            return null;
        }
        foreach (Sprite sprite in sprites)
        {
            if (sprite != null && string.Equals(sprite.name, spriteName, StringComparison.OrdinalIgnoreCase))
            {
                return sprite;
            }
        }
        return null;
    }
}
