using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace QuateVia.ingame
{
    /// <summary>
    /// Base of the mini-games that play a level as a row of trials. The level is the one
    /// GameHandler started (GetLevelForTesting when the scene is opened on its own); its
    /// adaptation picks each trial. The loop: level instructions, then for each trial
    /// GenerateTrial, the player's answers (through itemBehaviour), EndTrial and the end
    /// animation (trialBehaviour), until no trial is left. The level's end gives its LevelResult
    /// to the player's data and returns to the level selector.
    /// </summary>
    public abstract partial class BaseTrialGame : GameModule
    {
        /// <summary>Module parameters that every trial game reads.</summary>
        public enum BaseModuleParams
        {
            [Template(typeof(TrialWrongFeedback))] TrialWrongFeedback,
            [Template(typeof(TrialCorrectFeedback))] TrialCorrectFeedback,
            [Template(typeof(bool))] RepeatSoundAfterWrong,
            [Template(typeof(int))] WrongAnswerCountLimitDuringForceCorrect,
            [Template(typeof(bool))] ScoreBarIgnoresPracticeTrials,
            [Template(typeof(bool))] ShowLevelSummary,
            [Template(typeof(float))] TrialSkipButtonTime,
            [Template(typeof(string))] CorrectItemSound,
            [Template(typeof(string))] CorrectOnFirstItemSound,
            [Template(typeof(string))] WrongItemSound,
            [Template(typeof(bool))] EnableAudioIndicatorInteraction,
        }

        [Header("BaseTrialGame")]
        public BaseTrialBehaviour trialBehaviour;
        public BaseItemBehaviour itemBehaviour;
        public BaseItemFactory trialItemFactory;
        public LevelSounds levelSounds = new LevelSounds();
        [Tooltip("Shows the trial's text instruction, when the scene has one.")]
        public TMP_Text trialInstructionText;
        [Tooltip("Shows the level's background picture, when the scene has one.")]
        public Image backgroundImage;

        /// <summary>The level being played.</summary>
        [NonSerialized] public GameLevel currentLevel;
        [NonSerialized] public AdaptationBase adaptation;
        /// <summary>The trial being played, or null between trials.</summary>
        [NonSerialized] public Trial activeTrial;
        [NonSerialized] public TrialResult trialResult;
        /// <summary>The trial's result before its latest change.</summary>
        [NonSerialized] public TrialResult trialResultBefore;
        [NonSerialized] public TrialCountBehaviour trialCountBehaviour;
        [NonSerialized] public TrialScoreBar scoreBar;
        /// <summary>Plays the trial's sounds (instructions, item sounds) in its own queue.</summary>
        [NonSerialized] public SoundEngine trialSoundEngine;
        /// <summary>Mistakes of the level per item (the logging name of the target).</summary>
        public readonly Dictionary<string, int> itemMistakes = new Dictionary<string, int>();

        /// <summary>Finished trials of the level answered wrong (practice trials left out).</summary>
        public int wrongTrialsInLevel { get; protected set; }

        /// <summary>Finished trials of the level answered right on the first try (practice trials left out).</summary>
        public int correctTrialsInLevel { get; protected set; }

        /// <summary>Raised once when the level ends, with its result and the parameters logged with it.</summary>
        public event Action<LevelResult, List<LogEventParameter>> LevelResultEvent;

        protected bool playingLevelInstructions;
        /// <summary>True keeps the level time (and its time-out) from running.</summary>
        protected bool pauseTimeOutTimer;
        /// <summary>A level animation runs; the trial and the level's end wait for it.</summary>
        protected internal bool levelAnimPlaying;
        protected internal bool levelWasSkipped;
        protected internal int correctAnswerClickedTimesOnTrial;
        protected internal int wrongAnswerClickedTimesOnTrial;
        protected PlayerAvatar playerAvatar;

        private ProtoMiniLog miniLog;
        private float levelTime;
        private float trialStartTime;
        private float trialSelectableTime;
        private float idleTime;
        private bool levelTimedOut;
        private bool levelEnding;
        private bool levelStartRequested;
        private int trialsPlayed;
        private string lastAnswer;
        private int soundReplaysOnTrial;
        /// <summary>Right answers of the level that a coins reward pays a coin for (practice trials left out).</summary>
        private int coinAnswersInLevel;

        /// <summary>The settings of the level being played.</summary>
        public LevelSettings levelSettings
        {
            get { return currentLevel != null ? currentLevel.settings : null; }
        }

        /// <summary>True once the level has started to end; no trial starts after that.</summary>
        public bool LevelEnding
        {
            get { return levelEnding; }
        }

        /// <summary>True once the level's time-out has passed; no new trial starts after that.</summary>
        public bool LevelTimedOut
        {
            get { return levelTimedOut; }
        }

        /// <summary>The face of the player's avatar, or null without an avatar.</summary>
        protected BaseAvatarExpressions PlayerAvatarExpressions
        {
            get { return playerAvatar != null ? playerAvatar.GetComponentInChildren<BaseAvatarExpressions>(true) : null; }
        }

        protected static Ekapeli EkapeliInstance
        {
            get { return Ekapeli.EkapeliInstance; }
        }

        /// <summary>The objects of the running trial that the player answers with.</summary>
        protected internal virtual IList<BaseTrialObject> ActiveTrialObjects
        {
            get
            {
                return trialItemFactory != null && trialItemFactory.activeTrialObjects != null
                    ? (IList<BaseTrialObject>)trialItemFactory.activeTrialObjects
                    : new List<BaseTrialObject>();
            }
        }

        /// <summary>
        /// The level played when the scene is opened without one (from the editor or a test
        /// run): each game builds its own.
        /// </summary>
        public abstract GameLevel GetLevelForTesting();

        /// <summary>Fills the objects of the running trial and returns its items.</summary>
        protected internal virtual List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();
            if (trialItemFactory != null && itemBehaviour != null)
            {
                trialItemFactory.GenerateTrial(activeTrial, new GameEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked));
            }
            PlayTrialInstruction(0f);
            return activeTrial.Items;
        }

        /// <summary>Whether the items may use the player's custom fonts.</summary>
        public virtual bool SupportsCustomFonts()
        {
            return true;
        }

        protected virtual void Awake()
        {
            trialSoundEngine = GetComponent<SoundEngine>();

            currentLevel = GameHandler.Instance != null ? GameHandler.Instance.CurrentLevel : null;
            if (currentLevel == null)
            {
                try
                {
                    currentLevel = GetLevelForTesting();
                }
                catch (Exception e)
                {
                    Debug.LogError(GetType().Name + " has no level to play: " + e.Message);
                }
            }

            if (currentLevel != null)
            {
                try
                {
                    adaptation = AdaptationBase.CreateAdaptation(currentLevel);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    adaptation = null;
                }
            }

            trialCountBehaviour = new TrialCountBehaviour(this);
            scoreBar = new TrialScoreBar();
            playerAvatar = FindObjectOfType<PlayerAvatar>();
            if (itemBehaviour != null)
            {
                itemBehaviour.itemEvents.TrialSelectedEvent += OnTrialAnswerSelected;
            }
        }

        protected virtual void Start()
        {
            levelTime = 0f;
            miniLog = new ProtoMiniLog();
            miniLog.levelName = currentLevel != null ? currentLevel.FullName : GetType().Name;
            miniLog.startDate = DateTime.UtcNow.Ticks;

            LoadLevelSounds();
            HandleAudioSpeed();
            if (currentLevel != null)
            {
                LevelRewardSettings reward = currentLevel.settings.rewardSettings;
                scoreBar.Initialize(reward.scoreMeterType, trialCountBehaviour.GetTrialsLeft(), reward.scoreMeterProgressType);
            }
            if (GameLogger.instance != null)
            {
                GameLogger.instance.LogLevelEvent(GameLogEventType.LevelStart, new LogEventParameter("level", miniLog.levelName));
            }
            StartCoroutine(StartLevelUnlessStartedRoutine());
        }

        /// <summary>
        /// Most games start their level from Start (PlayLevelInstructionsAndStartTrial, or their own
        /// start that holds the level timer meanwhile); a game that does neither has its level
        /// started one frame later.
        /// </summary>
        private IEnumerator StartLevelUnlessStartedRoutine()
        {
            yield return null;
            if (!levelStartRequested && !pauseTimeOutTimer && !playingLevelInstructions && !levelEnding
                && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.NotStarted)
            {
                PlayLevelInstructionsAndStartTrial();
            }
        }

        protected virtual void Update()
        {
            if (levelEnding || Game.Paused)
            {
                return;
            }

            if (!pauseTimeOutTimer && !playingLevelInstructions)
            {
                levelTime += Time.deltaTime;
                UpdateLevelTimeOut();
            }

            if (activeTrial != null && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
            {
                UpdateActiveTrial();
            }
            else if (activeTrial == null && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished
                     && trialCountBehaviour.GetTrialsLeft() <= 0)
            {
                // The last trial is over (the behaviour decides when the next one would start).
                EndLevel();
            }
        }

        protected virtual void OnDestroy()
        {
            if (itemBehaviour != null)
            {
                itemBehaviour.itemEvents.TrialSelectedEvent -= OnTrialAnswerSelected;
            }
            if (trialSoundEngine != null && trialSoundEngine != SoundEngine.Instance)
            {
                trialSoundEngine.StopAllSounds(false);
            }
        }

        private void UpdateLevelTimeOut()
        {
            float timeOut = currentLevel != null ? currentLevel.settings.passSettings.levelTimeOut : 0f;
            if (levelTimedOut || timeOut <= 0f || levelTime < timeOut)
            {
                return;
            }
            levelTimedOut = true;
            Debug.Log("Level time-out after " + levelTime + " s");
            if (GameLogger.instance != null)
            {
                GameLogger.instance.LogLevelEvent(GameLogEventType.LevelTimeOut);
            }
            if (currentLevel.settings.passSettings.strictLevelTimeOut && activeTrial != null)
            {
                CancelTrial();
            }
        }

        /// <summary>Counts the trial's time, and handles its time-out and the automatic replay.</summary>
        private void UpdateActiveTrial()
        {
            if (!IsInteractable())
            {
                return;
            }
            trialSelectableTime += Time.deltaTime;
            idleTime += Time.deltaTime;

            TrialSettings settings = currentLevel.settings.trialSettings;
            if (settings.trialTimeout > 0f && trialSelectableTime > settings.trialTimeout + settings.trialTimeoutDelay)
            {
                if (GameLogger.instance != null)
                {
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialTimeOut);
                }
                if (trialResult == TrialResult.Undetermined)
                {
                    UpdateTrialResult(false);
                }
                trialBehaviour.EndTrial();
            }
            else if (settings.automatedReplayStimuliTime > 0f && idleTime > settings.automatedReplayStimuliTime)
            {
                idleTime = 0f;
                ReplayStimuli();
            }
        }

        /// <summary>
        /// Whether the player may answer now: a trial runs, and no instruction, animation or pause
        /// holds it.
        /// </summary>
        public bool IsInteractable()
        {
            return !Game.Paused && !levelEnding && activeTrial != null
                   && trialBehaviour != null && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active
                   && !trialBehaviour.trialAnimPlaying && !levelAnimPlaying && !playingLevelInstructions;
        }

        /// <summary>
        /// Counts a replay of the trial's stimulus, or returns false when the trial has used the
        /// replays that the level's allowedSoundReplays gives (0: none, manual or automatic).
        /// </summary>
        protected bool TakeSoundReplay()
        {
            int allowed = currentLevel != null ? currentLevel.settings.trialSettings.allowedSoundReplays : -1;
            if (allowed >= 0 && soundReplaysOnTrial >= allowed)
            {
                return false;
            }
            soundReplaysOnTrial++;
            return true;
        }

        /// <summary>False for a practice trial of a level whose score bar ignores practice trials.</summary>
        private bool ScoreBarCountsTrial
        {
            get { return activeTrial == null || !activeTrial.practiceTrial || !GetModuleParam(BaseModuleParams.ScoreBarIgnoresPracticeTrials, false); }
        }

        /// <summary>A module parameter of the level, or the default when the level does not set it.</summary>
        protected T GetModuleParam<T>(Enum key, T defaultValue)
        {
            return currentLevel != null ? currentLevel.moduleSettings.GetModuleParam(key, defaultValue) : defaultValue;
        }

        /// <summary>
        /// Gives a level made for testing the feedback that the players' levels have, unless it
        /// sets its own: the right answer shown after a wrong one, and the sound repeated.
        /// </summary>
        public static void ApplyFeedbackTestSettings(GameLevel level)
        {
            ModuleSettings settings = level.moduleSettings;
            if (!settings.HasModuleParam(BaseModuleParams.TrialWrongFeedback))
            {
                settings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
            }
            if (!settings.HasModuleParam(BaseModuleParams.TrialCorrectFeedback))
            {
                settings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
            }
            if (!settings.HasModuleParam(BaseModuleParams.RepeatSoundAfterWrong))
            {
                settings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
            }
        }

        /// <summary>Coins for a reward counted in gems, as the game's reward settings weigh them.</summary>
        public static int ConvertRewardCoins(int rewardGems)
        {
            float multiplier = QuateVia.game.GameSettings.rewardSettings != null ? QuateVia.game.GameSettings.rewardSettings.rewardCoinMultiplier : 1f;
            return Mathf.Max(0, Mathf.RoundToInt(rewardGems * multiplier));
        }

        /// <summary>Shows the level's own background picture when the level names one.</summary>
        protected void UseTemplateBackground()
        {
            string background = currentLevel != null ? currentLevel.settings.background : null;
            if (string.IsNullOrEmpty(background) || backgroundImage == null)
            {
                return;
            }
            int dot = background.LastIndexOf('.');
            string name = dot > background.LastIndexOf('/') && dot > 0 ? background.Substring(0, dot) : background;
            Sprite sprite = ResourceList.Instance.GetSprite(name);
            if (sprite != null)
            {
                backgroundImage.sprite = sprite;
                backgroundImage.enabled = true;
            }
        }

        /// <summary>
        /// Follows the test robot: while it runs the trial's sounds go through the game's output,
        /// whose pitch Ekapeli raises to the robot's speed.
        /// </summary>
        protected void HandleAudioSpeed()
        {
            testRobotActive = EkapeliInstance != null && EkapeliInstance.testRobotActive;
            if (trialSoundEngine != null && trialSoundEngine != SoundEngine.Instance)
            {
                trialSoundEngine.defaultAudioMixerGroup = SoundEngine.Instance.defaultAudioMixerGroup;
            }
        }

        internal override void SetTestRobotActive(bool testRobotActive)
        {
            base.SetTestRobotActive(testRobotActive);
            HandleAudioSpeed();
        }

        /// <summary>Points the guide wisp at the module's current target (modules that have one).</summary>
        internal void UpdateWisp()
        {
            ITextClickingModule textModule = this as ITextClickingModule;
            if (textModule != null)
            {
                CurrentWispTarget = textModule.GetWispTarget();
            }
        }

        /// <summary>Where the guide wisp points now, or null.</summary>
        public WispTarget CurrentWispTarget { get; private set; }

        private void LoadLevelSounds()
        {
            levelSounds.correctItemSound = LoadSoundParam(BaseModuleParams.CorrectItemSound, levelSounds.correctItemSound);
            levelSounds.correctOnFirstItemSound = LoadSoundParam(BaseModuleParams.CorrectOnFirstItemSound, levelSounds.correctOnFirstItemSound);
            levelSounds.wrongItemSound = LoadSoundParam(BaseModuleParams.WrongItemSound, levelSounds.wrongItemSound);
        }

        private AudioClip LoadSoundParam(BaseModuleParams key, AudioClip defaultClip)
        {
            string path = GetModuleParam<string>(key, null);
            return string.IsNullOrEmpty(path) ? defaultClip : new RandomSound(path).GetClip();
        }
    }
}
