/*
 * Ends a hurdle-race trial: while raceState is InTrial it starts the finish via PrepareFinishLine
 * when no trials are left, or returns to Running and flags the next trial; the trial is then
 * marked Finished.
 */
using UnityEngine;
using QuateVia.game;

namespace QuateVia.ingame.hurdling {
    public class HurdlingTrialBehaviour : BaseTrialBehaviour {
        private HurdlingGame gameModule;

        protected override void Awake() {
            base.Awake();
            gameModule = baseModule as HurdlingGame;
        }

        protected override void TrialFinished(float timeBetweenTrials = 0f) {
            if (gameModule.raceState == HurdlingGame.RaceState.InTrial) {
                if (gameModule.trialCountBehaviour.GetTrialsLeft() <= 0) {
                    gameModule.PrepareFinishLine();
                } else {
                    gameModule.raceState = HurdlingGame.RaceState.Running;
                    gameModule.NeedToGenerateTrial = true;
                }
            }

            trialState = TrialState.Finished;
        }
    }
}
