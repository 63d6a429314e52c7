/*
 * Builds level configurations from template names. AddTemplate creates a LevelSettings, hands it
 * to ApplyTemplateSettings, whose single string switch fills it in, and then registers it with
 * LevelSettings.AddTemplate before returning it. Most cases choose an IngameModule through
 * SetBaseSettings, pull game-specific values with SetGameSettings using the gameID of
 * LaunchConfig.Instance, and then overwrite single fields or add keyed module and adaptation
 * parameters. Generic cases instead give a list of candidate modules and set gameModule to
 * IngameModule.Generic. A name with no case throws ArgumentException, so it is never registered.
 */
using QuateVia.game.Logging;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.ingame.phonologytask;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.karaoke;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levels
{
    /// <summary>
    /// All members are static, so the class is used without an instance. The set of known templates
    /// is exactly the set of case labels in ApplyTemplateSettings. A name becomes usable through
    /// AddTemplate only once such a label exists, so adding a template means adding a label there.
    /// </summary>
    public class LevelTemplates
    {
        static Dictionary<string, int> testTemplates;

        /// <summary>
        /// Entry point for building a named template. It constructs, configures and registers one
        /// LevelSettings, then returns the same settings variable it registered. Calling it twice
        /// with one name builds and registers two separate LevelSettings objects, because each call
        /// uses new; how the registry treats the second one is decided by
        /// LevelSettings.AddTemplate.
        /// </summary>
        public static LevelSettings AddTemplate(string templateName)
        {
            // The constructor also receives templateName, and every assignment in the switch is
            // made on top of what this constructor set.
            LevelSettings settings = new LevelSettings(templateName);
            ApplyTemplateSettings(settings, templateName);
            // Registration follows configuration. When the switch throws for an unknown name, the
            // exception leaves this method before anything is added to the registry.
            LevelSettings.AddTemplate(settings);
            return settings;
        }

        /// <summary>
        /// Changes the given settings in place and returns nothing. Unlike AddTemplate it does not
        /// register anything, so it can also apply a template to a LevelSettings made elsewhere.
        /// Matching follows C# string switch rules: it is exact and case-sensitive. A name such as
        /// "classicgame", or one with a trailing space, reaches the default branch and throws.
        /// </summary>
        internal static void ApplyTemplateSettings(LevelSettings settings, string templateName)
        {
            // Within one case, all writes go to the same settings object in source order. A field
            // assigned after SetBaseSettings or SetGameSettings therefore gets the last value this
            // method gives it. Cases place those helper calls at different points relative to
            // their own assignments. Whether an earlier assignment survives depends on which
            // fields the helper writes, so moving a line across one of these calls can change the
            // result.
            switch (templateName)
            {
                // Base pattern shared by many templates: module first, then game settings.
                // QuestionnaireGame jumps here with goto case, so any edit to this body changes
                // that template as well.
                case "FluencyTest":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    // gameID is read from LaunchConfig.Instance when the template is built, not
                    // when the level is played. The same template name can therefore produce
                    // different settings under different launch configurations. The same call
                    // recurs in most cases below; cases without it do not read LaunchConfig at
                    // all.
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Only the module is chosen here. With no SetGameSettings call, the result does
                // not depend on the launch configuration.
                case "StoryGame":
                    settings.SetBaseSettings(IngameModule.StoryGame);
                    break;
                // The three LetterSoundTest names differ mainly in their feedback keys. This
                // variant pairs EndNoFeedback for wrong answers with NoFeedback for correct ones.
                // The Feedback variant below swaps in EndShowCorrect and ShowCorrect. None of the
                // three reads game settings.
                case "LetterSoundTest-NoFeedback":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    break;
                case "LetterSoundTest-Feedback":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    break;
                // Switches to the LetterSoundTestGrouped module and keeps the showing feedback of
                // the previous case. It also replays the sound after a wrong answer and records
                // results with ClickMap analysis.
                case "LetterSoundTest-Grouped":
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ClickMap;
                    break;
                // Reuses the LetterSoundTestGrouped module but names GroupedSetsAdaptation
                // explicitly and adds its parameters. requireCorrectAnswerGroupSize is passed as
                // the text "3/6", not as numbers, so how it is read is left to the adaptation.
                // Results are analysed with AnswerMap instead of the ClickMap used by
                // LetterSoundTest-Grouped.
                case "WordRecognitionTest":
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.AnswerMap;
                    break;
                // WordForming and WordForming-Game use the same module; the -Game name adds only
                // SetGameSettings. SentenceForming and SentenceForming-Game below follow the same
                // split.
                case "WordForming":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    break;
                case "WordForming-Game":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Writing module with its own level icon path and
                // AuditoryDurationWritingAdaptation. Its playWrongWordSound parameter is keyed by
                // BaseWritingGame.ModuleParams rather than the BaseTrialGame keys most other cases
                // use.
                case "AuditoryDurationWritingEkapeliAlku":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/DurationWriting.png";
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationWritingAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.playWrongWordSound, true);
                    break;
                // Uses WordFormingGame rather than BaseWritingGame, with a fixed
                // DimensionAdaptation setup: onlyDimension 2, onlyHard, forceRepeatsAfterFailure
                // 2, highlightOnLastTry and forceDistractors 0. trialCount is set to 6, the pass
                // type is Always and the reward type is None. The score meter progresses on both
                // correct and incorrect answers. No game settings are read, so SetGameSettings
                // cannot replace any of these values.
                case "WordForming_MaMu":
                    settings.SetBaseSettings(IngameModule.WordFormingGame);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyDimension, 2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyHard, true);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceRepeatsAfterFailure, 2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.highlightOnLastTry, true);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceDistractors, 0);
                    settings.adaptationSettings.trialCount = 6;
                    // Item letter case may be changed here. LetterSoundTest1_ReadAll takes the
                    // opposite setting and forces uppercase.
                    settings.itemSettings.allowChangeItemCase = true;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = RewardType.None;
                    break;
                // PictureMatchingGame through SectionPicking follow the minimal pattern of module
                // plus game settings. Within that run, only SentenceForming leaves out
                // SetGameSettings.
                case "PictureMatchingGame":
                    settings.SetBaseSettings(IngameModule.PictureMatchingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "PictureLocationGame":
                    settings.SetBaseSettings(IngameModule.PictureLocationGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "MicrophoneRecorderGame":
                    settings.SetBaseSettings(IngameModule.MicrophoneRecorderGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "SentenceForming":
                    settings.SetBaseSettings(IngameModule.SentenceForming);
                    break;
                case "SentenceForming-Game":
                    settings.SetBaseSettings(IngameModule.SentenceForming);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "FreestyleForming":
                    settings.SetBaseSettings(IngameModule.FreestyleForming);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "SegmentationTask":
                    settings.SetBaseSettings(IngameModule.SegmentationTask);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "SectionPicking":
                    settings.SetBaseSettings(IngameModule.SectionPicking);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Adds only the backwards key of MemorySpanTaskAdaptation, set to false. It names
                // no adaptation type and reads no game settings. MemorySpanTestForward_ReadAll
                // reuses this module and also sets maxWrongAnswers to 0.
                case "MemoryTaskColours":
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
                    break;
                // PhonologyTest and PhonologyTestLarge are the two modules that later templates
                // build on. These are the phonology _ReadAll, _ILS and _Monilukutaito templates
                // and ReceptiveVocabulary_ReadAll, which use them either through SetBaseSettings
                // or by assigning gameModule directly.
                case "PhonologyTest":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "PhonologyTestLarge":
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Shows the hourglass on top of module and game settings. BubbleGame-Grouped below
                // keeps this and replaces the adaptation with GroupedSetsAdaptation.
                // HurdlingGame-Grouped, TrainGame-Grouped and ClassicGame-Grouped make that same
                // single change to their base names.
                case "BubbleGame":
                    settings.SetBaseSettings(IngameModule.BubbleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.trialSettings.hourglassVisible = true;
                    break;
                case "BubbleGame-Grouped":
                    settings.SetBaseSettings(IngameModule.BubbleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.trialSettings.hourglassVisible = true;
                    break;
                case "HurdlingGame":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // The -Timed variant shows the hourglass and sets trialTimeout to 5.0f with
                // trialTimeoutDelay 2.0f. HurdlingGame-Grouped-Timed repeats these three lines
                // after switching to GroupedSetsAdaptation. It therefore equals the grouped and
                // timed changes applied together.
                case "HurdlingGame-Timed":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.trialTimeout = 5.0f;
                    settings.trialSettings.trialTimeoutDelay = 2.0f;
                    break;
                case "HurdlingGame-Grouped":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;
                case "HurdlingGame-Grouped-Timed":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.trialTimeout = 5.0f;
                    settings.trialSettings.trialTimeoutDelay = 2.0f;
                    break;
                case "ClimbingGame":
                    settings.SetBaseSettings(IngameModule.ClimbingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "TrainGame":
                    settings.SetBaseSettings(IngameModule.TrainGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "TrainGame-Grouped":
                    settings.SetBaseSettings(IngameModule.TrainGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;
                case "DialogueGame":
                    settings.SetBaseSettings(IngameModule.DialogueGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Neither Flashlight template calls SetGameSettings, so their pass and reward
                // values come only from here and from SetBaseSettings. This one passes on
                // CorrectPercentage with parameter 50 and rewards ConstantCoins with the text
                // "10". On failure it uses Coins, and this case assigns no failedRewardParameter.
                case "FlashlightGameDialog":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    // The fully qualified name picks the TrialType enum of the flashlight
                    // namespace, which is separate from the nested FlashingWordsGame.TrialType
                    // used further down. The FlashingTextGame and Karaoke templates pass this same
                    // enum under their own module keys.
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, QuateVia.ingame.flashlight.TrialType.Dialog);
                    // This GroupedSetsAdaptation key is added even though the case never assigns
                    // adaptationSettings.adaptation. The adaptation that reads it is whatever
                    // SetBaseSettings selected.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 50;
                    settings.rewardSettings.rewardType = RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "10";
                    settings.rewardSettings.failedRewardType = RewardType.Coins;

                    break;
                // Same shape as the dialog variant with stricter numbers: parameter 60 instead of
                // 50 and reward text "20" instead of "10". A failed level receives ConstantCoins
                // with its own parameter "10" rather than Coins.
                case "FlashlightGameImages":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, QuateVia.ingame.flashlight.TrialType.ImageSelection);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 60;
                    settings.rewardSettings.rewardType = RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = RewardType.ConstantCoins;
                    settings.rewardSettings.failedRewardParameter = "10";
                    break;
                // The FlashingText templates add the trial type and fixed item order but leave
                // pass and reward settings alone. They call SetGameSettings after their
                // parameters, unlike Karaoke, which calls it before.
                case "FlashingTextGameDialog":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    settings.moduleSettings.AddModuleParam(FlashingTextGame.ModuleParams.TrialType, QuateVia.ingame.flashlight.TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "FlashingTextGameImages":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    settings.moduleSettings.AddModuleParam(FlashingTextGame.ModuleParams.TrialType, QuateVia.ingame.flashlight.TrialType.ImageSelection);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // FlashingWords and FlashingLetters share the FlashingWordsGame module and differ
                // in the value under the lowercase trialType key: FlashWords or FlashLetters. The
                // letters variant also sets its own level icon before reading game settings.
                case "FlashingWords":
                    settings.SetBaseSettings(IngameModule.FlashingWordsGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashWords);
                    break;
                case "FlashingLetters":
                    settings.SetBaseSettings(IngameModule.FlashingWordsGame);
                    settings.levelIcon = "LevelIcons/FlashingLettersGame.png";
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashLetters);
                    break;
                case "KaraokeDialog":
                    settings.SetBaseSettings(IngameModule.Karaoke);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(Karaoke.ModuleParams.TrialType, QuateVia.ingame.flashlight.TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;
                // Pass threshold is 80 under CorrectPercentage, with a ConstantCoins reward of
                // "20". On failure the reward type is Coins, as in FlashlightGameDialog, and no
                // failed parameter is set here.
                case "TempleGame":
                    settings.SetBaseSettings(IngameModule.TempleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 80;
                    settings.rewardSettings.rewardType = RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = RewardType.Coins;
                    break;
                case "SoundAssembly":
                    settings.SetBaseSettings(IngameModule.SoundAssemblyGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "PictureIdentification":
                    settings.SetBaseSettings(IngameModule.PictureIdentificationGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "MemoryGame":
                    settings.SetBaseSettings(IngameModule.MemoryGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "LetterTracing":
                    settings.SetBaseSettings(IngameModule.LetterTracingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Same module and game settings as LetterTracing, marked as a DEMO with the Always
                // pass type. Failed trials are not repeated, and fixed order is switched on
                // through GroupedSetsAdaptation keys.
                case "LetterTracingDemo":
                    settings.SetBaseSettings(IngameModule.LetterTracingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedTrials, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    break;
                case "CookingGame":
                    settings.SetBaseSettings(IngameModule.CookingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Both phonology task names use the PhonologyTaskUI module and differ only in the
                // taskType value.
                case "SameOrDifferent":
                    settings.SetBaseSettings(IngameModule.PhonologyTaskUI);
                    settings.moduleSettings.AddModuleParam(PhonologyTaskUI.ModuleParams.taskType, PhonologyTaskUI.TaskType.SameOrDifferent);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Two labels share this body, so SelectOddOneOut and OddOneOut yield identical
                // settings, both with TaskType.SelectOddOneOut.
                case "SelectOddOneOut":
                case "OddOneOut":
                    settings.SetBaseSettings(IngameModule.PhonologyTaskUI);
                    settings.moduleSettings.AddModuleParam(PhonologyTaskUI.ModuleParams.taskType, PhonologyTaskUI.TaskType.SelectOddOneOut);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Built on the StoryDemo module, marked inactive, with the Always pass type and
                // DEMO intention. The sound folder and background paths are written after
                // SetGameSettings, so they are the final values this method leaves for those
                // fields.
                case "SongDemo":
                    settings.SetBaseSettings(IngameModule.StoryDemo);
                    settings.levelIcon = "LevelIcons/SongDemo";
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.inactive = true;
                    settings.trialSettings.soundFolder = "sound/songs";
                    settings.background = "graphics/songs/songbackground.png";
                    break;
                // Writing test tuned through WordFormingAdaptation keys: ForceCorrect on wrong
                // answers, the group-size text "4/6", one try, no replay of wrong trials and the
                // continuous group check. The pass type is AdaptationDetermines, one sound replay
                // is allowed, and the pause timeouts are 10.0f for the level and 0.0f for the
                // trial. The same timeout pair recurs in AssociationSymbolsTest_ReadAll and in
                // both other WordFormingTest templates.
                case "WordFormingTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "4/6");
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;
                // Shares trialCount 33 with AuditoryDetectionTest. This version reads game
                // settings, uses the Always pass type and allows one sound replay. The test
                // version instead skips game settings and adds useTestSounds.
                case "AuditoryDetectionTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.trialCount = 33;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;
                // PhonologyTest with the item highlighted during instructions, EndShowCorrect on
                // wrong answers and no sound repeat. Both fixedOrderItems and fixedOrder are set,
                // along with the "3/6" group size and the continuous check also seen in
                // WordRecognitionTest. The pass type is AdaptationDetermines, with ClickMap
                // analysis.
                case "PhonologyMemoryTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ClickMap;
                    break;
                // Skips SetBaseSettings and assigns gameModule and adaptation directly.
                // SetGameSettings runs in the middle: after the feedback keys and level intention,
                // but before the remaining keys and the pass and analysis fields. Only the lines
                // above it are exposed to anything it writes.
                case "PhonologyMemoryLevel_ReadAll":
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ClickMap;
                    break;
                // Fixed-order PhonologyTest in which the hourglass keeps running during
                // instructions and replayed stimuli are highlighted. It uses ManualEdit analysis,
                // one sound replay, a ConstantCoins reward of "20" and the Always pass type. No
                // feedback keys are added, so feedback is whatever the earlier calls set.
                case "PhonologyTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, false);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ManualEdit;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.rewardSettings.rewardType = RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    break;
                // Level counterpart of PhonologyTask_ReadAll, built the same way as
                // PhonologyMemoryLevel_ReadAll: direct gameModule and GroupedSetsAdaptation,
                // showing feedback and LEVEL intention, then the task keys. It adds no fixed-order
                // keys and no reward. Its pass type is AdaptationDetermines rather than Always.
                case "PhonologyLevel_ReadAll":
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, false);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);

                    settings.analysisSettings.analysisMethod = AnalysisMethod.ManualEdit;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    break;
                // PhonologyTestLarge with fixed ordering, no sound repeat, no instruction
                // highlight and ManualEdit analysis. automatedReplayStimuliTime is 20 here and 10
                // in AssociationSymbolsTest_ReadAll; both allow one sound replay.
                case "ReceptiveVocabulary_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ManualEdit;
                    settings.trialSettings.automatedReplayStimuliTime = 20;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;
                // PlainClassicGame with forced correction, sound repeat, GroupedSetsAdaptation and
                // ClickMap analysis. The score meter type is NONE and the pass type is Always. The
                // fixed-order keys come after the pass type, which has no effect on the result
                // because they write adaptationSettings, not passSettings. The pause timeout pair
                // matches the WordFormingTest templates.
                case "AssociationSymbolsTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ClickMap;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;
                // Forced correction with WrongAnswerCountLimitDuringForceCorrect set to 1, one
                // sound replay and LEVEL intention.
                case "LetterSoundTest1_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;
                    // Letter case is locked for this template: changing it is disallowed and
                    // overrideItemCase is set to Uppercase.
                    settings.itemSettings.allowChangeItemCase = false;
                    settings.itemSettings.overrideItemCase = ItemCase.Uppercase;
                    break;
                // Uses the same feedback keys and force-correct limit as LetterSoundTest1_ReadAll.
                // It adds GroupedSetsAdaptation in fixed order and the AdaptationDetermines pass
                // type, in place of LEVEL intention and the uppercase lock.
                // LetterSoundTest2_Monilukutaito differs from this case only by setting LEVEL
                // intention instead of the pass type.
                case "LetterSoundTest2_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    break;
                // Recognition test laid out with ColumnCount 2 and RowCount 2. It uses the "3/6"
                // group size with the continuous check on and the AdaptationDetermines pass type.
                // The ILS and Monilukutaito versions use 4 and 1 instead, the same product of 4,
                // with ItemSize 0.5f and the continuous check switched off.
                case "RecognitionTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    // The seed is the constant 1234 in all three RecognitionTest templates. Any
                    // ordering the adaptation draws from it therefore repeats the same way between
                    // runs and between these templates.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 2);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 2);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.AnswerMap;
                    break;
                // FluencyTest set up as an assessment. ASSESSMENT_LEVEL is assigned before
                // SetGameSettings here, whereas the Flare templates assign it last. It uses
                // QuestionnaireGame's pauseTimeOutTimerWhenTrialIsNotActive key with true, a
                // levelTimeOut of 120, 7 practice trials, showing feedback and the Always pass
                // type.
                case "Luksu_ReadAll":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);
                    settings.passSettings.levelTimeOut = 120;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 7;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;
                case "MemorySpanTestForward_ReadAll":
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.maxWrongAnswers, 0);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 0;
                    break;
                // FlareFirst and Flare are identical except for practiceTrialsInBeginning: 6 here
                // and 4 below. Both set the pause-timer key to false, where the Luksu templates
                // set it to true.
                case "FlareFirst":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);
                    settings.passSettings.levelTimeOut = 120;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 6;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;
                case "Flare":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);
                    settings.passSettings.levelTimeOut = 120;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;
                // Demo form of the Flare setup, with the same feedback keys, 4 practice trials and
                // one replay. It sets no level timeout, hourglass or pause-timer key, and uses
                // DEMO intention instead of ASSESSMENT_LEVEL.
                case "FlareInstructions":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    break;
                // Flare-like assessment with no feedback for wrong or correct answers, fixed order
                // and the pause timer set to true. It uses 4 practice trials and the group-size
                // text "1/5" with the continuous check on.
                case "Luksu_ILS":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "1/5");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelTimeOut = 120;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;
                // Identical to PhonologyTask_Monilukutaito except for the two feedback keys, which
                // here give no feedback on wrong or correct answers. Compared with
                // PhonologyTask_ReadAll, the hourglass stops during instructions, the model sound
                // plays first and practiceTrialsInBeginning is 1. Reward and pass type are left
                // unset by this case.
                case "PhonologyTask_ILS":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.playModelSoundFirst, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ManualEdit;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 1;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;
                // ILS counterpart of LetterSoundTest2_Monilukutaito. It keeps the same grouped
                // fixed-order adaptation, LEVEL intention and force-correct limit, but gives no
                // feedback and no sound repeat after a wrong answer.
                case "LetterSoundTest2_ILS":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;
                // Shares tries 1 and dontReplayWrongTrials with WordFormingTest_ReadAll, but sets
                // the continuous check to false. It gives no group-size text and no pass type,
                // hides the score meter and gives no feedback. WordFormingTest_Monilukutaito
                // differs from this case only in its feedback keys and sound repeat.
                case "WordFormingTest_ILS":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;
                // Same layout, item size, seed and replay settings as
                // RecognitionTest_Monilukutaito. The only difference is feedback: none here,
                // versus ForceCorrect with ShowCorrect there. Sound repeat after wrong answers and
                // the force-correct limit are set in both.
                case "RecognitionTest_ILS":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 4);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ItemSize, 0.5f);
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.AnswerMap;
                    break;

                // Same values as Luksu_ReadAll, except that levelPassType is not assigned and
                // ASSESSMENT_LEVEL is written last instead of before SetGameSettings.
                case "Luksu_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);
                    settings.passSettings.levelTimeOut = 120;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 7;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                // Shares several settings with PhonologyTask_ILS: the stopped hourglass during
                // instructions, replay highlighting, the model sound played first and the single
                // practice trial. It adds no feedback keys, so feedback stays as the earlier calls
                // left it.
                case "PhonologyTask_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.playModelSoundFirst, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.ManualEdit;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 1;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;
                // Matches LetterSoundTest2_ReadAll, except that it sets LEVEL intention in place
                // of the AdaptationDetermines pass type.
                case "LetterSoundTest2_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;
                // Takes the WordFormingTest_ILS setup and adds showing feedback plus a sound
                // repeat after a wrong answer.
                case "WordFormingTest_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;
                // Same as RecognitionTest_ILS, except that wrong answers force the correct one and
                // correct answers are shown.
                case "RecognitionTest_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 4);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ItemSize, 0.5f);
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.AnswerMap;
                    break;


                // QuestionnaireGame has no body of its own. goto case reuses the FluencyTest case,
                // so both names give identical settings.
                case "QuestionnaireGame":
                    goto case "FluencyTest";
                case "ClassicGame":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "ClassicGame-Grouped":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;
                case "PlainClassicGame":
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "ShootingRangeGame":
                    settings.SetBaseSettings(IngameModule.ShootingRangeGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "PirateGame":
                    settings.SetBaseSettings(IngameModule.PirateGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "LadderGame":
                    settings.SetBaseSettings(IngameModule.LadderGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "LadderGameModern":
                    settings.SetBaseSettings(IngameModule.LadderGameModern);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "FlowGame":
                    settings.SetBaseSettings(IngameModule.FlowGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "StarGame":
                    settings.SetBaseSettings(IngameModule.StarGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "FrogGame":
                    settings.SetBaseSettings(IngameModule.FrogGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // maxItems 12 is assigned before SetBaseSettings, the reverse of the usual order.
                // The value holds only if neither SetBaseSettings nor SetGameSettings writes
                // adaptationSettings.maxItems.
                case "DiggingGame":
                    settings.adaptationSettings.maxItems = 12;
                    settings.SetBaseSettings(IngameModule.DiggingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                case "BalloonGame":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Same as BalloonGame, but levelTimeOut is then set to 0 after game settings. Zero
                // is therefore the final value this method gives it, whatever SetGameSettings
                // supplied.
                case "BalloonGameWithoutTimeout":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelTimeOut = 0;
                    break;
                // Uses the separate BalloonGameContinuous module. This is the variant that the
                // Generic-PseudoRandom, Generic-Grouped, Generic-MultiChoice and
                // Fluent-Generic-Grouped lists include instead of BalloonGameClassic.
                case "BalloonGameContinuous":
                    settings.SetBaseSettings(IngameModule.BalloonGameContinuous);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Generic template that chooses among ten modules, including QuizGame, with
                // PseudoRandomAdaptation and LEVEL intention. gameModule is IngameModule.Generic
                // instead of a concrete module, and SetBaseSettings is not called.
                case "Generic-PseudoRandom":
                    // A new array is built on every call, so templates never share one module list
                    // and editing one template's list leaves the others unchanged.
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameModern,
                    IngameModule.BalloonGameContinuous,
                    IngameModule.QuizGame,
                    IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                // Same modules as Generic-PseudoRandom minus QuizGame, nine in total, with
                // GroupedSetsAdaptation. Fluent-Generic-Grouped below uses exactly this list.
                case "Generic-Grouped":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameModern,
                    IngameModule.BalloonGameContinuous,
                    IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                // Two labels share one body, so both spellings produce the same template. The list
                // holds seven modules and leaves out FlowGame, PirateGame and LadderGameModern.
                // maxItems and itemCountMultiplier are both 3. No adaptation type is assigned
                // here, so the adaptation is whatever the constructor or SetGameSettings leaves.
                // Wrong answers use DisableAnswer with sound repeat.
                case "Generic-MultiChoice":
                case "Generic-MultiChoise":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.BalloonGameContinuous,
                    IngameModule.QuizGame,
                    IngameModule.DiggingGame
                    };
                    settings.adaptationSettings.maxItems = 3;
                    settings.adaptationSettings.itemCountMultiplier = 3;
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                // Same nine modules and adaptation as Generic-Grouped, plus trialTimeout 3.0f,
                // faded texts and adaptive timeout.
                case "Fluent-Generic-Grouped":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameModern,
                    IngameModule.BalloonGameContinuous,
                    IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.trialTimeout = 3.0f;
                    settings.trialSettings.fadeTexts = true;
                    settings.trialSettings.adaptiveTimeout = true;
                    break;
                // QuizGame forwards to QuizGame-Regular with goto case, so both names produce
                // identical settings.
                case "QuizGame":
                    goto case "QuizGame-Regular";
                // Regular quiz with ForceCorrect on wrong answers, ShowCorrect and sound repeat.
                // Game settings are read after these keys are added.
                case "QuizGame-Regular":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Grouped quiz with noItemSounds, DisableAnswer on wrong answers and no sound
                // repeat, in contrast to the forced correction of QuizGame-Regular.
                case "QuizGame-Grouped":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                // Quiz on CategoryAdaptation with the same feedback keys as QuizGame-Grouped.
                // maxMistakesPerItem is set to 0 after game settings, so that is the last value
                // written here.
                case "QuizGame-Categories":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.adaptationSettings.adaptation = AdaptationType.CategoryAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.maxMistakesPerItem = 0;
                    break;
                // From here through AuditoryDuration, the five templates that list modules share
                // one nine-module list. It uses LadderGameClassic and BalloonGameClassic instead
                // of the Modern and Continuous variants in Generic-Grouped. This one adds
                // GeneralDimensionAdaptation with exactTrialCount.
                case "Generic-GeneralDimension":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameClassic,
                    IngameModule.BalloonGameClassic,
                    IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GeneralDimensionAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GeneralDimensionAdaptation.AdaptationParams.exactTrialCount, true);
                    break;
                case "Generic-Dimension":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameClassic,
                    IngameModule.BalloonGameClassic,
                    IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    break;
                // Unlike the other generic templates, this one does not call SetGameSettings. It
                // counts only correct trials for ending the level and passes the extra distractor
                // letters to LetterAdaptation as one comma-separated string, "q,w,c,z". It sets
                // LevelPassType.NeverPass.
                case "SpelEttLetters":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameClassic,
                    IngameModule.BalloonGameClassic,
                    IngameModule.DiggingGame,
                    };

                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.LetterAdaptation;
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = true;
                    settings.adaptationSettings.AddAdaptationParam(LetterAdaptation.AdaptationParams.additionalDistractorLetters, "q,w,c,z");
                    settings.passSettings.levelPassType = LevelPassType.NeverPass;
                    break;
                // Uses SpelEttDimensionAdaptation with LevelPassType.NeverPass, as in
                // SpelEttLetters. trialCount is -1, the only negative trial count in this method;
                // how -1 is handled is up to the code that reads trialCount.
                case "SpelEttDimension":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameClassic,
                    IngameModule.BalloonGameClassic,
                    IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.SpelEttDimensionAdaptation;
                    settings.adaptationSettings.trialCount = -1;
                    settings.passSettings.levelPassType = LevelPassType.NeverPass;
                    break;
                // Uses DimensionAdaptation like Generic-Dimension, but with the single ClassicGame
                // module through SetBaseSettings instead of a module list.
                case "Classic-Dimension":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    break;
                // CountOnlyCorrectTrialsForLevelEnding is set to false explicitly, the opposite of
                // SpelEttLetters, before AuditoryDurationAdaptation is chosen.
                case "AuditoryDuration":
                    settings.moduleSettings.possibleGameModules = new IngameModule[] {
                    IngameModule.ClassicGame,
                    IngameModule.FlowGame,
                    IngameModule.StarGame,
                    IngameModule.FrogGame,
                    IngameModule.PirateGame,
                    IngameModule.ShootingRangeGame,
                    IngameModule.LadderGameClassic,
                    IngameModule.BalloonGameClassic,
                    IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = false;
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationAdaptation;
                    break;
                // WordJoining module with EkapeliAlkuSynonymAdaptation and the same explicit false
                // for counting only correct trials.
                case "EkapeliSynonyms":
                    settings.SetBaseSettings(IngameModule.WordJoining);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = false;
                    settings.adaptationSettings.adaptation = AdaptationType.EkapeliAlkuSynonymAdaptation;
                    break;
                // Sets module and adaptation directly, without SetBaseSettings or game settings,
                // and marks the level as a DEMO. ItemSizeTest below is built the same way, with
                // GroupedSetsAdaptation and no intention.
                case "SyllableDemo-Norwegian":
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    break;
                // The writing variants here keep BaseWritingGame and differ only in level icon.
                // The two missing-part names share one body and one icon.
                case "WordForming_Syllable":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/SyllableWriting.png";
                    break;
                case "WordForming_MissingLetter":
                case "WordForming_MissingSyllable":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/MissingPartWriting.png";
                    break;
                // The four demo templates from here set nothing but their module.
                case "JoinDemo":
                    settings.SetBaseSettings(IngameModule.JoinDemo);
                    break;
                case "StoryDemo":
                    settings.SetBaseSettings(IngameModule.StoryDemo);
                    break;
                case "SelectionDemo":
                    settings.SetBaseSettings(IngameModule.SelectionDemo);
                    break;
                case "MinimalPairDemo":
                    settings.SetBaseSettings(IngameModule.MinimalPairDemo);
                    break;
                case "ItemSizeTest":
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;
                // Test form of the auditory detection task: trialCount 33 and the useTestSounds
                // key, with no game settings and no pass type.
                case "AuditoryDetectionTest":
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.adaptationSettings.trialCount = 33;
                    settings.adaptationSettings.AddAdaptationParam(AuditoryDetectionAdaptation.AdaptationParams.useTestSounds, true);
                    break;
                // Any name without a label lands here, including null and case or spelling
                // variants of existing names. Because the message concatenates the name, a null
                // name appears as empty text in it.
                default:
                    throw new System.ArgumentException("Template " + templateName + " not defined");

            }
        }
    }
}
