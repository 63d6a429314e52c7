namespace QuateVia.ingame
{
    /// <summary>
    /// The questionnaire (fluency test) game, named here for its module parameters.
    /// </summary>
    public class QuestionnaireGame
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))] pauseTimeOutTimerWhenTrialIsNotActive,
        }
    }
}
