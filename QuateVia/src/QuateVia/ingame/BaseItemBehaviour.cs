using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// What a click on a trial's item does: a target is a right answer, anything else a wrong one.
    /// A right answer ends the trial once no target is left; a wrong one is answered as the
    /// level's TrialWrongFeedback says (end the trial, disable the answer, or make the player
    /// find the right one).
    /// </summary>
    public class BaseItemBehaviour : MonoBehaviour
    {
        public readonly ItemEvents itemEvents = new ItemEvents();

        protected BaseTrialGame baseModule;

        /// <summary>Objects answered wrong in the running trial; they stay disabled until it ends.</summary>
        private readonly HashSet<BaseTrialObject> wrongObjects = new HashSet<BaseTrialObject>();
        private int wrongAnswersDuringForceCorrect;

        protected virtual void Awake()
        {
            baseModule = GetComponentInParent<BaseTrialGame>();
            if (baseModule == null)
            {
                baseModule = GameModule.FindModule<BaseTrialGame>();
            }
        }

        /// <summary>Called by the module when a trial starts.</summary>
        internal void OnTrialStarted()
        {
            wrongObjects.Clear();
            wrongAnswersDuringForceCorrect = 0;
        }

        /// <summary>
        /// The click listener of the items: a click on an active item of the running trial is a
        /// right or a wrong answer. Clicks while the trial cannot be answered are ignored.
        /// </summary>
        internal virtual void ItemClicked(BaseEvent e)
        {
            if (e == null || e.sender == null || baseModule == null || !baseModule.IsInteractable())
            {
                return;
            }
            BaseTrialObject trialObject = e.sender.GetComponentInParent<BaseTrialObject>();
            if (trialObject == null || trialObject.Item == null || !trialObject.Item.canClick
                || trialObject.ItemState != BaseTrialObject.TrialItemState.ACTIVE)
            {
                return;
            }
            if (trialObject.Item.isTarget)
            {
                CorrectItemClicked(trialObject.gameObject);
            }
            else
            {
                WrongItemClicked(trialObject.gameObject);
            }
        }

        protected internal virtual void CorrectItemClicked(GameObject item)
        {
            BaseTrialObject trialObject = item.GetComponent<BaseTrialObject>();
            SetCanClickItem(trialObject, false);
            baseModule.correctAnswerClickedTimesOnTrial++;
            baseModule.GiveCoinsForCoinsReward();
            if (baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback)
            {
                bool onFirst = baseModule.trialResult == TrialResult.Undetermined && baseModule.levelSounds.correctOnFirstItemSound != null;
                PlaySound(onFirst ? baseModule.levelSounds.correctOnFirstItemSound : baseModule.levelSounds.correctItemSound);
            }
            HandleCorrectAnswer(trialObject);
        }

        protected internal virtual void WrongItemClicked(GameObject item)
        {
            baseModule.wrongAnswerClickedTimesOnTrial++;
            baseModule.RecordItemMistakeOfTrial();
            if (baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                PlaySound(baseModule.levelSounds.wrongItemSound);
            }
            HandleWrongAnswer(item);
        }

        /// <summary>
        /// A right answer: it is registered and marked, and the trial ends when no target is left
        /// to find.
        /// </summary>
        protected void HandleCorrectAnswer(BaseTrialObject trialObject)
        {
            if (trialObject == null)
            {
                return;
            }
            baseModule.RegisterAnswer(trialObject.Item != null ? trialObject.Item.loggingName : trialObject.name, true);
            MarkSelectedItem(trialObject);
            itemEvents.InvokeItemSelectedEvent(trialObject, true);
            if (!HasMoreCorrectAnswers())
            {
                baseModule.trialBehaviour.EndTrial();
            }
        }

        /// <summary>
        /// A wrong answer: it is registered, then the level's TrialWrongFeedback decides. End*
        /// ends the trial; DisableAnswer takes the item out and the player goes on; ForceCorrect
        /// also holds every item for a moment, after which the player has to find the right one
        /// (until the wrong-answer limit ends the trial).
        /// </summary>
        protected virtual void HandleWrongAnswer(GameObject clickedObject)
        {
            BaseTrialObject trialObject = clickedObject != null ? clickedObject.GetComponent<BaseTrialObject>() : null;
            baseModule.RegisterAnswer(trialObject != null && trialObject.Item != null ? trialObject.Item.loggingName : null, false);
            if (trialObject != null)
            {
                itemEvents.InvokeItemSelectedEvent(trialObject, true);
            }
            TrialFeedback feedback = baseModule.trialBehaviour.feedback;
            switch (feedback.wrongFeedback)
            {
                case TrialWrongFeedback.DisableAnswer:
                    if (trialObject != null)
                    {
                        wrongObjects.Add(trialObject);
                        DisableTrialItem(trialObject);
                    }
                    if (!HasMoreCorrectAnswers())
                    {
                        baseModule.trialBehaviour.EndTrial();
                    }
                    else if (feedback.repeatSoundAfterWrong)
                    {
                        baseModule.ReplayStimuli();
                    }
                    break;
                case TrialWrongFeedback.ForceCorrect:
                    wrongAnswersDuringForceCorrect++;
                    if (feedback.wrongAnswerLimitDuringForceCorrect > 0
                        && wrongAnswersDuringForceCorrect > feedback.wrongAnswerLimitDuringForceCorrect)
                    {
                        baseModule.trialBehaviour.EndTrial();
                        break;
                    }
                    if (trialObject != null)
                    {
                        wrongObjects.Add(trialObject);
                        DisableTrialItem(trialObject);
                    }
                    SetItemsClickable(false);
                    ScheduleForceCorrectAfterWrong();
                    break;
                default:
                    baseModule.trialBehaviour.EndTrial();
                    break;
            }
        }

        /// <summary>Marks an item answered right; by default it stays in view but takes no more clicks.</summary>
        protected virtual void MarkSelectedItem(BaseTrialObject trialObject)
        {
            trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
        }

        /// <summary>Stops (or allows again) the clicks of one item.</summary>
        protected void SetCanClickItem(BaseTrialObject trialObject, bool canClick)
        {
            if (trialObject == null)
            {
                return;
            }
            trialObject.ItemState = canClick ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DISABLED;
        }

        /// <summary>Whether a target of the running trial can still be chosen.</summary>
        public virtual bool HasMoreCorrectAnswers()
        {
            foreach (BaseTrialObject trialObject in baseModule.ActiveTrialObjects)
            {
                if (trialObject != null && trialObject.Item != null && trialObject.Item.isTarget
                    && trialObject.ItemState == BaseTrialObject.TrialItemState.ACTIVE)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Takes an item out of the trial: no more clicks at once, greyed out after the delay.</summary>
        protected internal virtual void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0.0f)
        {
            if (itemObject == null)
            {
                return;
            }
            itemObject.gameObject.SetClickable(false);
            if (delay > 0f && isActiveAndEnabled)
            {
                StartCoroutine(DisableAfterDelay(itemObject, delay));
            }
            else
            {
                itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            }
        }

        private IEnumerator DisableAfterDelay(BaseTrialObject itemObject, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (itemObject != null && itemObject.ItemState == BaseTrialObject.TrialItemState.ACTIVE)
            {
                itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            }
        }

        /// <summary>After a wrong answer under ForceCorrect: the items come back after the game's wait.</summary>
        protected virtual void ScheduleForceCorrectAfterWrong()
        {
            StartCoroutine(AfterWrongRoutine());
        }

        private IEnumerator AfterWrongRoutine()
        {
            GeneralSettings general = QuateVia.game.GameSettings.generalSettings;
            yield return new WaitForSeconds(general != null ? general.defaultWaitAfterWrong : 1f);
            AfterWrongAnswersFaded();
        }

        /// <summary>The wait after a wrong answer is over: the items come back and the instruction repeats.</summary>
        protected void AfterWrongAnswersFaded()
        {
            if (baseModule.activeTrial == null || baseModule.trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active)
            {
                return;
            }
            StartCoroutine(EnableItemsAfterDelay(0f));
            if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
            {
                baseModule.ReplayStimuli();
            }
        }

        /// <summary>Lets the trial's items (but those answered wrong) take clicks again after the delay.</summary>
        protected virtual IEnumerator EnableItemsAfterDelay(float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            if (baseModule.activeTrial == null)
            {
                yield break;
            }
            foreach (BaseTrialObject trialObject in baseModule.ActiveTrialObjects)
            {
                if (trialObject != null && trialObject.Item != null && trialObject.Item.canClick
                    && !wrongObjects.Contains(trialObject) && trialObject.ItemState == BaseTrialObject.TrialItemState.DISABLED)
                {
                    trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                }
            }
        }

        /// <summary>Stops (or allows again) the clicks of every active item of the trial.</summary>
        internal void SetItemsClickable(bool clickable)
        {
            foreach (BaseTrialObject trialObject in baseModule.ActiveTrialObjects)
            {
                if (trialObject == null || trialObject.Item == null)
                {
                    continue;
                }
                if (!clickable && trialObject.ItemState == BaseTrialObject.TrialItemState.ACTIVE)
                {
                    trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
                }
                else if (clickable && trialObject.Item.canClick && !wrongObjects.Contains(trialObject)
                         && trialObject.ItemState == BaseTrialObject.TrialItemState.DISABLED)
                {
                    trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                }
            }
        }

        /// <summary>Shows the player the trial's right answers (its targets) at the trial's end.</summary>
        internal void ShowCorrectItems()
        {
            foreach (BaseTrialObject trialObject in baseModule.ActiveTrialObjects)
            {
                if (trialObject != null && trialObject.Item != null && trialObject.Item.isTarget)
                {
                    MarkSelectedItem(trialObject);
                }
            }
        }

        private static void PlaySound(AudioClip clip)
        {
            if (clip != null)
            {
                SoundEngine.Instance.Play(clip);
            }
        }
    }

    /// <summary>
    /// Events of the items: one item chosen, or a whole answer formed from the items (a word
    /// or a sentence) with whether it was right.
    /// </summary>
    public class ItemEvents
    {
        public event Action<BaseTrialObject, bool> ItemSelectedEvent;
        public event Action<string, bool> TrialSelectedEvent;

        public void InvokeItemSelectedEvent(BaseTrialObject trialObject, bool wasMouse)
        {
            if (ItemSelectedEvent != null)
            {
                ItemSelectedEvent(trialObject, wasMouse);
            }
        }

        public void InvokeTrialSelectedEvent(string answer, bool correct)
        {
            if (TrialSelectedEvent != null)
            {
                TrialSelectedEvent(answer, correct);
            }
        }
    }
}
