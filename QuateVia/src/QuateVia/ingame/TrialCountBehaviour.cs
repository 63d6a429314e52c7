namespace QuateVia.ingame
{
    /// <summary>
    /// Counts the trials the level has left: those the adaptation can still give, none once the
    /// level's time is out or the level is ending.
    /// </summary>
    public class TrialCountBehaviour
    {
        private readonly BaseTrialGame module;

        public TrialCountBehaviour(BaseTrialGame module)
        {
            this.module = module;
        }

        /// <summary>Trials still to come after the running one.</summary>
        public int GetTrialsLeft()
        {
            if (module.adaptation == null || module.LevelTimedOut || module.LevelEnding)
            {
                return 0;
            }
            return System.Math.Max(0, module.adaptation.GetTrialsLeft());
        }
    }
}
