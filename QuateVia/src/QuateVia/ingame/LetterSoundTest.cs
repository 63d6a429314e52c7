/*
 * Runs trials in which items are laid out in a line and clicked after a sound instruction. Start
 * applies optional module parameters to the item layout and then begins the level instructions.
 * GenerateTrial lays out the items, builds an instruction from the target items' sounds when the
 * trial defines none, and keeps trialAnimPlaying set until that instruction finishes.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame
{
    public class LetterSoundTest : BaseTrialGame
    {
        /// <summary>
        /// Module parameters, each tagged with the type it is read as.
        /// </summary>
        public enum ModuleParams {
            [TemplateAttribute(typeof(int))]
            AllowedWrongItemSelections,
            [TemplateAttribute(typeof(int))]
            ColumnCount,
            [TemplateAttribute(typeof(int))]
            RowCount,
            [TemplateAttribute(typeof(float))]
            ItemSize
        };

        int allowedWrongItemSelections = 0;
        public int AllowedWrongItemSelections { get { return allowedWrongItemSelections; } }

        /// <summary>
        /// ReadAll builds use their named level when present; any other game, or a missing level,
        /// falls back to a new LetterSoundTest-Feedback level using the default sound folder.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel test = null;

            if (LaunchConfig.Instance.gameID == GameID.ReadAll)
                test = GameLevels.Instance.GetLevel("ReadAll:Sanojen tunnistustehtävä", true);
            if (test == null)
            {
                test = new GameLevel("LetterSoundTest-Feedback");
                test.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            }

            return test;
        }

        protected override void Start()
        {
            base.Start();

            // The current value 0 serves as default when the parameter is absent.
            allowedWrongItemSelections = GetModuleParam(ModuleParams.AllowedWrongItemSelections, allowedWrongItemSelections);

            var itemFactory = trialItemFactory as PositioningItemFactory;
            if (itemFactory != null)
            {
                // Layout overrides apply only to a PositioningItemFactory and only for positive
                // values, so the -1 and 0 defaults leave the factory's own layout; the same local
                // holds the row count first and then the column count.
                int columnCount = GetModuleParam(ModuleParams.RowCount, -1);
                if (columnCount > 0)
                    itemFactory.overridingRowCount = columnCount;

                columnCount = GetModuleParam(ModuleParams.ColumnCount, -1);
                if (columnCount > 0)
                    itemFactory.overridingColumnCount = columnCount;

                float itemSize = GetModuleParam(ModuleParams.ItemSize, 0.0f);
                if (itemSize > 0.0f)
                    itemFactory.overridingItemSize = itemSize;
            }

            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var trialItems = activeTrial.Items;

            (trialItemFactory as PositioningItemFactory).GenerateLineTrial(activeTrial, 0, new GameEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked), false);
            // Stays true while the instruction plays; InstructionsPlayed clears it once the queued
            // sound ends.
            trialBehaviour.trialAnimPlaying = true;

            // If trial instruction sound clips are not defined in the items XML, we generate instructions to play all target item sound clips in sequence
            if (!activeTrial.HasInstructions())
            {
                // Collects the first sound of each target item that has one, in item order, so
                // several targets play back to back as one instruction.
                var soundInstruction = new List<RandomSound>();
                foreach (var item in trialItems) {
                    if (item.isTarget && item.HasItemSound) {
                        soundInstruction.Add(item.FirstItemSound);
                    }
                }
                activeTrial.AddSoundInstruction(soundInstruction);
            }

            PlayTrialInstruction(0, new SoundListener(InstructionsPlayed));

            return trialItems;
        }

        void InstructionsPlayed(QueuedSound sound) {
            trialBehaviour.trialAnimPlaying = false;
        }
    }
}
