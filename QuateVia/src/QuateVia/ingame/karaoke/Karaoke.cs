namespace QuateVia.ingame.karaoke
{
    /// <summary>
    /// The karaoke game, named here for its module parameters.
    /// </summary>
    public class Karaoke
    {
        public enum ModuleParams
        {
            [Template(typeof(flashlight.TrialType))] TrialType,
        }
    }
}
