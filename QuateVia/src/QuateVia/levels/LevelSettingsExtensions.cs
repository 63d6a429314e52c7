/*
 * Builds a level's configuration in layers, writing into the LevelSettings object it is given.
 * GetOverrideLevelIcon maps a mini-game to an icon path. SetBaseSettings stores that icon and then
 * writes the defaults of one IngameModule into the settings' module, adaptation, pass, reward,
 * analysis, trial and item sections. SetGameSettings then applies per-edition rules keyed by
 * GameID, and for some editions calls SetAllReadLevelPassCriteria, which picks pass thresholds and
 * coin rewards from the levelIntention, gameModule and adaptation already stored. Besides the
 * settings argument, the code reads GameSettings.rewardSettings.defaultReward,
 * LaunchConfig.Instance.gameID and Game.IsDebugBuild.
 */
using System;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.balloongame;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.freestyleforming;
using QuateVia.ingame.laddergame;
using QuateVia.game.Logging;
using UnityEngine;

namespace QuateVia.levels {
/// <summary>
/// Holds no state of its own. Each method changes only the LevelSettings passed in, so calling them
/// again on the same object works on whatever the previous call left behind.
/// </summary>
public static class LevelSettingsExtensions {
    /// <summary>
    /// Returns a resource path for the few modules that have their own icon, and null for all
    /// others. For example, PlainClassicGame gives LevelIcons/ClassicGame.png while ClassicGame
    /// gives null. Related variants share one path: both ladder modules, and both balloon modules.
    /// It is public and not an extension, so callers can use it without a LevelSettings.
    /// </summary>
    public static string GetOverrideLevelIcon(IngameModule gameModule)
    {
        switch (gameModule)
        {
            case IngameModule.StoryDemo:
                return "LevelIcons/StoryGame";
            case IngameModule.LadderGameClassic:
            case IngameModule.LadderGameModern:
                return "LevelIcons/LadderGame.png";
            case IngameModule.BalloonGameClassic:
            case IngameModule.BalloonGameContinuous:
                return "LevelIcons/BalloonGame.png";
            case IngameModule.LetterSoundTestGrouped:
                return "LevelIcons/LetterSoundTest.png";
            case IngameModule.FreestyleForming:
                return "LevelIcons/SentenceForming.png";
            case IngameModule.PlainClassicGame:
                return "LevelIcons/ClassicGame.png";
            // Null is also returned for many modules that SetBaseSettings does support, such as
            // ClassicGame, StoryGame and FluencyTest.
            default:
                return null;
        }
    }
    
    /// <summary>
    /// Resets a level to the defaults of one mini-game type. Fields that a case does not set keep
    /// their previous values. Any module without a case throws ArgumentException, so every new
    /// IngameModule needs an entry here.
    /// </summary>
    public static void SetBaseSettings(this LevelSettings settings, IngameModule ingameModule)
    {
        // Set before the switch, so a module without an icon override gets null rather than
        // keeping an earlier icon.
        settings.levelIcon = GetOverrideLevelIcon(ingameModule);

        // Each case first stores moduleSettings.gameModule, usually the module passed in.
        // StoryDemo and WordFormingGame are the exceptions and store another value. A case writes
        // only the fields it lists, so ClassicGame, for example, changes two fields and leaves
        // adaptation, pass rules and rewards as they were.
        switch (ingameModule) {
            // An assessment setup: items in fixed order, failed practice trials repeated, no score
            // meter, no reward, and the level always passes. The trio of pass Always,
            // levelPauseTimeout 10 and trialPauseTimeout 0 recurs in the other assessment cases
            // below, such as LetterSoundTest and AuditoryDetection.
            case IngameModule.FluencyTest:
                settings.moduleSettings.gameModule = IngameModule.FluencyTest;
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);

                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                // maxItems matches maxItemsOnScreen so that every item in a trial fits on screen
                // at once.
                settings.adaptationSettings.maxItems = 2;
                settings.moduleSettings.maxItemsOnScreen = 2;
                // Wrong answers use EndShowCorrect and correct answers use ShowCorrect. This is
                // the most common feedback pair in this switch. DialogueGame, TempleGame,
                // ClimbingGame and PhonologyTaskUI use DisableAnswer for wrong answers instead.
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = Reward.RewardType.None;
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            
            // JoinDemo, StoryDemo, SelectionDemo and MinimalPairDemo all set the same five values:
            // pass Always, no reward, no score meter, DEMO intention and trialPauseTimeout 0. They
            // differ in adaptation, in the module StoryDemo stores, and in the two fixedOrder
            // params that MinimalPairDemo adds.
            case IngameModule.JoinDemo:
                settings.moduleSettings.gameModule = IngameModule.JoinDemo;
                settings.adaptationSettings.adaptation = AdaptationType.JoinDemoAdaptation;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            
            case IngameModule.StoryDemo:
                // StoryDemo runs the StoryGame module with the demo adaptation. Its icon still
                // comes from the StoryDemo entry above.
                settings.moduleSettings.gameModule = IngameModule.StoryGame;
                settings.adaptationSettings.adaptation = AdaptationType.StoryDemoAdaptation;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.trialPauseTimeout = 0;
                break;

            // Uses GroupedSetsAdaptation without any adaptation params of its own, unlike
            // MinimalPairDemo below, which adds fixedOrder and fixedOrderItems.
            case IngameModule.SelectionDemo:
                settings.moduleSettings.gameModule = IngameModule.SelectionDemo;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.trialPauseTimeout = 0;
                break;

            case IngameModule.MinimalPairDemo:
                settings.moduleSettings.gameModule = IngameModule.MinimalPairDemo;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                settings.passSettings.trialPauseTimeout = 0;
                break;

            // Sets only the module and the LEVEL intention. Adaptation, maxItemsOnScreen, pass and
            // reward keep the values the settings already held. PlainClassicGame below differs
            // only in its maxItemsOnScreen of -1 and in having an icon override.
            case IngameModule.ClassicGame:
                settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;

            case IngameModule.PlainClassicGame:
                settings.moduleSettings.gameModule = IngameModule.PlainClassicGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                // The value -1 is also written by both letter-sound test cases.
                settings.moduleSettings.maxItemsOnScreen = -1;
                break;
            // Like StoryDemo, this stores StoryGame, but it uses StoryAdaptation and a constant
            // coin reward. rewardParameter is a string, here "5". The intention stays DEMO, so
            // SetAllReadLevelPassCriteria does not take its assessment branch for these levels.
            case IngameModule.StoryGame:
                settings.moduleSettings.gameModule = IngameModule.StoryGame;
                settings.adaptationSettings.adaptation = AdaptationType.StoryAdaptation;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                settings.rewardSettings.rewardParameter = "5";
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            
            // An assessment scored with SAT_NO_CORRECT_ITEMS. Knowledge is stored, items are
            // shuffled, and the score meter progress counts correct and incorrect answers.
            case IngameModule.LetterSoundTest:
                settings.moduleSettings.gameModule = IngameModule.LetterSoundTest;
                settings.adaptationSettings.adaptation = AdaptationType.LetterSoundTestAdaptation;
                settings.analysisSettings.analysisMethod = AnalysisMethod.SAT_NO_CORRECT_ITEMS;
                // Set to 10 here, as in LetterSoundTestGrouped and PictureMatchingGame. FrogGame
                // is the only base case that sets automatedReplayStimuliTime to 0.
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.storeKnowledge, true);
                settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.shuffle, true);
                // The skip time is passed as the float 20f, not the int 20, and the grouped test
                // below does the same.
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 20f);

                // The reward follows the global default for the whole game rather than this level.
                // Any coin-based default becomes a fixed 20 coins, and every other default turns
                // rewards off.
                switch (GameSettings.rewardSettings.defaultReward) {
                    case Reward.RewardType.Coins:
                    case Reward.RewardType.CollectCoins:
                    case Reward.RewardType.ConstantCoins:
                        settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                        settings.rewardSettings.rewardParameter = "20";
                        break;
                    default:
                        settings.rewardSettings.rewardType = Reward.RewardType.None;
                        break;
                }
                // Only the two letter-sound cases set a background, both to the same assessment
                // image. Every other case leaves background as it was.
                settings.background = "DefaultBackgrounds/AssessmentBG.jpg";
                settings.moduleSettings.maxItemsOnScreen = -1;
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            
            // Writes the same field list as LetterSoundTest except for the adaptation:
            // GroupedSetsAdaptation with fixedOrder replaces LetterSoundTestAdaptation with
            // storeKnowledge and shuffle. Its icon comes from GetOverrideLevelIcon, which has no
            // entry for plain LetterSoundTest.
            case IngameModule.LetterSoundTestGrouped:
                settings.moduleSettings.gameModule = IngameModule.LetterSoundTestGrouped;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.analysisSettings.analysisMethod = AnalysisMethod.SAT_NO_CORRECT_ITEMS;
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 20f);

                // Same reward rule as LetterSoundTest: coin-based defaults give a fixed 20 coins,
                // and anything else gives no reward.
                switch (GameSettings.rewardSettings.defaultReward) {
                    case Reward.RewardType.Coins:
                    case Reward.RewardType.CollectCoins:
                    case Reward.RewardType.ConstantCoins:
                        settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                        settings.rewardSettings.rewardParameter = "20";
                        break;
                    default:
                        settings.rewardSettings.rewardType = Reward.RewardType.None;
                        break;
                }
                settings.background = "DefaultBackgrounds/AssessmentBG.jpg";
                settings.moduleSettings.maxItemsOnScreen = -1;
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            
            case IngameModule.WordFormingGame:
            case IngameModule.BaseWritingGame:
                // Both module values run as BaseWritingGame. After this, gameModule never equals
                // WordFormingGame.
                settings.moduleSettings.gameModule =  IngameModule.BaseWritingGame;
                // Words come in fixed order with 2 tries and item sounds, and correctly placed
                // word parts stay locked. Because the stored module is BaseWritingGame, later
                // checks on gameModule, such as the ComicImpro32 exemption in SetGameSettings,
                // treat WordFormingGame levels as writing games.
                settings.adaptationSettings.adaptation = AdaptationType.WordFormingAdaptation;
                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 2);
                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.playItemSounds, true);
                settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.lockCorrectWordParts, true);
                settings.itemSettings.allowChangeItemCase = true;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            // Shares fixedOrder and 2 tries with the word forming case, but sets none of
            // playItemSounds, lockCorrectWordParts or allowChangeItemCase.
            case IngameModule.SentenceForming:
                settings.moduleSettings.gameModule = IngameModule.SentenceForming;
                settings.adaptationSettings.adaptation = AdaptationType.SentenceFormingAdaptation;
                settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.tries, 2);
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.FreestyleForming:
                settings.moduleSettings.gameModule = IngameModule.FreestyleForming;
                settings.adaptationSettings.adaptation = AdaptationType.FreestyleFormingAdaptation;
                // Each call creates its own checker instance, so levels do not share one.
                settings.adaptationSettings.AddAdaptationParam(FreestyleFormingAdaptation.AdaptationParams.itemKnownChecker, new FreeStyleItemKnownChecker());
                // A 60-second limit, and strict, so the level is bound by time rather than by item
                // count.
                settings.passSettings.levelTimeOut = 60;
                settings.passSettings.strictLevelTimeOut = true;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            // SegmentationTask and SectionPicking both use SentenceAdaptation in fixed order
            // without item sounds, with pass type MaxMistakes and parameter 0. Only
            // SegmentationTask repeats wrong trials. When an edition calls
            // SetAllReadLevelPassCriteria, both pass values are replaced by CorrectPercentage 50.
            case IngameModule.SegmentationTask:
                settings.moduleSettings.gameModule = IngameModule.SegmentationTask;
                settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.repeatWrongTrials, true);
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            
            case IngameModule.SectionPicking:
                settings.moduleSettings.gameModule = IngameModule.SectionPicking;
                settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            
            // Unlike FlashlightGame, FlashingTextGame and Karaoke below, DialogueGame does not
            // repeat failed practice trials, and it disables a wrong answer instead of ending the
            // trial. It sets no reward and has no icon override.
            case IngameModule.DialogueGame:
                settings.moduleSettings.gameModule = IngameModule.DialogueGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                // maxItems is kept equal to maxItemsOnScreen for the same reason, here with 6
                // items.
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            // FlashlightGame, FlashingTextGame and Karaoke write the same eleven values besides
            // gameModule, from the intention down to levelPassParameter 0. A change meant for all
            // three has to be made in each case.
            case IngameModule.FlashlightGame:
                settings.moduleSettings.gameModule = IngameModule.FlashlightGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            case IngameModule.FlashingTextGame:
                settings.moduleSettings.gameModule = IngameModule.FlashingTextGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            // Uses FlashingWordsAdaptation with no adaptation params. It turns off
            // RepeatSoundAfterWrong and dynamicSpeedMeterRange, and keeps the common
            // EndShowCorrect and ShowCorrect feedback pair.
            case IngameModule.FlashingWordsGame:
                settings.moduleSettings.gameModule = IngameModule.FlashingWordsGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.FlashingWordsAdaptation;
                settings.adaptationSettings.maxItems = 6;
                // With FlashingWordsAdaptation, the trial count is fixed at 20 here instead of
                // coming from the item count.
                settings.adaptationSettings.trialCount = 20;
                settings.moduleSettings.maxItemsOnScreen = 6;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.dynamicSpeedMeterRange, false);
                // This is the only mini-game whose base pass rule is a percentage.
                // SetAllReadLevelPassCriteria and the edition overrides may replace the 50.
                settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                settings.passSettings.levelPassParameter = 50;
                break;
            case IngameModule.Karaoke:
                settings.moduleSettings.gameModule = IngameModule.Karaoke;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            // ShootingRangeGame, PirateGame, FlowGame, FrogGame, DiggingGame and StarGame set only
            // the module, the LEVEL intention and an on-screen count: 9, 8, 8, 10, 12 and 10.
            // FrogGame also sets automatedReplayStimuliTime to 0. Adaptation and pass rules keep
            // their earlier values.
            case IngameModule.ShootingRangeGame:
                settings.moduleSettings.gameModule = IngameModule.ShootingRangeGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 9;
                break;
            
            case IngameModule.PirateGame:
                settings.moduleSettings.gameModule = IngameModule.PirateGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 8;
                break;

            case IngameModule.FlowGame:
                settings.moduleSettings.gameModule = IngameModule.FlowGame;
                settings.moduleSettings.maxItemsOnScreen = 8;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;

            // The two ladder cases write the same module param key, ClassicLadderGame, true here
            // and false below. They also differ in the on-screen count, 5 versus 8.
            case IngameModule.LadderGameClassic:
                settings.moduleSettings.gameModule = IngameModule.LadderGameClassic;
                settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, true);
                settings.moduleSettings.maxItemsOnScreen = 5;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.LadderGameModern:
                settings.moduleSettings.gameModule = IngameModule.LadderGameModern;
                settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, false);
                settings.moduleSettings.maxItemsOnScreen = 8;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.FrogGame:
                settings.moduleSettings.gameModule = IngameModule.FrogGame;
                settings.trialSettings.automatedReplayStimuliTime = 0;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 10;
                break;
            case IngameModule.DiggingGame:
                settings.moduleSettings.gameModule = IngameModule.DiggingGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 12;
                break;
            case IngameModule.BalloonGameClassic:
                settings.moduleSettings.gameModule = IngameModule.BalloonGameClassic;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                // The trial cap and the on-screen balloon count are both 20 here. The continuous
                // variant sets no trial cap.
                settings.adaptationSettings.maximumTrialCount = 20;
                settings.moduleSettings.maxItemsOnScreen = 20;
                break;
            // Turns on RegenerateBalloons and keeps 20 balloons on screen, the same count as the
            // classic case.
            case IngameModule.BalloonGameContinuous:
                settings.moduleSettings.gameModule = IngameModule.BalloonGameContinuous;
                settings.moduleSettings.AddModuleParam(BalloonGame.ModuleParams.RegenerateBalloons, true);
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 20;
                break;

            case IngameModule.StarGame:
                settings.moduleSettings.gameModule = IngameModule.StarGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 10;
                break;

            // An assessment with its own AuditoryDetection adaptation, where minItems, maxItems
            // and maxItemsOnScreen are all 2. Its score meter progress counts correct and
            // incorrect answers.
            case IngameModule.AuditoryDetection:
                settings.moduleSettings.gameModule = IngameModule.AuditoryDetection;
                settings.adaptationSettings.adaptation = AdaptationType.AuditoryDetection;
                settings.adaptationSettings.minItems = 2;
                settings.adaptationSettings.maxItems = 2;
                settings.moduleSettings.maxItemsOnScreen = 2;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            
            // Only gameModule is stored, so levelIntention keeps whatever it held.
            // SetAllReadLevelPassCriteria checks the intention before it looks at QuizGame, so a
            // QuizGame level still marked ASSESSMENT_LEVEL gets the assessment reward rather than
            // the QuizGame branch.
            case IngameModule.QuizGame:
                settings.moduleSettings.gameModule = IngameModule.QuizGame;
                break;
            // PhonologyTest and PhonologyTestLarge are identical apart from the stored module.
            // Neither sets levelPassType, so the pass rule stays as the settings had it, unlike
            // the other assessment cases, which set Always.
            case IngameModule.PhonologyTest:
                settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            case IngameModule.PhonologyTestLarge:
                settings.moduleSettings.gameModule = IngameModule.PhonologyTestLarge;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            // No feedback is given after an answer either way: wrong answers end the trial with
            // EndNoFeedback, correct ones get NoFeedback, and the sound is not repeated after a
            // mistake.
            case IngameModule.MemoryTaskColours:
                settings.moduleSettings.gameModule = IngameModule.MemoryTaskColours;
                settings.adaptationSettings.adaptation = AdaptationType.MemorySpanTaskAdaptation;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                // Pass or fail is left to the memory span adaptation rather than to a count of
                // correct answers.
                settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0;
                break;
            
            // maxItems is 4, each item needs 3 correct answers through correctPerItemNeeded, the
            // score meter is radial, 9 items are shown on screen, and images and sounds come from
            // the picturematching folders. No intention is set here.
            case IngameModule.PictureMatchingGame:
                settings.moduleSettings.gameModule = IngameModule.PictureMatchingGame;
                settings.adaptationSettings.adaptation = AdaptationType.PictureMatchingAdaptation;
                settings.itemSettings.allowChangeItemCase = true;
                settings.adaptationSettings.maxItems = 4;
                settings.adaptationSettings.AddAdaptationParam(PictureMatchingAdaptation.AdaptationParams.correctPerItemNeeded, 3);
                settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.trialSettings.imageFolder = "graphics/picturematching";
                settings.trialSettings.soundFolder = "sound/picturematching";
                settings.moduleSettings.maxItemsOnScreen = 9;
                break;
            // No intention, pass type or reward is set. desiredContentTime is 60, the same value
            // the ComicImpro editions later write in SetGameSettings.
            case IngameModule.PictureLocationGame:
                settings.moduleSettings.gameModule = IngameModule.PictureLocationGame;
                settings.adaptationSettings.adaptation = AdaptationType.PictureLocationGame;
                settings.passSettings.trialPauseTimeout = 0;
                settings.passSettings.desiredContentTime = 60;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.ALL;
                break;
            
            // The pause timeout is written before gameModule. The two fields are independent, so
            // this order has no effect. Items come in fixed order as in FluencyTest, but no
            // intention is set.
            case IngameModule.MicrophoneRecorderGame:
                settings.passSettings.trialPauseTimeout = 0;
                settings.moduleSettings.gameModule = IngameModule.MicrophoneRecorderGame;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                break;
            
            // TempleGame and PictureIdentificationGame read images from the same
            // graphics/templegame folder. TempleGame sets minItems 2 and disables a wrong answer
            // rather than ending the trial.
            case IngameModule.TempleGame:
                settings.moduleSettings.gameModule = IngameModule.TempleGame;
                settings.adaptationSettings.adaptation = AdaptationType.TempleGameAdaptation;
                settings.adaptationSettings.minItems = 2;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.trialSettings.imageFolder = "graphics/templegame";
                break;
            
            case IngameModule.BubbleGame:
                settings.moduleSettings.gameModule = IngameModule.BubbleGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                // bubblingDuration is passed as the float 15f. With maximumTrialCount 4 below,
                // BubbleGame has the same trial cap as MemoryGame.
                settings.moduleSettings.AddModuleParam(BubbleGame.ModuleParams.bubblingDuration, 15f);
                settings.adaptationSettings.maximumTrialCount = 4;
                // Reads the launched game from LaunchConfig, because this method receives no game
                // ID.
                if (LaunchConfig.Instance.gameID == GameID.LetsMove) {
                    // Only the LetsMove edition writes allowFontChange false. Other editions add
                    // no allowFontChange param here. LaunchConfig.Instance has to exist whenever a
                    // BubbleGame level is set up, because its gameID is read here without a check.
                    settings.moduleSettings.AddModuleParam(BubbleGame.ModuleParams.allowFontChange, false);
                }
                break;
            // Uses SoundAssemblyAdaptation with minItems 2. No pass type or reward is set.
            case IngameModule.SoundAssemblyGame:
                settings.moduleSettings.gameModule = IngameModule.SoundAssemblyGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.SoundAssemblyAdaptation;
                settings.adaptationSettings.minItems = 2;
                break;
            // Uses GroupedSetsAdaptation with no adaptation params, and the same image folder as
            // TempleGame.
            case IngameModule.PictureIdentificationGame:
                settings.moduleSettings.gameModule = IngameModule.PictureIdentificationGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.trialSettings.imageFolder = "graphics/templegame";
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                break;
            // The level always passes and pays a constant 10 coins, and the ShowLevelSummary
            // module param is turned off.
            case IngameModule.MemoryGame:
                settings.moduleSettings.gameModule = IngameModule.MemoryGame;
                settings.adaptationSettings.adaptation = AdaptationType.MemoryGameAdaptation;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                // Item logging is off for this module only. Every other module keeps the logItems
                // value it already had.
                settings.analysisSettings.logItems = false;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                settings.rewardSettings.rewardParameter = "10";
                // Memory rounds grow from 2 pairs in the first trial to 5 in the last, over at
                // most 4 trials.
                settings.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.firstTrialPairs, 2);
                settings.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.lastTrialPairs, 5);
                settings.adaptationSettings.maximumTrialCount = 4;
                settings.trialSettings.imageFolder = "graphics/memorygame";
                settings.trialSettings.soundFolder = "sound/memorygame";
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ShowLevelSummary, false);
                break;
            // Uses repeatFailedTrials, while FluencyTest, FlashlightGame, FlashingTextGame and
            // Karaoke use repeatFailedPracticeTrials. These are separate param keys.
            case IngameModule.LetterTracingGame:
                settings.moduleSettings.gameModule = IngameModule.LetterTracingGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                // A chained assignment, so minItems and maxItems are both set to 2.
                settings.adaptationSettings.minItems = settings.adaptationSettings.maxItems = 2;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedTrials, true);
                break;
            // Sets only the module and the LEVEL intention. SetGameSettings also appends
            // HurdlingGame to the possibleGameModules of Generic levels in some editions.
            case IngameModule.HurdlingGame:
                settings.moduleSettings.gameModule = IngameModule.HurdlingGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            // WordJoining uses EkapeliAlkuSynonymAdaptation, and its score meter progress type is
            // ALL, as in PictureLocationGame.
            case IngameModule.WordJoining:
                settings.moduleSettings.gameModule = IngameModule.WordJoining;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.EkapeliAlkuSynonymAdaptation;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.ALL;
                break;
            // CookingGame has its own adaptation and the minItems of 2 that TempleGame,
            // SoundAssemblyGame and ClimbingGame also use.
            case IngameModule.CookingGame:
                settings.moduleSettings.gameModule = IngameModule.CookingGame;
                settings.adaptationSettings.adaptation = AdaptationType.CookingGameAdaptation;
                settings.adaptationSettings.minItems = 2;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            // ClimbingGame sets no adaptation, so it keeps the earlier one. It uses the
            // DisableAnswer and ShowCorrect feedback pair, as TempleGame does.
            case IngameModule.ClimbingGame:
                settings.moduleSettings.gameModule = IngameModule.ClimbingGame;
                settings.adaptationSettings.minItems = 2;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                break;

            // Sets fixedOrderItems but not fixedOrder, and turns off item sounds. Its intention is
            // LEVEL, unlike PhonologyTest and PhonologyTestLarge, which are assessments.
            case IngameModule.PhonologyTaskUI:
                settings.moduleSettings.gameModule = IngameModule.PhonologyTaskUI;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            // TrainGame is the only case that sets minItems to 3.
            case IngameModule.TrainGame:
                settings.moduleSettings.gameModule = IngameModule.TrainGame;
                settings.adaptationSettings.minItems = 3;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            
            // IngameModule.Generic has no case, so calling SetBaseSettings with Generic also
            // throws. The message names the module value that was passed in.
            default:
                throw new ArgumentException("Module " + ingameModule + " not supported");
        }
    }
    
    
    /// <summary>
    /// Reads levelIntention and gameModule, so it must run after SetBaseSettings has set them. The
    /// 60 set here is the baseline that each branch below may override.
    /// </summary>
    private static void SetAllReadLevelPassCriteria(LevelSettings settings, GameID gameID) {
        // This baseline replaces whatever pass rule SetBaseSettings chose for every level that
        // reaches this method, assessments included. Examples are MaxMistakes 0 for
        // SegmentationTask and Always for BaseWritingGame.
        settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
        settings.passSettings.levelPassParameter = 60;

        // Assessment levels always get a flat 20 coins whatever their module. Their pass threshold
        // stays at 60.
        if (settings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL) {
            settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
            settings.rewardSettings.rewardParameter = "20";
        }
        else {
            // Dispatches on the stored module, not on the gameID argument, so a module gets the
            // same thresholds in every edition that calls this method.
            switch (settings.moduleSettings.gameModule) {
                case IngameModule.Generic:
                    // Generic levels: GroupedSetsAdaptation, or an itemCountMultiplier above 1,
                    // keeps 60. Otherwise PseudoRandomAdaptation raises it to 80, and any other
                    // adaptation keeps the baseline 60.
                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation ||
                        settings.adaptationSettings.itemCountMultiplier > 1) {
                        settings.passSettings.levelPassParameter = 60;
                    }
                    else if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation) {
                        // Worked cases: PseudoRandomAdaptation with itemCountMultiplier 1 fails
                        // the first test and ends at 80. The same adaptation with multiplier 2
                        // matches the first test and stays at 60.
                        settings.passSettings.levelPassParameter = 80;
                    }

                    // On a pass, Generic levels pay a constant 20 coins. On a fail the type
                    // becomes Coins, but failedRewardParameter is not written here, so it keeps
                    // the value it already had.
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins;
                    break;
                case IngameModule.FlashingTextGame:
                case IngameModule.FlashingWordsGame:
                case IngameModule.BubbleGame:
                case IngameModule.LetterTracingGame:
                    // LetterTracingGame needs 100 while the other three modules need 50. Failing
                    // still pays a constant 10 coins in this group.
                    if (settings.moduleSettings.gameModule == IngameModule.LetterTracingGame) {
                        settings.passSettings.levelPassParameter = 100;
                    }
                    else {
                        settings.passSettings.levelPassParameter = 50;
                    }

                    // Passing pays a constant 20 and failing a constant 10, for all four modules
                    // in this group.
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.failedRewardParameter = "10";
                    break;
                // Only the reward is set here, so the baseline CorrectPercentage of 60 applies.
                // SetBaseSettings maps WordFormingGame to the BaseWritingGame module.
                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    // On a fail the type becomes Coins without a failedRewardParameter set here,
                    // as for Generic levels.
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins;
                    settings.rewardSettings.rewardParameter = "20";
                    break;
                case IngameModule.SegmentationTask:
                case IngameModule.SectionPicking:
                case IngameModule.QuizGame:
                    // QuizGame keeps 60, while SegmentationTask and SectionPicking drop to 50.
                    // This also replaces the MaxMistakes pass type that SetBaseSettings gave the
                    // latter two.
                    if (settings.moduleSettings.gameModule == IngameModule.QuizGame) {
                        settings.passSettings.levelPassParameter = 60;
                    }
                    else {
                        settings.passSettings.levelPassParameter = 50;
                    }

                    // All three modules pay a constant 20 coins on a pass and use the Coins type
                    // on a fail.
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins;
                    break;
                // Other modules keep the CorrectPercentage 60 baseline and the reward they already
                // had.
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Applies per-edition overrides on top of what is already in settings. Most fields are
    /// overwritten unconditionally. Adaptation and itemOccurs are filled in only when still unset,
    /// so values from SetBaseSettings or the level data take priority there.
    /// </summary>
    public static void SetGameSettings(this LevelSettings settings, GameID gameID)
    {
        // Each GameID group writes its own fields and ends with break. Groups that share stacked
        // case labels, such as the seven ComicImpro IDs, get the same settings except where gameID
        // is tested again inside the group.
        switch(gameID)
        {
            case GameID.ComicImpro1:
            case GameID.ComicImpro15:
            case GameID.ComicImpro26:
            case GameID.ComicImpro27:
            case GameID.ComicImpro28:
            case GameID.ComicImpro31:
            case GameID.ComicImpro32:
                // The edition default adaptation is filled in only when the level left it
                // UNDEFINED. This is why base or level values win here, and why the two extra
                // LetterAdaptation settings go only with the default.
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                {
                    settings.adaptationSettings.adaptation = AdaptationType.LetterAdaptation;
                    // Only correct trials count toward ending the level, and only when the edition
                    // default adaptation was applied.
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = true;
                    settings.adaptationSettings.AddAdaptationParam(LetterAdaptation.AdaptationParams.additionalDistractorLetters, "q,w,c,z,x");
                }
                // levelTimeOut of 170 s is larger than desiredContentTime of 60 s.
                settings.passSettings.levelTimeOut = 170f;
                settings.passSettings.desiredContentTime = 60f;
                // Every ComicImpro edition gets automatic replay after 10, pass type Always and no
                // pause between trials. The pass type is replaced below for ComicImpro32.
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.passSettings.trialPauseTimeout = 0;

                // ComicImpro32 always switches to PseudoRandomAdaptation, even if the level or the
                // branch above had chosen another one. LetterAdaptation parameters that were added
                // above stay in the parameter set.
                if (gameID == GameID.ComicImpro32)
                {
                    // Worked case: a Generic ComicImpro32 level with UNDEFINED adaptation first
                    // gets LetterAdaptation and its two extra settings above. It then gets
                    // PseudoRandomAdaptation here, then MaxMistakes 3 and maxMistakesPerItem 1,
                    // and itemOccurs 5 if itemOccurs is still 0.
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    // BaseWritingGame levels keep the Always pass type set above. Every other
                    // module gets a mistake limit of 3 in total and 1 per item.
                    if (settings.moduleSettings.gameModule != IngameModule.BaseWritingGame)
                    {
                        settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                        settings.passSettings.levelPassParameter = 3;
                        settings.passSettings.maxMistakesPerItem = 1;
                        // An itemOccurs of 0 counts as not set, so a value set earlier by the
                        // level is kept and only a missing one becomes 5.
                        if (settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                        {
                            settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 5);
                        }
                    }
                }
                break;
            // Word2Game and ComicImpro14 default to PseudoRandomAdaptation only when the level set
            // no adaptation. A level with its own adaptation keeps it.
            case GameID.Word2Game:
            case GameID.ComicImpro14:
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                {
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                }

                // itemOccurs is filled in only for the adaptation actually in use and only when it
                // is still 0, so an explicit level value survives. Each adaptation type reads its
                // own itemOccurs key, which is why both checks exist.
                if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation &&
                    settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                {
                    settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                }
                if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation &&
                    settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                {
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                }
                // The pass rule is CorrectPercentage 75 with maxMistakesPerItem 2,
                // skipLevelAfterTries 5 and unplayableAfterMaxStars set. Worked case: an UNDEFINED
                // adaptation with itemOccurs 0 ends as PseudoRandomAdaptation with itemOccurs 3,
                // while a GroupedSetsAdaptation level with itemOccurs 4 keeps 4.
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.rewardSettings.rewardType = Reward.RewardType.Coins;
                settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                settings.passSettings.levelPassParameter = 75;
                settings.passSettings.maxMistakesPerItem = 2;
                settings.passSettings.skipLevelAfterTries = 5;
                settings.passSettings.unplayableAfterMaxStars = true;
                // Word2Game and ComicImpro14 cap items at 6. The other PseudoRandom editions keep
                // the level's maxItems.
                settings.adaptationSettings.maxItems = 6;
                break;

            // Word1Game and the three EarlySpellingSkills editions share Word2Game's adaptation
            // and itemOccurs defaults but not its maxItems cap of 6. Their pass rule is a mistake
            // limit instead of a percentage.
            case GameID.Word1Game:
            case GameID.EarlySpellingSkillsEnglish:
            case GameID.EarlySpellingSkillsFinnish:
            case GameID.EarlySpellingSkillsSwedish:
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                {
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                }
                
                // As for Word2Game: the default of 3 occurrences applies only when itemOccurs is
                // still 0 for the active adaptation.
                if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation &&
                    settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                {
                    settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                }
                if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation &&
                    settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                {
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                }
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.rewardSettings.rewardType = Reward.RewardType.Coins;
                // Five mistakes in the level and one per item. Both values are identical in the
                // GuessTheWord case below.
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 5;
                settings.passSettings.maxMistakesPerItem = 1;
                settings.passSettings.skipLevelAfterTries = 5;
                settings.passSettings.unplayableAfterMaxStars = true;
                break;

            // GuessTheWord is the only edition in this switch whose default adaptation is
            // GroupedSetsAdaptation. Its replay, reward and pass settings equal those of the
            // Word1Game group.
            case GameID.GuessTheWord:
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                {
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                }

                // GuessTheWord defaults to GroupedSetsAdaptation, but a level that chose
                // PseudoRandomAdaptation still gets its own itemOccurs default of 3.
                if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation &&
                    settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                {
                    settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                }
                if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation &&
                    settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                {
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                }
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.rewardSettings.rewardType = Reward.RewardType.Coins;
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 5;
                settings.passSettings.maxMistakesPerItem = 1;
                settings.passSettings.skipLevelAfterTries = 5;
                settings.passSettings.unplayableAfterMaxStars = true;
                break;
                
            
            case GameID.LaughingMountains:
                // LaughingMountains sets only sound effects, score-bar behaviour, reward and
                // replay fields. Adaptation, pass type and intention keep the values they already
                // had.
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                // Of the editions that set these sound effects, only LaughingMountains and
                // PinkNumbersGame also turn off EnableAudioIndicatorInteraction.
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.EnableAudioIndicatorInteraction, false);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                // LaughingMountains rewards with the sticker book, while the edition-wide replay
                // settings turn off both manual and automatic sound replays.
                settings.rewardSettings.rewardType = Reward.RewardType.StickerBook;
                settings.trialSettings.allowedSoundReplays = 0;
                settings.trialSettings.automatedReplayStimuliTime = 0;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                break;


            // Sets the same three sound effects and the same score-bar setting as
            // LaughingMountains, without the EnableAudioIndicatorInteraction change, and adds a
            // Coins reward and pass type Always.
            case GameID.BoySlayerSpecialOps:
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                // Replays are off here too, which overrides the 10 that modules such as
                // LetterSoundTest and PictureMatchingGame get from SetBaseSettings.
                settings.trialSettings.allowedSoundReplays = 0;
                settings.trialSettings.automatedReplayStimuliTime = 0;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                settings.rewardSettings.rewardType = Reward.RewardType.Coins;
                // SetAllReadLevelPassCriteria is not called for this edition, so the assessment
                // intention set below does not change the reward here, and the Coins type stays.
                settings.passSettings.levelPassType = LevelPassType.Always;
                // This edition marks every level as an assessment, overriding whatever intention
                // the module set.
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                break;

            // RainbowWorldMathematics and WordMathematics share the sound params of the other
            // sound editions and default to PseudoRandomAdaptation, but they get no itemOccurs
            // default.
            case GameID.RainbowWorldMathematics:
            case GameID.WordMathematics:
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                {
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                }
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                // Mathematics editions lock item case and pass at 60 percent correct for every
                // module.
                settings.itemSettings.allowChangeItemCase = false;
                // Overwrites whatever pass rule SetBaseSettings chose, for example Always for
                // PictureMatchingGame or MaxMistakes 0 for DialogueGame.
                settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                settings.passSettings.levelPassParameter = 60;
                break;

            // GolfWritingGame, VikingWritingGame, WordJoiningGame, FeudalityEnglish,
            // FeudalityFinnish and the WordFormingGame edition share the sounds, the score-bar
            // setting and the PseudoRandomAdaptation default. Case locking, pass criteria and the
            // module list of Generic levels are then decided per edition below.
            case GameID.GolfWritingGame:
            case GameID.VikingWritingGame:
            case GameID.WordJoiningGame:
            case GameID.FeudalityEnglish:
            case GameID.FeudalityFinnish:
            case GameID.WordFormingGame:
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                {
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                }
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                // These four editions lock item case. GolfWritingGame and WordJoiningGame leave
                // allowChangeItemCase as it was.
                if (gameID == GameID.VikingWritingGame ||
                    gameID == GameID.FeudalityEnglish ||
                    gameID == GameID.FeudalityFinnish ||
                    gameID == GameID.WordFormingGame) {
                    settings.itemSettings.allowChangeItemCase = false;
                }
                // Golf and WordJoining use the module-dependent thresholds and rewards. The other
                // editions in this group get a flat CorrectPercentage of 60 whatever the module.
                if (gameID == GameID.GolfWritingGame || gameID == GameID.WordJoiningGame) {
                    // Runs after the adaptation default above, so a Generic level that came in
                    // UNDEFINED is now PseudoRandomAdaptation. With itemCountMultiplier 1 it
                    // passes at 80 percent, and with 2 at 60.
                    SetAllReadLevelPassCriteria(settings, gameID);
                }
                else {
                    // Example: a SegmentationTask level gets CorrectPercentage 60 here in
                    // VikingWritingGame, but 50 through SetAllReadLevelPassCriteria in
                    // GolfWritingGame.
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 60;
                }
                // For Generic levels, possibleGameModules has to be non-null here, because its
                // Length is read in the removal and in both appends below.
                if (settings.moduleSettings.gameModule == IngameModule.Generic) {
                    // Only Generic levels pick a mini-game from possibleGameModules, so only their
                    // list is edited. QuizGame is taken out here, before the two appends below.
                    // The new array is one slot shorter and j advances only for kept entries, so
                    // for example [A, QuizGame, B] becomes [A, B].
                    if (settings.moduleSettings.possibleGameModules.CountHowMany(m => m == IngameModule.QuizGame) > 0) {
                        var modules = new IngameModule[settings.moduleSettings.possibleGameModules.Length - 1];
                        for (int i = 0, j = 0; i < settings.moduleSettings.possibleGameModules.Length; ++i) {
                            if (settings.moduleSettings.possibleGameModules[i] == IngameModule.QuizGame) {
                                continue;
                            }

                            modules[j++] = settings.moduleSettings.possibleGameModules[i];
                        }

                        settings.moduleSettings.possibleGameModules = modules;
                    }
                }
                // Appends HurdlingGame to the end of the list it was handed, for example [A, B]
                // becomes [A, B, HurdlingGame]. This adds a new entry on every call, so running
                // SetGameSettings twice on the same settings lists HurdlingGame twice.
                if (settings.moduleSettings.gameModule == IngameModule.Generic) {
                    var tmp = settings.moduleSettings.possibleGameModules;
                    var modules = new IngameModule[tmp.Length + 1];
                    Array.Copy(tmp, modules, tmp.Length);
                    modules[modules.Length - 1] = IngameModule.HurdlingGame;
                    settings.moduleSettings.possibleGameModules = modules;
                }
                // Appends ClimbingGame after HurdlingGame, so a Generic list [A, B] ends as [A, B,
                // HurdlingGame, ClimbingGame]. Like the append above, it adds again on every call.
                if (settings.moduleSettings.gameModule == IngameModule.Generic) {
                    var tmp = settings.moduleSettings.possibleGameModules;
                    var modules = new IngameModule[tmp.Length + 1];
                    Array.Copy(tmp, modules, tmp.Length);
                    modules[modules.Length - 1] = IngameModule.ClimbingGame;
                    settings.moduleSettings.possibleGameModules = modules;
                }
                break;

            case GameID.SyllableGame:
                // Adaptation, trial count and the 50 pass threshold come as one package that
                // applies only when the level has no adaptation of its own. Replay time and case
                // locking always apply.
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                {
                    settings.adaptationSettings.adaptation = AdaptationType.GeneralDimensionAdaptation;
                    settings.adaptationSettings.trialCount = 10;
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 50;
                }
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.itemSettings.allowChangeItemCase = false;
                break;
            
            case GameID.PinkNumbersGame:
                // Adaptation and pass rules are left as they were for this edition. Only sounds,
                // score-bar, reward and replay fields are written.
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.EnableAudioIndicatorInteraction, false);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                // Rewards are turned off for this edition, while the sound and replay settings
                // match LaughingMountains.
                settings.rewardSettings.rewardType = Reward.RewardType.None;
                settings.trialSettings.allowedSoundReplays = 0;
                settings.trialSettings.automatedReplayStimuliTime = 0;
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                break;

            case GameID.MinimalPair:
            case GameID.HeadTrauma:
                // MinimalPair and HeadTrauma default to PseudoRandomAdaptation before
                // SetAllReadLevelPassCriteria reads the adaptation. An UNDEFINED Generic level
                // with itemCountMultiplier 1 that is not an assessment therefore passes at 80
                // percent, pays a constant 20 coins, and uses the Coins type on a fail.
                if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED) {
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                }
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                // Runs after the adaptation default has been set. Unlike in the writing-game
                // editions, the module-dependent pass criteria apply to both games in this case.
                SetAllReadLevelPassCriteria(settings, gameID);
                if (settings.moduleSettings.gameModule == IngameModule.Generic) {
                    // Same QuizGame removal as in the writing-game editions: only for Generic
                    // levels, and it comes before the two appends so the shortened length is the
                    // one that gets extended.
                    if (settings.moduleSettings.possibleGameModules.CountHowMany(m => m == IngameModule.QuizGame) > 0) {
                        var modules = new IngameModule[settings.moduleSettings.possibleGameModules.Length - 1];
                        for (int i = 0, j = 0; i < settings.moduleSettings.possibleGameModules.Length; ++i) {
                            if (settings.moduleSettings.possibleGameModules[i] == IngameModule.QuizGame) {
                                continue;
                            }

                            modules[j++] = settings.moduleSettings.possibleGameModules[i];
                        }

                        settings.moduleSettings.possibleGameModules = modules;
                    }
                }
                // Appends HurdlingGame, then ClimbingGame below. A Generic list [A, QuizGame] ends
                // as [A, HurdlingGame, ClimbingGame].
                if (settings.moduleSettings.gameModule == IngameModule.Generic) {
                    var tmp = settings.moduleSettings.possibleGameModules;
                    var modules = new IngameModule[tmp.Length + 1];
                    Array.Copy(tmp, modules, tmp.Length);
                    modules[modules.Length - 1] = IngameModule.HurdlingGame;
                    settings.moduleSettings.possibleGameModules = modules;
                }
                if (settings.moduleSettings.gameModule == IngameModule.Generic) {
                    var tmp = settings.moduleSettings.possibleGameModules;
                    var modules = new IngameModule[tmp.Length + 1];
                    Array.Copy(tmp, modules, tmp.Length);
                    modules[modules.Length - 1] = IngameModule.ClimbingGame;
                    settings.moduleSettings.possibleGameModules = modules;
                }
                break;

            // An edition without a case leaves settings untouched. The warning appears only in
            // debug builds and names the launched game ID rather than the gameID argument.
            default:
            // The check uses Game.IsDebugBuild, so release builds pass through this default
            // without any message.
            if (Game.IsDebugBuild) {
                Debug.LogWarning("No default level settings for game ID " + LaunchConfig.Instance.gameID);
            }
            break;

        }
    }
}
}
