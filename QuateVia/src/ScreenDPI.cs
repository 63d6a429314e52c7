using UnityEngine;

/// <summary>
/// The screen's pixel density, for sizes given in physical units. A screen that reports no DPI
/// counts as a desktop screen of 96 DPI.
/// </summary>
public static class ScreenDPI
{
    public const float REFERENCE_DPI = 96f;

    public static float DPI
    {
        get { return Screen.dpi > 0f ? Screen.dpi : REFERENCE_DPI; }
    }

    /// <summary>
    /// How many pixels stand for one pixel of the 96 DPI reference screen (1.5 on a 144 DPI one).
    /// </summary>
    public static float DPIMultiplier
    {
        get { return DPI / REFERENCE_DPI; }
    }
}
