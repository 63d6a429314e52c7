namespace QuateVia.adaptation
{
    /// <summary>
    /// The letter adaptation, named here for its parameters.
    /// </summary>
    public class LetterAdaptation
    {
        public enum AdaptationParams
        {
            [Template(typeof(string))] additionalDistractorLetters,
        }
    }
}
