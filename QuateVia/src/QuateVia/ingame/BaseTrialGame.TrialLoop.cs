using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace QuateVia.ingame
{
    /// <summary>
    /// The trial loop, the answers, the instructions and the level's end of BaseTrialGame.
    /// </summary>
    public abstract partial class BaseTrialGame
    {
        /// <summary>
        /// Starts the next trial (called by trialBehaviour). Ends the level when the adaptation
        /// has no trial left; a level that has no trial at all is an error of its content: it is
        /// reported and left as quit, without counting as played.
        /// </summary>
        internal void BeginNextTrial()
        {
            if (levelEnding)
            {
                return;
            }
            Trial trial = null;
            if (adaptation != null && !levelTimedOut)
            {
                try
                {
                    trial = adaptation.GetNextTrial();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (trial == null)
            {
                if (trialsPlayed == 0)
                {
                    Debug.LogError("Level " + (currentLevel != null ? currentLevel.FullName : "(none)") + " has no trial content");
                    EndLevelWithResult(LevelResult.Quit, LevelResultParams.LevelEndType.Aborted, true);
                }
                else
                {
                    EndLevel();
                }
                return;
            }

            trialsPlayed++;
            activeTrial = trial;
            trialResult = TrialResult.Undetermined;
            trialResultBefore = TrialResult.Undetermined;
            correctAnswerClickedTimesOnTrial = 0;
            wrongAnswerClickedTimesOnTrial = 0;
            trialStartTime = Time.time;
            trialSelectableTime = 0f;
            idleTime = 0f;
            soundReplaysOnTrial = 0;
            lastAnswer = null;
            if (itemBehaviour != null)
            {
                itemBehaviour.OnTrialStarted();
            }
            trialBehaviour.trialState = BaseTrialBehaviour.TrialState.Active;
            if (GameLogger.instance != null)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialStart,
                    new LogEventParameter("target", trial.firstTarget != null ? trial.firstTarget.loggingName : string.Empty));
            }
            GenerateTrial();
            trialBehaviour.trialEvents.InvokeTrialStarted();
        }

        /// <summary>
        /// Takes in the end of the running trial (called by trialBehaviour before its end
        /// animation): the adaptation, the score bar and the level's log get its result.
        /// </summary>
        internal void FinishTrial()
        {
            if (trialResult == TrialResult.Undetermined)
            {
                trialResult = TrialResult.Skipped;
            }
            if (adaptation != null)
            {
                try
                {
                    adaptation.TrialFinished(trialResult, correctAnswerClickedTimesOnTrial + wrongAnswerClickedTimesOnTrial);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (trialResult != TrialResult.Canceled && activeTrial != null && !activeTrial.practiceTrial)
            {
                ProtoMiniLogTrial logTrial = new ProtoMiniLogTrial();
                logTrial.target = activeTrial.firstTarget != null ? activeTrial.firstTarget.loggingName : string.Empty;
                logTrial.answer = lastAnswer;
                logTrial.answerWasCorrect = trialResult == TrialResult.CorrectOnFirst;
                logTrial.trialTime = Time.time - trialStartTime;
                logTrial.trialSelectableTime = trialSelectableTime;
                miniLog.trials.Add(logTrial);
            }
            if (trialBehaviour != null && ScoreBarCountsTrial)
            {
                scoreBar.EndTrial(trialResult, activeTrial != null && activeTrial.Items.Count > 1,
                    trialBehaviour.feedback.correctFeedback, trialBehaviour.feedback.wrongFeedback, trialCountBehaviour.GetTrialsLeft());
            }
            if (GameLogger.instance != null)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialEnd, new LogEventParameter("result", trialResult.ToString()));
            }
        }

        /// <summary>
        /// Clears the trial after its end animation (called by trialBehaviour): its objects go back
        /// to the pool and the trial is counted as right or wrong.
        /// </summary>
        internal void ClearTrial()
        {
            bool counted = activeTrial != null && !activeTrial.practiceTrial;
            ResetTrialObjects();
            activeTrial = null;
            if (counted && trialResult == TrialResult.Wrong)
            {
                wrongTrialsInLevel++;
            }
            else if (counted && trialResult == TrialResult.CorrectOnFirst)
            {
                correctTrialsInLevel++;
            }
        }

        /// <summary>Returns the objects of the trial to the pool.</summary>
        protected virtual void ResetTrialObjects()
        {
            if (trialItemFactory != null)
            {
                trialItemFactory.ResetTrialItems();
            }
        }

        /// <summary>Seconds between two trials, as the level sets it.</summary>
        internal float TimeBetweenTrials
        {
            get { return currentLevel != null ? currentLevel.settings.passSettings.trialPauseTimeout : 0f; }
        }

        /// <summary>Ends the running trial without a result (the level ends or is left).</summary>
        protected virtual void CancelTrial()
        {
            if (activeTrial == null || trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active)
            {
                return;
            }
            // Both are set, so a behaviour that works out its own result still sees the cancel.
            trialResultBefore = TrialResult.Canceled;
            trialResult = TrialResult.Canceled;
            if (trialSoundEngine != null)
            {
                trialSoundEngine.ClearQueue(true);
            }
            trialBehaviour.EndTrial();
        }

        /// <summary>Skips the running trial: it ends as skipped.</summary>
        internal virtual void SkipTrial()
        {
            if (activeTrial == null)
            {
                return;
            }
            trialResultBefore = trialResult;
            trialResult = TrialResult.Skipped;
            trialBehaviour.EndTrial();
        }

        /// <summary>
        /// Plays the trial's instruction again (the replay button, the automatic replay), unless
        /// sounds are queued or the level's allowed replays are used.
        /// </summary>
        protected internal virtual void ReplayStimuli()
        {
            if (activeTrial != null && trialSoundEngine != null && trialSoundEngine.IsQueueEmpty() && TakeSoundReplay())
            {
                PlayTrialInstruction(0f);
            }
        }

        /// <summary>
        /// One answer of the player: the adaptation is told, and the trial's result and the score
        /// bar follow it.
        /// </summary>
        protected internal void RegisterAnswer(string answer, bool correct)
        {
            lastAnswer = answer;
            idleTime = 0f;
            if (adaptation != null)
            {
                List<string> correctVisible = new List<string>();
                List<string> wrongVisible = new List<string>();
                foreach (BaseTrialObject trialObject in ActiveTrialObjects)
                {
                    if (trialObject != null && trialObject.Item != null && trialObject.ItemState == BaseTrialObject.TrialItemState.ACTIVE)
                    {
                        (trialObject.Item.isTarget ? correctVisible : wrongVisible).Add(trialObject.Item.loggingName);
                    }
                }
                try
                {
                    adaptation.PlayerSelectedAnswer(answer, correct, 1f, correctVisible, wrongVisible, trialSelectableTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            UpdateTrialResult(correct);
            if (correct && ScoreBarCountsTrial)
            {
                scoreBar.CorrectClick(trialResultBefore, trialResult);
            }
            else if (!correct && ScoreBarCountsTrial)
            {
                scoreBar.WrongClick(trialResultBefore, trialResult);
            }
            if (GameLogger.instance != null)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSelection,
                    new LogEventParameter("answer", answer ?? string.Empty), new LogEventParameter("correct", correct.ToString()));
            }
        }

        /// <summary>
        /// Moves the trial's result on by one answer: right on the first try while every answer was
        /// right, wrong from the first wrong answer on.
        /// </summary>
        protected internal void UpdateTrialResult(bool correct)
        {
            trialResultBefore = trialResult;
            if (!correct)
            {
                trialResult = TrialResult.Wrong;
            }
            else if (trialResult == TrialResult.Undetermined)
            {
                trialResult = TrialResult.CorrectOnFirst;
            }
        }

        /// <summary>
        /// A whole answer made of the trial's items (a formed word or sentence): it is registered,
        /// and a right answer ends the trial. After a wrong one the game lets the player try
        /// again or ends the trial.
        /// </summary>
        private void OnTrialAnswerSelected(string answer, bool correct)
        {
            if (activeTrial == null || trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active)
            {
                return;
            }
            if (correct)
            {
                correctAnswerClickedTimesOnTrial++;
                GiveCoinsForCoinsReward();
            }
            else
            {
                wrongAnswerClickedTimesOnTrial++;
                RecordItemMistake();
            }
            RegisterAnswer(answer, correct);
        }

        /// <summary>Counts a mistake against the trial's target (practice trials are not counted).</summary>
        protected virtual void RecordItemMistake()
        {
            if (activeTrial == null || activeTrial.practiceTrial || activeTrial.firstTarget == null)
            {
                return;
            }
            string key = activeTrial.firstTarget.loggingName;
            int mistakes;
            itemMistakes.TryGetValue(key, out mistakes);
            itemMistakes[key] = mistakes + 1;
        }

        /// <summary>Counts a wrong answer of the trial as the game counts its mistakes (for the item behaviour).</summary>
        internal void RecordItemMistakeOfTrial()
        {
            RecordItemMistake();
        }

        /// <summary>
        /// Counts a right answer (practice trials give none) for the level's end reward; in a level
        /// whose reward is coins (Coins or CollectCoins) its coin goes at once to the player's
        /// pending coins, which the level selector credits when the player is back there.
        /// </summary>
        protected internal void GiveCoinsForCoinsReward()
        {
            if (currentLevel == null || (activeTrial != null && activeTrial.practiceTrial) || PlayerHandler.CurrentPlayer == null)
            {
                return;
            }
            coinAnswersInLevel++;
            if (IsCoinsReward(currentLevel.settings.rewardSettings.rewardType))
            {
                AddPendingCoins(PlayerHandler.CurrentPlayer, ConvertRewardCoins(1));
            }
        }

        /// <summary>
        /// Adds coins to the player's pending coins (ProgressID.pendingCoins): BaseLevelSelector.Start
        /// credits them, and the adventure map flies them from the level's node to its counter.
        /// </summary>
        private static void AddPendingCoins(Player player, int coins)
        {
            player.progress.SetSetting(ProgressID.pendingCoins, player.progress.GetSetting(ProgressID.pendingCoins, 0) + coins);
        }

        /// <summary>The reward type, GameDefault read as the game's default reward.</summary>
        private static QuateVia.game.Reward.RewardType GameRewardType(QuateVia.game.Reward.RewardType rewardType)
        {
            return rewardType == QuateVia.game.Reward.RewardType.GameDefault && QuateVia.game.GameSettings.rewardSettings != null
                ? QuateVia.game.GameSettings.rewardSettings.defaultReward : rewardType;
        }

        /// <summary>Whether the reward pays a coin for each right answer (Coins or CollectCoins).</summary>
        private static bool IsCoinsReward(QuateVia.game.Reward.RewardType rewardType)
        {
            rewardType = GameRewardType(rewardType);
            return rewardType == QuateVia.game.Reward.RewardType.Coins || rewardType == QuateVia.game.Reward.RewardType.CollectCoins;
        }

        /// <summary>
        /// The reward of the level's end, by the level's reward settings (the failed ones for a
        /// failed level): ConstantCoins pays its parameter (the game's constantCoinsRewardAmount
        /// without one); a failed level's Coins pays the coins of its right answers, unless the
        /// level's reward gave them at once. They go to the player's pending coins.
        /// </summary>
        private void GiveLevelEndReward(Player player, bool passed)
        {
            LevelRewardSettings reward = currentLevel.settings.rewardSettings;
            QuateVia.game.Reward.RewardType rewardType = GameRewardType(passed ? reward.rewardType : reward.failedRewardType);
            string parameter = passed ? reward.rewardParameter : reward.failedRewardParameter;
            int coins = 0;
            if (rewardType == QuateVia.game.Reward.RewardType.ConstantCoins)
            {
                coins = string.IsNullOrEmpty(parameter) ? QuateVia.game.GameSettings.rewardSettings.constantCoinsRewardAmount
                    : int.Parse(parameter, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (IsCoinsReward(rewardType) && !IsCoinsReward(reward.rewardType))
            {
                coins = coinAnswersInLevel;
            }
            if (coins > 0)
            {
                AddPendingCoins(player, ConvertRewardCoins(coins));
            }
        }

        // ---- Instructions ----

        /// <summary>Plays the level's instructions, then starts the first trial.</summary>
        protected internal virtual void PlayLevelInstructionsAndStartTrial(float delay = 0.2f)
        {
            levelStartRequested = true;
            playingLevelInstructions = true;
            StartCoroutine(PlayLevelInstructionsAndStartTrialRoutine(delay));
        }

        private IEnumerator PlayLevelInstructionsAndStartTrialRoutine(float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            PlayLevelInstructions(() =>
            {
                if (playingLevelInstructions && GameLogger.instance != null && QuateVia.game.GameSettings.logging != null
                    && QuateVia.game.GameSettings.logging.fullLogs)
                {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
                }
                playingLevelInstructions = false;
                trialBehaviour.StartTrial(0f);
            });
        }

        /// <summary>
        /// Plays the level's instruction sounds one after another through the trial's queue and
        /// calls onFinished when they are over (at once when the level has none).
        /// </summary>
        protected void PlayLevelInstructions(Action onFinished)
        {
            levelStartRequested = true;
            playingLevelInstructions = true;
            if (GameLogger.instance != null)
            {
                GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
            }
            List<AudioClip> clips = new List<AudioClip>();
            if (levelSounds.levelInstructions != null)
            {
                foreach (AudioClip clip in levelSounds.levelInstructions)
                {
                    if (clip != null)
                    {
                        clips.Add(clip);
                    }
                }
            }
            if (clips.Count == 0 || trialSoundEngine == null)
            {
                if (onFinished != null)
                {
                    onFinished();
                }
                return;
            }
            for (int i = 0; i < clips.Count; i++)
            {
                SoundListener listener = null;
                if (i == clips.Count - 1 && onFinished != null)
                {
                    listener = sound => onFinished();
                }
                trialSoundEngine.QueueSound(clips[i], 0f, listener);
            }
        }

        /// <summary>
        /// Shows the trial's text instruction and, when the trial has no sound instruction of its
        /// own, makes its target's sound the instruction.
        /// </summary>
        protected void SetTrialInstruction()
        {
            if (activeTrial == null)
            {
                return;
            }
            if (trialInstructionText != null)
            {
                trialInstructionText.text = activeTrial.TextInstruction ?? string.Empty;
                trialInstructionText.gameObject.SetActive(!string.IsNullOrEmpty(activeTrial.TextInstruction));
            }
            TrialItem target = activeTrial.firstTarget;
            if (!activeTrial.HasInstructions() && target != null && target.HasItemSound)
            {
                activeTrial.AddSoundInstruction(new List<RandomSound> { target.FirstItemSound });
            }
        }

        /// <summary>
        /// Queues the trial's instruction (its first sound instruction, else its target's sound)
        /// after the delay. The listener is told when it is over; at once when there is nothing
        /// to play. clearQueue drops the sounds still queued first.
        /// </summary>
        protected void PlayTrialInstruction(float delay, SoundListener listener = null, bool clearQueue = true)
        {
            List<RandomSound> sounds = activeTrial != null ? activeTrial.GetSoundInstruction(0) : null;
            if ((sounds == null || sounds.Count == 0) && activeTrial != null && activeTrial.firstTarget != null
                && activeTrial.firstTarget.HasItemSound)
            {
                sounds = new List<RandomSound> { activeTrial.firstTarget.FirstItemSound };
            }
            if (clearQueue && trialSoundEngine != null)
            {
                trialSoundEngine.ClearQueue(false);
            }
            if (sounds == null || sounds.Count == 0 || trialSoundEngine == null)
            {
                if (listener != null)
                {
                    listener(null);
                }
                return;
            }
            if (GameLogger.instance != null && QuateVia.game.GameSettings.logging != null && QuateVia.game.GameSettings.logging.fullLogs)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
            }
            trialSoundEngine.QueueSounds(sounds, delay, listener);
        }

        // ---- Feedback on objects ----

        /// <summary>
        /// Marks the point of an answer on the object: a green or red burst of the level's
        /// highlight particles, and with shake a wrong object shakes.
        /// </summary>
        protected void HighlightPoint(GameObject itemObject, bool correct, bool shake = false)
        {
            if (itemObject == null)
            {
                return;
            }
            if (levelSounds.highlightParticles != null)
            {
                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                emitParams.position = itemObject.transform.position;
                emitParams.startColor = correct ? Color.green : Color.red;
                levelSounds.highlightParticles.Emit(emitParams, 1);
            }
            if (shake)
            {
                itemObject.AddOrGetComponent<Shake>().enabled = true;
            }
        }

        /// <summary>Fades the object's sprites and texts in or out over the duration, after the delay.</summary>
        protected void FadeItem(GameObject itemObject, bool fadeIn, float duration, float delay)
        {
            if (itemObject != null)
            {
                StartCoroutine(FadeItemRoutine(itemObject, fadeIn, duration, delay));
            }
        }

        private IEnumerator FadeItemRoutine(GameObject itemObject, bool fadeIn, float duration, float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            SpriteRenderer[] sprites = itemObject.GetComponentsInChildren<SpriteRenderer>(true);
            TMP_Text[] texts = itemObject.GetComponentsInChildren<TMP_Text>(true);
            float t = 0f;
            while (itemObject != null)
            {
                t += Time.deltaTime;
                float alpha = duration > 0f ? Mathf.Clamp01(t / duration) : 1f;
                if (!fadeIn)
                {
                    alpha = 1f - alpha;
                }
                foreach (SpriteRenderer sprite in sprites)
                {
                    Color c = sprite.color;
                    c.a = alpha;
                    sprite.color = c;
                }
                foreach (TMP_Text text in texts)
                {
                    Color c = text.color;
                    c.a = alpha;
                    text.color = c;
                }
                if (t >= duration)
                {
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>Returns the object to its factory's pool after the delay.</summary>
        protected void ResetTrialItemAfterDelay(GameObject itemObject, float delay)
        {
            if (itemObject != null)
            {
                StartCoroutine(ResetTrialItemAfterDelayRoutine(itemObject, delay));
            }
        }

        private IEnumerator ResetTrialItemAfterDelayRoutine(GameObject itemObject, float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            BaseTrialObject trialObject = itemObject != null ? itemObject.GetComponent<BaseTrialObject>() : null;
            if (trialObject != null && trialItemFactory != null)
            {
                trialItemFactory.ResetItemObject(trialObject);
            }
        }

        /// <summary>
        /// The trial's objects at its end: with showCorrect the right ones are marked; after the
        /// delay they all go back to the pool.
        /// </summary>
        internal virtual IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            if (itemBehaviour != null)
            {
                itemBehaviour.SetItemsClickable(false);
                if (showCorrect)
                {
                    itemBehaviour.ShowCorrectItems();
                }
            }
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            ResetTrialObjects();
        }

        // ---- The level's end ----

        /// <summary>
        /// Ends the level after the running trial: its result is worked out and saved, the ending
        /// animation plays, and after waitTime the level selector starts.
        /// </summary>
        protected internal virtual void EndLevel(float waitTime = 0.5f)
        {
            if (levelEnding)
            {
                return;
            }
            CancelTrial();
            LevelResult result = levelWasSkipped || IsLevelPassed() ? LevelResult.Passed : LevelResult.Failed;
            EndLevelWithResult(result, LevelResultParams.LevelEndType.Finished, true, waitTime);
        }

        /// <summary>Leaves the level unfinished (the player is leaving): it ends as quit and is not counted.</summary>
        public void AbortLevel()
        {
            if (levelEnding)
            {
                return;
            }
            CancelTrial();
            EndLevelWithResult(LevelResult.Quit, LevelResultParams.LevelEndType.Aborted, false);
        }

        /// <summary>The exit button leaves the level (as quit) for the level selector.</summary>
        public override bool ExitModule()
        {
            AbortLevel();
            DisableGUIButtons();
            BaseLevelSelector.StartLevelSelector();
            return true;
        }

        /// <summary>Whether the level's trials reach what the level's pass rule asks.</summary>
        protected virtual bool IsLevelPassed()
        {
            if (adaptation == null || currentLevel == null)
            {
                return false;
            }
            PassSettings pass = currentLevel.settings.passSettings;
            int correct = correctTrialsInLevel;
            int wrong = wrongTrialsInLevel;
            switch (pass.levelPassType)
            {
                case LevelPassType.Always:
                    return true;
                case LevelPassType.NeverPass:
                    return false;
                case LevelPassType.CorrectAnswersCount:
                case LevelPassType.CorrectAnswersCountAtEnd:
                    return correct >= pass.levelPassParameter;
                case LevelPassType.CorrectPercentage:
                    return correct + wrong > 0 && correct * 100 >= pass.levelPassParameter * (correct + wrong);
                case LevelPassType.MaxMistakes:
                    return wrong <= pass.levelPassParameter;
                default:
                    return adaptation.IsLevelPassed();
            }
        }

        /// <summary>Plays when the level has ended, before the level selector starts.</summary>
        protected virtual IEnumerator PlayEndingAnimationRoutine()
        {
            yield break;
        }

        private void EndLevelWithResult(LevelResult result, LevelResultParams.LevelEndType endType, bool returnToSelector, float waitTime = 0.5f)
        {
            levelEnding = true;
            Debug.Log("Level " + miniLog.levelName + " ended: " + result);
            miniLog.levelTime = levelTime;
            if (adaptation != null)
            {
                try
                {
                    adaptation.EndAdaptation(miniLog, result);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            List<LogEventParameter> resultParams = new List<LogEventParameter>();
            resultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelResult.ToString(), result.ToString()));
            resultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType.ToString(), endType.ToString()));
            if (currentLevel != null)
            {
                PassSettings pass = currentLevel.settings.passSettings;
                resultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType.ToString(), pass.levelPassType.ToString()));
                resultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter.ToString(), pass.levelPassParameter.ToString()));
            }
            resultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue.ToString(), correctTrialsInLevel.ToString()));
            if (LevelResultEvent != null)
            {
                LevelResultEvent(result, resultParams);
            }
            if (GameLogger.instance != null)
            {
                GameLogger.instance.LogLevelEvent(GameLogEventType.LevelEnd, resultParams.ToArray());
            }
            scoreBar.LevelFinished();

            if (result != LevelResult.Quit)
            {
                SaveLevelResult(result);
            }
            if (returnToSelector)
            {
                StartCoroutine(ReturnToLevelSelectorRoutine(waitTime));
            }
        }

        /// <summary>
        /// Gives the result to the player's data: a try of the level (and a pass, when passed or
        /// cheated), and the level's log to the player's stats and alerts.
        /// </summary>
        private void SaveLevelResult(LevelResult result)
        {
            Player player = PlayerHandler.CurrentPlayer;
            if (player == null || currentLevel == null)
            {
                Debug.LogWarning("No player to save the level result to");
                return;
            }
            bool passed = result == LevelResult.Passed || result == LevelResult.Cheated;
            player.progress.playedLevels.AddTimes(currentLevel.FullName, 1, passed ? 1 : 0);
            GiveLevelEndReward(player, passed);
            if (QuateVia.game.GameSettings.PlayerDataProcessor != null)
            {
                try
                {
                    QuateVia.game.GameSettings.PlayerDataProcessor.ProcessLevelResult(player, miniLog);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (GameHandler.Instance != null)
            {
                GameHandler.Instance.LevelFinished(currentLevel, result);
            }
        }

        private IEnumerator ReturnToLevelSelectorRoutine(float waitTime)
        {
            yield return StartCoroutine(PlayEndingAnimationRoutine());
            if (waitTime > 0f)
            {
                yield return new WaitForSeconds(waitTime);
            }
            if (trialSoundEngine != null)
            {
                trialSoundEngine.StopAllSounds(false);
            }
            BaseLevelSelector.StartLevelSelector();
        }
    }
}
