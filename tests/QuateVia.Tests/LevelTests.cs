/*
 * Each test points the persistent data path at its own temporary directory, then creates the
 * Ekapeli data storage, settings and level set, and reads levels either by template name or by
 * "Stream:Level" name. The chooser test gives a fresh player recorded tries, and the dimension
 * test feeds trial results to an adaptation built from a template level. Dispose exits that
 * player, clears the player cache and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.files;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	/// <summary>
	/// Levels built from templates and the levels file, the Ekapeli level chooser, and the
	/// dimension adaptation, through the game's own code.
	/// </summary>
	public class LevelTests : IDisposable
	{
		/// <summary>
		/// The GUID makes the directory name unique per test instance, so tests never share files.
		/// </summary>
		private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaLevelTests_" + Guid.NewGuid().ToString("N"));

		public LevelTests()
		{
			// Set first, so every later step of the constructor runs with the temporary directory
			// as the data path.
			Application.persistentDataPath = dataPath;
			DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
			GameSettings.LoadSettings(GameID.Ekapeli);
			GameLevels.CreateInstance();
		}

		public void Dispose()
		{
			// The player made here, and its changed progress, stay out of the next tests.
			PlayerHandler.ExitPlayer();
			PlayerHandler.ClearLoadedPlayerCache();
			Application.persistentDataPath = null;
			if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
		}

		[Fact]
		public void TemplateLevelHasTheTemplateSettings()
		{
			// A level named after a template takes that template's settings, which the asserts
			// below check.
			GameLevel level = new GameLevel("TempleGame");
			Assert.Equal(IngameModule.TempleGame, level.settings.moduleSettings.gameModule);
			Assert.Equal(AdaptationType.TempleGameAdaptation, level.settings.adaptationSettings.adaptation);
			Assert.Equal(LevelPassType.CorrectPercentage, level.settings.passSettings.levelPassType);
			Assert.Equal(80, level.settings.passSettings.levelPassParameter);
			Assert.Equal("20", level.settings.rewardSettings.rewardParameter);

			// The levels file: every template level has content, and a settings line overrides
			// its template.
			List<GameLevel> templates = GameLevels.Instance.GetStream("Templates").streamLevels;
			// A loose lower bound, not an exact count of the file's templates.
			Assert.True(templates.Count > 100);
			Assert.All(templates, l => Assert.NotEmpty(l.contentRawData));
			// Every level of the played streams has a mini-game with a scene in the build.
			foreach (GameLevel played in GameLevels.Instance.AllLevels.Where(l => !l.FullName.StartsWith("Templates:")))
			{
				// The module's enum name must parse as a SceneName member; the level's full name
				// is the failure message.
				Assert.True(Enum.TryParse(played.moduleSettings.gameModule.ToString(), out SceneName scene), played.FullName);
			}
			GameLevel bubbles = GameLevels.Instance.GetLevel("Testing:BubbleGame");
			Assert.Equal(IngameModule.BubbleGame, bubbles.moduleSettings.gameModule);
			Assert.Equal(2, bubbles.settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0));
		}

		[Fact]
		public void EkapeliChooserMovesOnAfterALevelIsPassed()
		{
			// A new player with no recorded tries; Dispose exits it.
			PlayerHandler.CurrentPlayer = new Player(880001);
			var chooser = GameSettings.levelSelection.levelChooser;

			GameLevel first = chooser.FindNextPlayLevels(1, null, null)[0];
			Assert.Equal("Practice:Level 1", first.FullName);

			// Records one try with one pass of the first level, so the chooser moves to the
			// second.
			PlayerHandler.CurrentPlayer.progress.playedLevels.AddTimes(first.FullName, 1, 1);
			GameLevel next = chooser.FindNextPlayLevels(1, null, null)[0];
			Assert.Equal("Practice:Level 2", next.FullName);
		}

		[Fact]
		public void DimensionAdaptationMovesUpAfterRightAnswersAndDownAfterWrong()
		{
			GameLevel level = new GameLevel("Classic-Dimension");
			level.contentRawData.AddRange(new[] { "a | o u", "i | e y", "s | z k", "m | n l", "k | t p" });
			level.settings.adaptationSettings.trialCount = 20;
			// CreateAdaptation builds the adaptation from the level's settings; the cast holds
			// only because this template uses the dimension adaptation.
			var adaptation = (DimensionAdaptation)AdaptationBase.CreateAdaptation(level);
			Assert.Equal(0, adaptation.Position);

			// Each run of ADVANCE_AFTER first-try correct answers moves Position up by one, so two
			// runs take it from 0 to 2.
			for (int i = 0; i < 2 * DimensionAdaptation.ADVANCE_AFTER; i++)
			{
				Trial trial = adaptation.GetNextTrial();
				Assert.NotNull(trial.firstTarget);
				adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
			}
			Assert.Equal(2, adaptation.Position);

			adaptation.GetNextTrial();
			// One wrong answer moves it down one step, from 2 to 1.
			adaptation.TrialFinished(TrialResult.Wrong, 2);
			Assert.Equal(1, adaptation.Position);
		}
	}
}
