namespace QuateVia.adaptation
{
    /// <summary>
    /// The memory span task adaptation, named here for its parameters.
    /// </summary>
    public class MemorySpanTaskAdaptation
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))] backwards,
            [Template(typeof(int))] maxWrongAnswers,
        }
    }
}
