namespace QuateVia.adaptation
{
    /// <summary>
    /// The sentence forming adaptation, named here for its parameters.
    /// </summary>
    public class SentenceFormingAdaptation
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))] fixedOrder,
            [Template(typeof(int))] tries,
        }
    }
}
