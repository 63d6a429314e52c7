namespace QuateVia.adaptation
{
    /// <summary>
    /// The freestyle forming adaptation, named here for its parameters.
    /// </summary>
    public class FreestyleFormingAdaptation
    {
        public enum AdaptationParams
        {
            [Template(typeof(ingame.freestyleforming.FreeStyleItemKnownChecker))] itemKnownChecker,
        }
    }
}
