/*
 * Ends a temple trial by stripping click listeners from every trial symbol, then running the base
 * end logic and hiding the banner. Its end animation adds a floor tile animation when the trial
 * was cancelled.
 */
using System.Collections;

namespace QuateVia.ingame
{
    /// <summary>
    /// BaseTrialBehaviour implementation for Temple game.
    /// </summary>
    public class TempleGameTrialBehaviour : BaseTrialBehaviour
    {
        private TempleGame templeGame;
        
        protected override void Awake()
        {
            base.Awake();
            templeGame = baseModule as TempleGame;
        }

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            // The base end animation runs to completion before the result is checked.
            yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());

            if (templeGame.trialResult == TrialResult.Canceled)
            {
                yield return StartCoroutine(templeGame.AnimateFloorTiles(0f));
            }
        }

        protected internal override void EndTrial()
        {
            foreach (TempleTrialObject trialObject in templeGame.TrialSymbols)
            {
                trialObject.RemoveClickHandlers();
            }
            
            base.EndTrial();
            
            templeGame.SetBannerVisible(false);
        }
    }
}
