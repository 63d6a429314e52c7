/*
 * Converts an RGB colour to hue, saturation and lightness by the usual HSL formulas.
 */
using UnityEngine;

/// <summary>
/// Small colour helper of the avatar colours.
/// </summary>
public static class MapExtensions
{
    /// <summary>
    /// Hue (0..1), saturation and lightness of the colour.
    /// </summary>
    public static void ToHSL(this Color color, out float h, out float s, out float l)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        l = (max + min) / 2f;
        float d = max - min;
        // Grey, white or black has no hue, and its saturation is zero.
        if (d <= 0f)
        {
            h = 0f;
            s = 0f;
            return;
        }
        s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
        if (max == color.r)
        {
            // Red is the largest here, and adding 6 keeps the hue positive: magenta (1,0,1) gives
            // -1 + 6 = 5, so 5/6.
            h = (color.g - color.b) / d + (color.g < color.b ? 6f : 0f);
        }
        else if (max == color.g)
        {
            h = (color.b - color.r) / d + 2f;
        }
        else
        {
            h = (color.r - color.g) / d + 4f;
        }
        // Scales the hue from the range 0..6 to 0..1.
        h /= 6f;
    }
}
