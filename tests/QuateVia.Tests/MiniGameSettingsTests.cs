/*
 * Sets up a prepared host with a temporary data path, the Ekapeli initializer and a freshly
 * registered current player. Each test then deep-copies one level of the levels file, changes its
 * settings, starts it through GameHandler.StartLevel and runs engine frames until the mini-game
 * can be answered. RunUntil bounds every wait and fails the test on timeout. ClickTarget answers
 * as the robot does. The chooser test changes a shared level in place and puts the value back in a
 * finally block. Dispose saves player data before the data directory is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adaptation;
using QuateVia.game.Reward;
using QuateVia.Host;
using QuateVia.ingame;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace QuateVia.Tests
{
    /// <summary>
    /// The level settings where the game plays the level: a level of the levels file, changed in
    /// its settings, is started as the level selector starts one (GameHandler.StartLevel, its
    /// scene loaded as the host loads it), and the choosers pick the next level from the player's
    /// tries.
    /// </summary>
    public class MiniGameSettingsTests : IDisposable
    {
        /// <summary>
        /// StartLevel looks for a LetterSoundTest module, so this level must run that mini-game.
        /// </summary>
        private const string LEVEL = "Testing:LetterSoundTest";

        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaMiniGameSettingsTests_" + Guid.NewGuid().ToString("N"));
        private readonly Player player;

        public MiniGameSettingsTests()
        {
            // Reset here as well as in Dispose, so frames run by an earlier test carry nothing
            // into this one.
            EngineLoop.Reset();
            GameStart.Prepare(dataPath);
            NewStart.ReadUsersAgain();
            PlayerHandler.ClearLoadedPlayerCache();
            EkapeliInitializer.Initialize();
            player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            // The registration callback is ignored; the player is made current on the next line.
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            PlayerHandler.CurrentPlayer = player;
        }

        public void Dispose()
        {
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            PlayerHandler.ExitPlayer();
            // Runs while the directory still exists, so whatever it writes is removed with the
            // directory below.
            PlayerDataSaver.Instance.SaveToDisk();
            EngineLoop.Reset();
            PlayerHandler.ClearLoadedPlayerCache();
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        /// <summary>Starts the level with its settings changed, and waits until its first trial can be answered.</summary>
        private static LetterSoundTest StartLevel(Action<LevelSettings> adjust)
        {
            // The copy keeps the adjusted settings out of the shared level set that other tests
            // read.
            GameLevel level = GameLevels.Instance.GetLevel(LEVEL).DeepCopy();
            adjust(level.settings);
            Assert.True(GameHandler.Instance.StartLevel(level));
            LetterSoundTest game = null;
            // game is assigned inside the condition; the wait ends only when the module exists and
            // takes input, or after 600 frames.
            RunUntil(() => (game = GameModule.FindModule<LetterSoundTest>()) != null && game.IsInteractable(), 600);
            return game;
        }

        private static void RunUntil(Func<bool> condition, int maxFrames)
        {
            // The condition is checked before each frame, so no frame runs if it already holds.
            // The assert calls it once more, so any side effect in it, such as a click, runs an
            // extra time.
            for (int i = 0; i < maxFrames && !condition(); i++) EngineLoop.RunFrames(1);
            Assert.True(condition());
        }

        /// <summary>Clicks the running trial's target, as the robot clicks it.</summary>
        private static void ClickTarget(BaseTrialGame game)
        {
            BaseTrialObject item = MiniGameTests.ItemObject(game, true);
            // ItemObject can return null, and then nothing is clicked.
            if (item != null) MiniGameTests.Click(item.gameObject);
        }

        [Fact]
        public void TheStimulusReplaysOnlyAsOftenAsTheLevelAllows()
        {
            // Unanswered, the trial's instruction comes again after a second, as often as the level allows.
            LetterSoundTest game = StartLevel(s =>
            {
                s.trialSettings.allowedSoundReplays = 1;
                s.trialSettings.automatedReplayStimuliTime = 1f;
            });
            int replays = 0;
            // Starting true keeps the first instruction, already queued, from counting as a
            // replay; only a change from empty to queued counts.
            bool queued = true;
            for (int i = 0; i < 600; i++)
            {
                EngineLoop.RunFrames(1);
                if (game.trialSoundEngine.HasQueuedSounds() && !queued) replays++;
                queued = game.trialSoundEngine.HasQueuedSounds();
            }
            Assert.Equal(1, replays);
        }

        [Fact]
        public void AFailedLevelGetsItsFailedReward()
        {
            LetterSoundTest game = StartLevel(s =>
            {
                // NeverPass fails the level whatever is answered, so the failed reward type
                // decides the coins, not the constant 20.
                s.passSettings.levelPassType = LevelPassType.NeverPass;
                s.rewardSettings.rewardType = RewardType.ConstantCoins;
                s.rewardSettings.rewardParameter = "20";
                s.rewardSettings.failedRewardType = RewardType.Coins;
            });
            RunUntil(() =>
            {
                if (game != null && game.IsInteractable()) ClickTarget(game);
                // Unity's equality makes a destroyed module compare equal to null, so this ends
                // when the mini-game is torn down at the level's end.
                return game == null;
            }, 3000);
            MiniGameTests.RunUntilLevelSelectorStarts();
            Assert.Equal(0, player.playedLevels.GetTimesPassed());
            // The coins come from the correct trials through ConvertRewardCoins, confirming that
            // the failed reward replaced the constant one.
            Assert.Equal(BaseTrialGame.ConvertRewardCoins(game.adaptation.correctTrials), player.progress.CoinCount);
        }

        [Fact]
        public void TheScoreBarIgnoresPracticeTrialsWhenTheLevelSaysSo()
        {
            LetterSoundTest game = StartLevel(s => s.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true));
            // Marked as practice before its target is clicked, so the right answer must leave the
            // score bar at zero.
            game.activeTrial.practiceTrial = true;
            ClickTarget(game);
            Assert.Equal(0, game.scoreBar.CorrectClicks);
        }

        [Fact]
        public void AChooserThatCanSkipLevelsMovesPastALevelTriedItsSkipTries()
        {
            List<GameLevel> practice = GameLevels.Instance.GetStream("Practice").streamLevels;
            // Saved so the finally block can restore this shared level's value.
            int skipTries = practice[0].settings.passSettings.skipLevelAfterTries;
            practice[0].settings.passSettings.skipLevelAfterTries = 2;
            // Two tries with no pass, which matches the skip threshold of 2 set above.
            player.playedLevels.AddTimes(practice[0].FullName, 2, 0);
            try
            {
                LevelChooser keeping = new DefaultLevelChooser();
                // The default chooser keeps offering the unpassed first level however often it was
                // tried.
                Assert.Equal(practice[0].FullName, keeping.FindNextPlayLevels(1, null)[0].FullName);

                LevelChooser skipping = new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice");
                Assert.Equal(practice[1].FullName, skipping.FindNextPlayLevels(1, null)[0].FullName);
                // Skipping counts as a pass: the player's passes go from 0 to 1.
                Assert.Equal(1, player.playedLevels.GetTimesPassed());
            }
            finally
            {
                // The levels are the game's: the setting goes back for the tests after this one.
                practice[0].settings.passSettings.skipLevelAfterTries = skipTries;
            }
        }
    }
}
