namespace QuateVia.ingame.flashingtext
{
    /// <summary>
    /// The flashing text game, named here for its module parameters.
    /// </summary>
    public class FlashingTextGame
    {
        public enum ModuleParams
        {
            [Template(typeof(flashlight.TrialType))] TrialType,
        }
    }
}
