namespace QuateVia.ingame.phonologytask
{
    /// <summary>
    /// The phonology test, named here for its module parameters.
    /// </summary>
    public class PhonologyTest
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))] highlighItemDuringInstruction,
            [Template(typeof(bool))] highlightReplayedStimuli,
            [Template(typeof(bool))] playModelSoundFirst,
            [Template(typeof(bool))] stopHourglassDuringInstructions,
        }
    }
}
