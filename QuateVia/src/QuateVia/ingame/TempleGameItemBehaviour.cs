/*
 * Extends the base item behaviour for the temple game so that answer clicks drive
 * TempleTrialObject animations and TempleGame answer animations at the symbol's tile. Re-enabling
 * items and forcing the correct answer after a wrong pick both wait out their delay. They then
 * also wait until the game's trial behaviour reports that no trial animation is playing.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Special type of ItemBehaviour that handles the behaviour for Temple Game trial choice items.
    /// </summary>
    public class TempleGameItemBehaviour : BaseItemBehaviour
    {
        /// <summary>
        /// Filled in Awake by casting the base module, so the module must be a TempleGame; the cast
        /// yields null otherwise.
        /// </summary>
        private TempleGame templeGame;

        [Header("Temple Game Item Behaviour")]
        
        [SerializeField]
        private Color correctColor = Color.green;

        [SerializeField]
        private Color wrongColor = Color.white;

        protected override void Awake()
        {
            base.Awake();
            templeGame = baseModule as TempleGame;
        }

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);
            // Clicked objects without a TempleTrialObject get only the base handling.
            TempleTrialObject trialObject = gameItem.GetComponent<TempleTrialObject>();
            if (trialObject != null)
            {
                trialObject.CorrectAnim(correctColor);
                
                // The tile position anchors the game's answer animation, so the symbol needs a
                // Tile assigned by this point.
                templeGame.PlayCorrectAnswerAnim(trialObject, trialObject.Tile.transform.position);
            }
        }

        protected internal override void WrongItemClicked(GameObject gameItem)
        {
            base.WrongItemClicked(gameItem);
            TempleTrialObject trialObject = gameItem.GetComponent<TempleTrialObject>();
            if (trialObject != null)
            {
                trialObject.WrongAnim(wrongColor);
                // Unlike the correct case, the billboard tint is also switched to the wrong
                // colour.
                trialObject.BillboardColor = wrongColor;
                
                templeGame.PlayWrongAnswerAnim(trialObject, trialObject.Tile.transform.position, trialObject.Tile);
            }
        }

        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0.0f)
        {
            // Enforces a minimum delay of one second: a requested 0 becomes 1.0, while 2.5 passes
            // through unchanged.
            base.DisableTrialItem(itemObject, fadeTime, Mathf.Max(delay, 1.0f));
        }
        
        protected override System.Collections.IEnumerator EnableItemsAfterDelay(float delay)
        {
            if (delay > 0.0f)
            {
                yield return new WaitForSeconds(delay);
            }
            
            // Polls once per frame until the trial animation finishes, then hands over to the base
            // routine with zero delay so the wait is not repeated.
            while (templeGame.trialBehaviour.trialAnimPlaying)
            {
                yield return null;
            }
            
            yield return base.EnableItemsAfterDelay(0.0f);
        }

        protected override void ScheduleForceCorrectAfterWrong()
        {
            StartCoroutine(ScheduleForceForrectAfterWrongRoutine());
        }

        private System.Collections.IEnumerator ScheduleForceForrectAfterWrongRoutine()
        {
            // Waits the configured post-wrong pause, then for any running trial animation, before
            // running AfterWrongAnswersFaded.
            yield return new WaitForSeconds(QuateVia.game.GameSettings.generalSettings.defaultWaitAfterWrong);
            
            while (templeGame.trialBehaviour.trialAnimPlaying)
            {
                yield return null;
            }
            
            AfterWrongAnswersFaded();
        }
    }
}
