using QuateVia.adaptation.dimension;

namespace QuateVia.adaptation.generaldimension
{
    /// <summary>
    /// The dimension walk over mixed content (letters, syllables and words in one list). With
    /// exactTrialCount the level plays exactly its trial count; otherwise it also goes on past
    /// the count while the player is still moving up in a run of right answers.
    /// </summary>
    public class GeneralDimensionAdaptation : DimensionAdaptation
    {
        public new enum AdaptationParams
        {
            [Template(typeof(bool))] exactTrialCount,
        }

        private bool exactTrialCount;

        public override void SetupAdaptation()
        {
            base.SetupAdaptation();
            exactTrialCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.exactTrialCount, false);
        }

        protected override bool KeepPlaying()
        {
            return !exactTrialCount && correctTrials > wrongTrials * 2 && trialsStarted < 2 * LevelTrialCount;
        }
    }
}
