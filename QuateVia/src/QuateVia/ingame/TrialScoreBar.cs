/*
 * Tallies clicks and trial outcomes for a level and forwards each event, in arrival order, to
 * every ScoreBarSystem gathered once in the constructor; bars created later never receive events.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame.scorebar;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// The level's score: counts the right and wrong answers and trials and passes each of them
    /// on to the score bars of the scene (its ScoreBarSystem components).
    /// </summary>
    public class TrialScoreBar
    {
        private readonly List<ScoreBarSystem> bars = new List<ScoreBarSystem>();

        public int CorrectClicks { get; private set; }
        public int WrongClicks { get; private set; }
        public int CorrectTrials { get; private set; }
        public int WrongTrials { get; private set; }

        public TrialScoreBar()
        {
            // ScoreBarSystem is an interface, which Unity's FindObjectsOfType cannot search for,
            // so all MonoBehaviours are scanned and cast; by default inactive objects are not
            // returned, so their bars are skipped.
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                ScoreBarSystem bar = behaviour as ScoreBarSystem;
                if (bar != null)
                {
                    bars.Add(bar);
                }
            }
        }

        public void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType)
        {
            foreach (ScoreBarSystem bar in bars)
            {
                bar.Initialize(scoreMeterType, trialCount, progressType);
            }
        }

        public void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiceTrial = true)
        {
            // The local counter rises before the bars are told, so it also counts clicks when the
            // scene has no bars.
            CorrectClicks++;
            foreach (ScoreBarSystem bar in bars)
            {
                bar.CorrectClick(trialResultBefore, trialResultAfter, isMultipleChoiceTrial);
            }
        }

        public void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiceTrial = true)
        {
            WrongClicks++;
            foreach (ScoreBarSystem bar in bars)
            {
                bar.WrongClick(trialResultBefore, trialResultAfter, isMultipleChoiceTrial);
            }
        }

        public void EndTrial(TrialResult result, bool isMultipleChoiceTrial, TrialCorrectFeedback correctFeedback,
            TrialWrongFeedback wrongFeedback, int trialsLeft)
        {
            // Only CorrectOnFirst adds to CorrectTrials and only Wrong adds to WrongTrials; any
            // other result changes neither count but still reaches every bar.
            if (result == TrialResult.CorrectOnFirst)
            {
                CorrectTrials++;
            }
            else if (result == TrialResult.Wrong)
            {
                WrongTrials++;
            }
            foreach (ScoreBarSystem bar in bars)
            {
                bar.EndTrial(result, isMultipleChoiceTrial, correctFeedback, wrongFeedback, trialsLeft);
            }
        }

        public void LevelFinished()
        {
            foreach (ScoreBarSystem bar in bars)
            {
                bar.LevelFinished();
            }
        }
    }
}
