namespace QuateVia.adaptation
{
    /// <summary>
    /// The memory game adaptation, named here for its parameters.
    /// </summary>
    public class MemoryGameAdaptation
    {
        public enum AdaptationParams
        {
            [Template(typeof(int))] firstTrialPairs,
            [Template(typeof(int))] lastTrialPairs,
        }
    }
}
