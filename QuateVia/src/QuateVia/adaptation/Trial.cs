using System.Collections.Generic;
using QuateVia.sound;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One task of a level: the items shown (targets among them) and the instructions played
    /// before the player answers.
    /// </summary>
    public class Trial
    {
        public List<TrialItem> Items = new List<TrialItem>();
        public ItemCase ItemCase = ItemCase.NONE;
        public ContentType contentType = ContentType.Undefined;
        public TrialDifficulty difficulty = TrialDifficulty.DEFAULT;
        /// <summary>A practice trial does not count toward the level's result.</summary>
        public bool practiceTrial;
        /// <summary>Instruction text shown with the trial, or null.</summary>
        public string TextInstruction;
        /// <summary>Name of a font that the trial's texts use instead of the game's font, or null.</summary>
        public string OverrideFont;
        private readonly List<List<RandomSound>> soundInstructions = new List<List<RandomSound>>();

        /// <summary>The first target item, or null when the trial has none.</summary>
        public TrialItem firstTarget
        {
            get
            {
                foreach (TrialItem item in Items)
                {
                    if (item.isTarget)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        public void AddItem(TrialItem item)
        {
            Items.Add(item);
        }

        /// <summary>The items that are not targets.</summary>
        public List<TrialItem> GetDistractors()
        {
            return Items.FindAll(i => !i.isTarget);
        }

        public bool HasInstructions()
        {
            return soundInstructions.Count > 0;
        }

        /// <summary>Adds an instruction made of sounds played one after another.</summary>
        public void AddSoundInstruction(List<RandomSound> sounds)
        {
            soundInstructions.Add(sounds);
        }

        /// <summary>The sounds of the instruction at the index, or null when there is none.</summary>
        public List<RandomSound> GetSoundInstruction(int index)
        {
            return index >= 0 && index < soundInstructions.Count ? soundInstructions[index] : null;
        }
    }
}
