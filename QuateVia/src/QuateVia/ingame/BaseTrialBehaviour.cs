using System;
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Runs the trials of its mini-game (baseModule): StartTrial asks the module for the next
    /// trial, EndTrial ends the running one, plays its end animation and (TrialFinished) starts
    /// the next one after the level's pause between trials. Subclasses change how a trial ends.
    /// </summary>
    public class BaseTrialBehaviour : MonoBehaviour
    {
        /// <summary>Where the trial loop is: a trial runs while Active.</summary>
        public enum TrialState
        {
            NotStarted,
            Starting,
            Active,
            Ending,
            Finished
        }

        [Header("BaseTrialBehaviour")]
        [Tooltip("Seconds the end of a trial is shown before its objects are hidden.")]
        public float defaultTrialDelay = 0.66f;

        /// <summary>A trial animation runs; answers wait for it.</summary>
        [NonSerialized] public bool trialAnimPlaying;
        [NonSerialized] public TrialState trialState = TrialState.NotStarted;
        public readonly TrialEvents trialEvents = new TrialEvents();

        protected BaseTrialGame baseModule;
        private TrialFeedback _feedback;

        /// <summary>The level's feedback on right and wrong answers.</summary>
        public TrialFeedback feedback
        {
            get
            {
                if (_feedback == null)
                {
                    _feedback = new TrialFeedback(baseModule != null ? baseModule.currentLevel : null);
                }
                return _feedback;
            }
        }

        protected virtual void Awake()
        {
            baseModule = GetComponentInParent<BaseTrialGame>();
            if (baseModule == null)
            {
                baseModule = GameModule.FindModule<BaseTrialGame>();
            }
        }

        protected virtual void Start()
        {
        }

        /// <summary>Starts the next trial after the delay (unless one runs or the level is ending).</summary>
        public void StartTrial(float delay)
        {
            if (trialState == TrialState.Starting || trialState == TrialState.Active || trialState == TrialState.Ending)
            {
                return;
            }
            trialState = TrialState.Starting;
            StartCoroutine(StartTrialRoutine(delay));
        }

        private IEnumerator StartTrialRoutine(float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            while (baseModule.levelAnimPlaying && !baseModule.LevelEnding)
            {
                yield return null;
            }
            if (baseModule.LevelEnding)
            {
                trialState = TrialState.Finished;
                yield break;
            }
            baseModule.BeginNextTrial();
            if (trialState == TrialState.Starting)
            {
                // No trial started (the level ended).
                trialState = TrialState.Finished;
            }
        }

        /// <summary>
        /// Ends the running trial with the result the module has for it, then plays the end
        /// animation and finishes the trial.
        /// </summary>
        protected internal virtual void EndTrial()
        {
            if (trialState != TrialState.Active)
            {
                return;
            }
            trialState = TrialState.Ending;
            baseModule.FinishTrial();
            trialEvents.InvokeTrialEnding();
            StartCoroutine(EndTrialRoutine());
        }

        private IEnumerator EndTrialRoutine()
        {
            yield return StartCoroutine(PlayTrialEndAnimationRoutine());
            baseModule.ClearTrial();
            trialEvents.InvokeTrialEnded();
            TrialFinished(baseModule.TimeBetweenTrials);
        }

        /// <summary>
        /// Called when the trial is over: the next trial starts after the pause, while the
        /// level has trials left (else the module ends the level).
        /// </summary>
        protected virtual void TrialFinished(float timeBetweenTrials = 0f)
        {
            trialState = TrialState.Finished;
            if (!baseModule.LevelEnding && baseModule.trialCountBehaviour.GetTrialsLeft() > 0)
            {
                StartTrial(timeBetweenTrials);
            }
        }

        /// <summary>
        /// The end of a trial as the player sees it: the right answers are shown when the level's
        /// feedback asks for it, then the objects are hidden.
        /// </summary>
        protected virtual IEnumerator PlayTrialEndAnimationRoutine()
        {
            bool showCorrect = baseModule.trialResult == TrialResult.CorrectOnFirst
                ? feedback.HasCorrectTrialFeedback
                : baseModule.trialResult != TrialResult.Canceled && feedback.wrongFeedback != TrialWrongFeedback.EndNoFeedback;
            yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(showCorrect, defaultTrialDelay));
        }
    }

    /// <summary>The events of the trial loop.</summary>
    public class TrialEvents
    {
        /// <summary>A trial's objects are in place.</summary>
        public event Action TrialStartedEvent;
        /// <summary>A trial ends: its result is final, its end animation is about to play.</summary>
        public event Action TrialEndingEvent;
        /// <summary>A trial's end animation is over and its objects are gone.</summary>
        public event Action TrialEndedEvent;

        internal void InvokeTrialStarted()
        {
            if (TrialStartedEvent != null)
            {
                TrialStartedEvent();
            }
        }

        internal void InvokeTrialEnding()
        {
            if (TrialEndingEvent != null)
            {
                TrialEndingEvent();
            }
        }

        internal void InvokeTrialEnded()
        {
            if (TrialEndedEvent != null)
            {
                TrialEndedEvent();
            }
        }
    }

    /// <summary>How the level answers right and wrong answers (its TrialCorrectFeedback and TrialWrongFeedback).</summary>
    public class TrialFeedback
    {
        public readonly TrialCorrectFeedback correctFeedback;
        public readonly TrialWrongFeedback wrongFeedback;
        /// <summary>Wrong answers allowed while ForceCorrect waits for the right one; 0 for no limit.</summary>
        public readonly int wrongAnswerLimitDuringForceCorrect;
        public readonly bool repeatSoundAfterWrong;

        public TrialFeedback(QuateVia.levels.GameLevel level)
        {
            if (level == null)
            {
                return;
            }
            correctFeedback = level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
            wrongFeedback = level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
            wrongAnswerLimitDuringForceCorrect = level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 0);
            repeatSoundAfterWrong = level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
        }

        public bool HasCorrectTrialFeedback
        {
            get { return correctFeedback != TrialCorrectFeedback.NoFeedback; }
        }

        public bool HasWrongTrialFeedback
        {
            get { return wrongFeedback != TrialWrongFeedback.EndNoFeedback; }
        }
    }
}
