namespace QuateVia.ingame
{
    /// <summary>
    /// Trial behaviour of the modules where the player clicks places in a text
    /// (ITextClickingModule): at the start of each trial the guide wisp is pointed at the
    /// module's first target.
    /// </summary>
    public class TextClickingTrialBehaviour : BaseTrialBehaviour
    {
        protected override void Awake()
        {
            base.Awake();
            trialEvents.TrialStartedEvent += OnTrialStarted;
        }

        private void OnDestroy()
        {
            trialEvents.TrialStartedEvent -= OnTrialStarted;
        }

        private void OnTrialStarted()
        {
            if (baseModule != null)
            {
                baseModule.UpdateWisp();
            }
        }
    }
}
