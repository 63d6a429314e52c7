using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.Host;
using QuateVia.ingame;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.hurdling;
using QuateVia.ingame.segmentation;
using QuateVia.levelselector;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace QuateVia.Tests
{
    /// <summary>
    /// The mini-games played through the game's own code: each level is started as the level
    /// selector starts one (GameHandler.StartLevel with a level of the levels file, the module's
    /// scene loaded through Ekapeli and built by the host, GameStart), answered through the calls a click makes (one wrong answer,
    /// the rest right) until the game goes back to the level selector, and its result is checked
    /// in the player's data.
    /// </summary>
    public class MiniGameTests : IDisposable
    {
        private const float FRAME_TIME = 0.05f;

        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaMiniGameTests_" + Guid.NewGuid().ToString("N"));
        private readonly List<string> errors = new List<string>();
        private readonly Player player;
        private readonly float frameTime;

        public MiniGameTests()
        {
            EngineLoop.Reset();
            frameTime = EngineLoop.FrameTime;
            EngineLoop.FrameTime = FRAME_TIME;
            UnityEngine.Random.InitState(12345);
            // The build's scenes as the host fills them, and the game initialized as its first scene does.
            GameStart.Prepare(dataPath);
            NewStart.ReadUsersAgain();
            PlayerHandler.ClearLoadedPlayerCache();
            EkapeliInitializer.Initialize();
            Application.logMessageReceived += OnLog;

            player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Minipeli";
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            PlayerHandler.CurrentPlayer = player;
            EngineLoop.RunFrames(1);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            PlayerHandler.ExitPlayer();
            PlayerDataSaver.Instance.SaveToDisk();
            PlayerHandler.ClearLoadedPlayerCache();
            EngineLoop.Reset();
            EngineLoop.FrameTime = frameTime;
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
        }

        // ---- Starting a level, as the level selector does ----

        /// <summary>
        /// Starts the level (a copy of the levels file's level, changed by adjust) as the level
        /// selector does; the host builds its mini-game's scene.
        /// </summary>
        private T StartLevel<T>(string levelName, Action<GameLevel> adjust = null) where T : BaseTrialGame
        {
            GameLevel level = GameLevels.Instance.GetLevel(levelName).DeepCopy();
            if (adjust != null) adjust(level);
            Assert.True(GameHandler.Instance.StartLevel(level), "GameHandler starts " + levelName);
            T game = null;
            RunUntil(() => (game = Object.FindObjectOfType<T>()) != null, 100, "the module of " + levelName + " is loaded");
            return game;
        }

        /// <summary>Runs frames until the condition holds, failing after maxFrames.</summary>
        private static void RunUntil(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) EngineLoop.RunFrames(1);
            Assert.True(condition(), "timed out waiting until " + what);
        }

        /// <summary>Plays the level: each frame the answer step runs while the module can be answered, until the module is gone.</summary>
        private static void PlayUntilLevelEnds(BaseTrialGame game, Action answer, int maxFrames)
        {
            RunUntil(() =>
            {
                if (game != null && game.IsInteractable()) answer();
                return game == null;
            }, maxFrames, game.GetType().Name + " ends its level and the level selector starts");
        }

        /// <summary>
        /// Runs frames until the level selector that the game went back to has started, where the
        /// player sees the level's coins.
        /// </summary>
        internal static void RunUntilLevelSelectorStarts()
        {
            RunUntil(() => GameModule.FindModule<BaseLevelSelector>() != null, 100, "the level selector is loaded");
            EngineLoop.RunFrames(1);
        }

        private void AssertLevelSaved(int tries, int passes)
        {
            Assert.Equal(tries, player.playedLevels.GetTimesTriedAllLevels());
            Assert.Equal(passes, player.playedLevels.GetTimesPassed());
            Assert.Null(GameHandler.Instance.CurrentLevel);
        }

        /// <summary>
        /// A tap on the item: the mouse button is down for a frame (the idle pause sees it) and the
        /// item is clicked as the robot clicks it (its template's TestRobotClickable), so a template
        /// whose clicks reach no game code fails.
        /// </summary>
        internal static void Click(GameObject target)
        {
            Input.SetKeyDown(KeyCode.Mouse0);
            Assert.True(target.GetComponentInChildren<TestRobotClickable>().TryClick());
            EngineLoop.RunFrames(1);
            Input.SetKeyUp(KeyCode.Mouse0);
        }

        /// <summary>The active item object of the running trial showing a target (or a distractor).</summary>
        internal static BaseTrialObject ItemObject(BaseTrialGame game, bool target)
        {
            return game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o != null && o.Item != null
                && o.Item.isTarget == target && o.Item.canClick && o.ItemState == BaseTrialObject.TrialItemState.ACTIVE);
        }

        // ---- The games ----

        [Fact]
        public void LetterSoundTestLevelIsPlayedToItsEnd()
        {
            LetterSoundTest game = StartLevel<LetterSoundTest>("Testing:LetterSoundTest");
            LevelRewardSettings reward = game.levelSettings.rewardSettings;
            Assert.Equal(RewardType.ConstantCoins, reward.rewardType);
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                // Its ConstantCoins reward is paid at the level's end, not for the answers.
                Assert.Equal(0, player.progress.CoinCount);
                BaseTrialObject item = ItemObject(game, wrongGiven);
                if (item == null) return;
                Click(item.gameObject);
                wrongGiven = true;
            }, 2000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.adaptation.wrongTrials);
            Assert.True(game.adaptation.correctTrials >= 3);
            AssertLevelSaved(1, 1);
            RunUntilLevelSelectorStarts();
            Assert.Equal(BaseTrialGame.ConvertRewardCoins(int.Parse(reward.rewardParameter)), player.progress.CoinCount);
        }

        [Fact]
        public void BubbleGameLevelIsPlayedToItsEnd()
        {
            BubbleGame game = StartLevel<BubbleGame>("Testing:BubbleGame",
                level => level.moduleSettings.AddModuleParam(BubbleGame.ModuleParams.bubblingDuration, 3f));
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                foreach (BubbleTrialObject bubble in Object.FindObjectsOfType<BubbleTrialObject>())
                {
                    if (bubble.Item == null || bubble.ItemState != BaseTrialObject.TrialItemState.ACTIVE || !bubble.gameObject.IsClickable()) continue;
                    if (bubble.Item.isTarget || !wrongGiven)
                    {
                        wrongGiven |= !bubble.Item.isTarget;
                        // Clicked as the robot clicks it: the scene's bubble template carries its TestRobotClickable.
                        Assert.True(bubble.GetComponent<TestRobotClickable>().TryClick());
                        EngineLoop.RunFrames(1);
                    }
                }
            }, 4000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.itemMistakes.Values.Sum());
            RunUntilLevelSelectorStarts();
            // The right answers paid the level's coin reward.
            Assert.True(player.progress.CoinCount > 0);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void HurdlingGameLevelIsPlayedToItsEnd()
        {
            HurdlingGame game = StartLevel<HurdlingGame>("Testing:HurdlingGame");
            bool wrongGiven = false;
            var scoreBar = new List<string>();
            string raceTime = null;
            PlayUntilLevelEnds(game, () =>
            {
                BaseTrialObject item = ItemObject(game, wrongGiven);
                if (item == null) return;
                // The score bar as the screen shows it at each answer: the trials done and right.
                string shown = GameObject.Find("HurdlingGame/ScoreBar/done").GetComponent<TMP_Text>().text + " " + GameObject.Find("HurdlingGame/ScoreBar/right").GetComponent<TMP_Text>().text;
                if (scoreBar.LastOrDefault() != shown) scoreBar.Add(shown);
                raceTime = GameObject.Find("HurdlingGame/raceTimer/timerText").GetComponent<TMP_Text>().text;
                Click(item.gameObject);
                wrongGiven = true;
            }, 6000);

            Assert.True(wrongGiven);
            // The race timer runs from the start of the race.
            Assert.NotEqual("00:00.00", raceTime);
            Assert.Equal(1, game.wrongTrialsInLevel);
            // The wrong answer's item is put back in the queue: the bar's total grows with it. The
            // bar is read before each answer, once a trial.
            int trials = scoreBar.Count;
            Assert.Equal("0/" + (trials - 1) + " 0/" + (trials - 1), scoreBar[0]);
            Assert.Equal("1/" + trials + " 0/" + trials, scoreBar[1]);
            Assert.Equal((trials - 1) + "/" + trials + " " + (trials - 2) + "/" + trials, scoreBar.Last());
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void SegmentationTaskLevelIsPlayedToItsEnd()
        {
            // A right segmentation is only shown (and the level goes on) with the correct-answer
            // feedback, which the level's settings give.
            SegmentationTask game = StartLevel<SegmentationTask>("Testing:SegmentationTask");
            Button continueButton = (Button)typeof(SegmentationTask).GetField("continueFinishingButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
            bool wrongGiven = false;
            var sentences = new List<string>();
            RunUntil(() =>
            {
                if (game == null) return true;
                if (continueButton.gameObject.activeInHierarchy && continueButton.interactable)
                {
                    sentences.Add(game.trialText.text);
                    Assert.True(continueButton.GetComponents<TestRobotClickable>().Single().TryClick());
                }
                else if (game.IsInteractable() && game.AllowAdjustPins)
                {
                    if (!wrongGiven && PlaceWrongPin(game)) wrongGiven = true;
                    else if (game.applyButton.interactable) Assert.True(game.applyButton.GetComponents<TestRobotClickable>().Single().TryClick());
                    else PlaceRightPin(game);
                }
                return false;
            }, 3000, "the segmentation level ends");

            Assert.True(wrongGiven);
            Assert.Equal(1, game.adaptation.wrongTrials);
            // The wrong sentence comes again next, into which its right pin is put back.
            Assert.Equal(sentences[0], sentences[1]);
            // A segmentation level allows no mistakes, so the wrong sentence fails it.
            Assert.Equal(LevelPassType.MaxMistakes, game.levelSettings.passSettings.levelPassType);
            Assert.Equal(0, game.levelSettings.passSettings.levelPassParameter);
            AssertLevelSaved(1, 0);
        }

        [Fact]
        public void StoryGameLevelIsPlayedToItsEnd()
        {
            StoryGame game = StartLevel<StoryGame>("Testing:StoryGame");
            int trials = 0;
            PlayUntilLevelEnds(game, () =>
            {
                // The skip button appears once the sentence has been read; pressing it goes on.
                if (game.skipButton.activeSelf)
                {
                    trials++;
                    // A frame line is the sentence's picture, not a word.
                    Assert.DoesNotContain(game.itemTextPanel.GetComponentsInChildren<TMP_Text>(), t => t.text.Contains("frame"));
                    // With syllable marks on (the default), a word's syllables take turns in colour.
                    foreach (TMP_Text word in game.itemTextPanel.GetComponentsInChildren<TMP_Text>().Where(t => t.text.Contains("·")))
                    {
                        string[] syllables = word.text.Split("<#000000>·");
                        Assert.NotEqual(syllables[0].Substring(0, 9), syllables[1].Substring(0, 9));
                    }
                    game.skipButton.GetComponent<Button>().OnPointerClick(new PointerEventData(null));
                }
            }, 3000);

            Assert.Equal(2, trials);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void TempleGameLevelIsPlayedToItsEnd()
        {
            TempleGame game = StartLevel<TempleGame>("Testing:TempleGame", level => level.settings.adaptationSettings.trialCount = 5);
            bool wrongGiven = false;
            var scoreBar = new List<string>();
            PlayUntilLevelEnds(game, () =>
            {
                TempleTrialObject symbol = game.TrialSymbols.FirstOrDefault(s => s.Item.isTarget == wrongGiven
                    && s.ItemState == BaseTrialObject.TrialItemState.ACTIVE);
                if (symbol == null) return;
                // The score bar as the screen shows it at each answer: the trials done and right, out of five.
                string shown = GameObject.Find("TempleGame/ScoreBar/done").GetComponent<TMP_Text>().text + " " + GameObject.Find("TempleGame/ScoreBar/right").GetComponent<TMP_Text>().text;
                if (scoreBar.LastOrDefault() != shown) scoreBar.Add(shown);
                GameObject clickable = symbol.GetComponentsInChildren<EventDispatcher>().First(d => d.gameObject.IsClickable()).gameObject;
                Click(clickable);
                wrongGiven = true;
            }, 6000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.wrongTrialsInLevel);
            Assert.Equal(4, game.correctTrialsInLevel);
            Assert.Equal(new[] { "0/5 0/5", "1/5 0/5", "2/5 1/5", "3/5 2/5", "4/5 3/5" }, scoreBar);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void WordFormingLevelIsPlayedToItsEnd()
        {
            BaseWritingGame game = StartLevel<BaseWritingGame>("Testing:WordForming");
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                if (!game.AllowInteraction) return;
                int slot = game.GetFreeAnswerSlot();
                if (slot < 0)
                {
                    game.applyButton.OnPointerClick(new PointerEventData(null));
                    wrongGiven = true;
                    return;
                }
                // The first word is formed back to front, every other one in order.
                string[] pieces = game.activeTrial.firstTarget.name.Split('-');
                string piece = wrongGiven ? pieces[slot] : pieces[pieces.Length - 1 - slot];
                WordFormingItem block = game.trialItemFactory.activeTrialObjects.Cast<WordFormingItem>()
                    .First(b => string.Equals(b.Item.RichText, piece, StringComparison.OrdinalIgnoreCase) && !game.answer.Contains(b));
                EventDispatcher dispatcher = block.GetComponent<EventDispatcher>();
                dispatcher.OnMouseDown();
                dispatcher.OnMouseUp();
            }, 3000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.adaptation.wrongAnswers);
            Assert.True(game.adaptation.correctAnswers >= 3);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void LevelWithoutTrialContentIsReportedAndLeft()
        {
            LetterSoundTest game = StartLevel<LetterSoundTest>("Testing:LetterSoundTest", level => level.contentRawData.Clear());
            RunUntil(() => game == null, 200, "the empty level is left for the level selector");

            Assert.Contains(errors, e => e.Contains("has no trial content"));
            AssertLevelSaved(0, 0);
        }

        // ---- Segmentation: pins placed by clicks on the sentence ----

        /// <summary>A pin in the first space of the sentence that has none.</summary>
        private static bool PlaceRightPin(SegmentationTask game)
        {
            string text = game.trialText.text;
            List<int> pinned = game.usedPinsContainer.GetComponentsInChildren<Pin>().Select(p => p.pinIndex).ToList();
            for (int j = 1; j < text.Length - 1; j++)
            {
                if (text[j] != ' ' || pinned.Contains(j)) continue;
                ClickText(game, j - 1, j + 1);
                return true;
            }
            return false;
        }

        /// <summary>A pin between the second and the third letter of the sentence (inside its first word).</summary>
        private static bool PlaceWrongPin(SegmentationTask game)
        {
            int pinsBefore = game.usedPinsContainer.childCount;
            ClickText(game, 1, 2);
            return game.usedPinsContainer.childCount > pinsBefore;
        }

        /// <summary>A click on the sentence between the middles of two of its characters, as the robot clicks it.</summary>
        private static void ClickText(SegmentationTask game, int left, int right)
        {
            TMP_TextInfo info = game.trialText.textInfo;
            TMP_LineInfo line = info.lineInfo.First(l => l.firstCharacterIndex <= left && l.lastCharacterIndex >= right);
            Transform t = game.trialText.transform;
            float x1 = (t.TransformPoint(info.characterInfo[left].vertex_BL.position).x + t.TransformPoint(info.characterInfo[left].vertex_BR.position).x) * 0.5f;
            float x2 = (t.TransformPoint(info.characterInfo[right].vertex_BL.position).x + t.TransformPoint(info.characterInfo[right].vertex_BR.position).x) * 0.5f;
            float y = (t.TransformPoint(line.lineExtents.min).y + t.TransformPoint(line.lineExtents.max).y) * 0.5f;
            Vector3 screen = Game.GetGUICamera().WorldToScreenPoint(new Vector3((x1 + x2) * 0.5f, y, 0f));
            ExecuteEvents.Execute(game.trialText.gameObject, new PointerEventData(null) { position = screen }, ExecuteEvents.pointerClickHandler);
        }
    }
}
