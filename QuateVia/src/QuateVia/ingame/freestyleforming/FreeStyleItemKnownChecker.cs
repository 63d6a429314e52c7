namespace QuateVia.ingame.freestyleforming
{
    /// <summary>
    /// Tells the freestyle forming game whether the player knows an item; the freestyle forming
    /// level template hands one to its adaptation.
    /// </summary>
    public class FreeStyleItemKnownChecker
    {
    }
}
