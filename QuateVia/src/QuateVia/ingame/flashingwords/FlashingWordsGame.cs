namespace QuateVia.ingame.flashingwords
{
    /// <summary>
    /// The flashing words game, named here for its module parameters and trial types.
    /// </summary>
    public class FlashingWordsGame
    {
        public enum ModuleParams
        {
            [Template(typeof(TrialType))] trialType,
            [Template(typeof(bool))] dynamicSpeedMeterRange,
        }

        public enum TrialType
        {
            FlashWords, FlashLetters
        }
    }
}
