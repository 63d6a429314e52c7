namespace QuateVia.adaptation
{
    /// <summary>
    /// The auditory detection adaptation, named here for its parameters.
    /// </summary>
    public class AuditoryDetectionAdaptation
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))] useTestSounds,
        }
    }
}
