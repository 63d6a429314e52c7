using UnityEngine;

/// <summary>
/// Colours packed into one 32-bit number, 0xAARRGGBB, as the saved avatar data and the colour
/// cards keep them.
/// </summary>
public static class ColorExtensions
{
    public static Color ARGBUIntToColor(this uint argb)
    {
        return new Color(((argb >> 16) & 0xFF) / 255f, ((argb >> 8) & 0xFF) / 255f, (argb & 0xFF) / 255f, ((argb >> 24) & 0xFF) / 255f);
    }

    /// <summary>
    /// Each channel is clamped to 0..1 and rounded to 8 bits.
    /// </summary>
    public static uint ColorToARGBUInt(this Color color)
    {
        return (ToByte(color.a) << 24) | (ToByte(color.r) << 16) | (ToByte(color.g) << 8) | ToByte(color.b);
    }

    private static uint ToByte(float channel)
    {
        return (uint)Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
    }
}
