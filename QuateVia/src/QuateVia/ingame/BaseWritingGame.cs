using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    /// <summary>
    /// The word-forming game: the trial's word is heard, its pieces lie as blocks
    /// (WordFormingItem) below a row of answer slots. A block clicked or dropped on a slot goes
    /// there; with every slot filled the apply button checks the word. A wrong word gets another
    /// try (the right pieces stay when lockCorrectWordParts is on) until the adaptation's tries
    /// are used up.
    /// </summary>
    public class BaseWritingGame : BaseTrialGame
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))] lockCorrectWordParts,
            [Template(typeof(bool))] playWrongWordSound,
        }

        [Header("BaseWritingGame")]
        public Button applyButton;
        public Slot slotPrefab;
        public Transform slotsHolder;
        [Tooltip("The layer of the blocks lying free; a block in a slot is on slotItemsLayer.")]
        public int trialItemsLayer = 0;
        public int slotItemsLayer = 1;
        [SerializeField] private float slotSpacing = 1.2f;
        [SerializeField] private float slotsY = 1.5f;
        [SerializeField] private float blocksY = -1.5f;
        [SerializeField] private Color correctSlotColor = Color.green;

        /// <summary>The answer slots of the trial, left to right.</summary>
        public readonly List<Slot> answerSlots = new List<Slot>();
        /// <summary>The block in each answer slot, or null for an empty slot.</summary>
        public readonly List<WordFormingItem> answer = new List<WordFormingItem>();
        /// <summary>The block the player worked on last, or null.</summary>
        [System.NonSerialized] public WordFormingItem lastChosenObject;

        private readonly List<WordFormingItem> blocks = new List<WordFormingItem>();
        /// <summary>The right piece of each slot.</summary>
        private readonly List<string> correctPieces = new List<string>();
        private bool allowInteraction;
        private bool lockCorrectWordParts = true;
        private bool playWrongWordSound;
        private int wrongTries;

        /// <summary>Whether the blocks and slots take the player's input now.</summary>
        public bool AllowInteraction
        {
            get { return allowInteraction && IsInteractable(); }
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("WordForming");
            level.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.defaultSoundFolder;
            level.AddContentRawData("ka-la");
            level.AddContentRawData("ta-lo");
            level.AddContentRawData("si-ka");
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override void Start()
        {
            base.Start();
            lockCorrectWordParts = GetModuleParam(ModuleParams.lockCorrectWordParts, lockCorrectWordParts);
            playWrongWordSound = GetModuleParam(ModuleParams.playWrongWordSound, playWrongWordSound);
            applyButton.onClick.AddListener(ApplyAnswer);
            applyButton.interactable = false;
            PlayLevelInstructionsAndStartTrial();
        }

        /// <summary>Lays out the slots of the word and the blocks of its pieces, and says the word.</summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();
            List<TrialItem> items = activeTrial.Items;
            List<TrialItem> pieces = new List<TrialItem>();
            foreach (TrialItem item in items)
            {
                if (item.itemType != ItemType.MODEL)
                {
                    pieces.Add(item);
                }
            }

            correctPieces.Clear();
            for (int i = 0; ; i++)
            {
                TrialItem piece = pieces.Find(p => p.indexInWordFormingTarget == i && p.itemType != ItemType.DISTRACTOR);
                if (piece == null)
                {
                    break;
                }
                correctPieces.Add(piece.RichText);
            }
            CreateSlots(correctPieces.Count > 0 ? correctPieces.Count : pieces.Count);

            blocks.Clear();
            for (int i = 0; i < pieces.Count; i++)
            {
                WordFormingItem block = trialItemFactory.CreateItem(pieces[i]) as WordFormingItem;
                if (block == null)
                {
                    Debug.LogError("The item factory of " + name + " does not make WordFormingItems");
                    continue;
                }
                block.Game = this;
                Vector3 home = new Vector3((i - (pieces.Count - 1) * 0.5f) * slotSpacing, blocksY, 0f);
                block.transform.position = home;
                block.gameObject.SetInternalData("oldx", (double)home.x);
                block.gameObject.SetInternalData("oldy", (double)home.y);
                block.gameObject.SetInternalData("inslot", false);
                block.gameObject.layer = trialItemsLayer;
                block.DefaultSortingOrder = i;
                blocks.Add(block);
            }

            wrongTries = 0;
            lastChosenObject = null;
            allowInteraction = true;
            applyButton.interactable = false;
            PlayTrialInstruction(0.5f);
            return items;
        }

        private void CreateSlots(int count)
        {
            ClearSlots();
            Transform holder = slotsHolder != null ? slotsHolder : transform;
            for (int i = 0; i < count; i++)
            {
                Slot slot = Instantiate(slotPrefab, holder);
                slot.gameObject.name = "Slot " + i;
                slot.transform.position = holder.position + new Vector3((i - (count - 1) * 0.5f) * slotSpacing, slotsY, 0f);
                slot.AttachedBlock = null;
                answerSlots.Add(slot);
                answer.Add(null);
            }
        }

        private void ClearSlots()
        {
            foreach (Slot slot in answerSlots)
            {
                if (slot != null)
                {
                    Destroy(slot.gameObject);
                }
            }
            answerSlots.Clear();
            answer.Clear();
        }

        /// <summary>The first empty answer slot, or -1 when every slot holds a block.</summary>
        public int GetFreeAnswerSlot()
        {
            for (int i = 0; i < answer.Count; i++)
            {
                if (answer[i] == null)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Puts the block in the slot (a block lying there goes home first). With working, the
        /// player moved it, and it becomes the last chosen block. A full row lets the word be
        /// applied.
        /// </summary>
        public void MoveToAnswerSlot(WordFormingItem block, int slotIndex, bool working)
        {
            if (block == null || slotIndex < 0 || slotIndex >= answer.Count)
            {
                return;
            }
            WordFormingItem occupant = answer[slotIndex];
            if (occupant != null && occupant != block)
            {
                FreeSlot(occupant);
                MoveHome(occupant);
            }
            FreeSlot(block);

            answer[slotIndex] = block;
            answerSlots[slotIndex].AttachedBlock = block;
            block.gameObject.SetInternalData("inslot", true);
            block.gameObject.layer = slotItemsLayer;
            Vector3 slotPos = answerSlots[slotIndex].transform.position;
            block.transform.position = new Vector3(slotPos.x, slotPos.y, block.transform.position.z);
            block.rb2D.velocity = Vector2.zero;
            block.rb2D.gravityScale = 0f;
            if (working)
            {
                lastChosenObject = block;
                SoundEngine.Instance.PlayClickEffect();
            }
            if (applyButton != null)
            {
                applyButton.interactable = GetFreeAnswerSlot() == -1;
            }
        }

        /// <summary>Takes the block out of its slot (nothing happens for a block in none).</summary>
        public void FreeSlot(WordFormingItem block)
        {
            if (block == null)
            {
                return;
            }
            int index = answer.IndexOf(block);
            if (index < 0)
            {
                return;
            }
            answer[index] = null;
            answerSlots[index].AttachedBlock = null;
            block.gameObject.SetInternalData("inslot", false);
            block.gameObject.layer = trialItemsLayer;
            if (applyButton != null)
            {
                applyButton.interactable = false;
            }
        }

        /// <summary>
        /// While a block is dragged it passes through the other blocks and the slots; on release
        /// it collides again.
        /// </summary>
        public void IgnoreBlockCollisions(WordFormingItem block, bool ignoreBlocks, bool ignoreSlots)
        {
            if (block != null && block.coll2D != null)
            {
                block.coll2D.isTrigger = ignoreBlocks || ignoreSlots;
            }
        }

        /// <summary>The apply button: the word in the slots is the trial's answer.</summary>
        public void ApplyAnswer()
        {
            if (!AllowInteraction || GetFreeAnswerSlot() != -1)
            {
                return;
            }
            StringBuilder formed = new StringBuilder();
            foreach (WordFormingItem block in answer)
            {
                formed.Append(block.Item != null ? block.Item.RichText : string.Empty);
            }
            string word = formed.ToString();
            TrialItem target = activeTrial.firstTarget;
            bool correct = target != null && word == target.RichText.Replace("-", string.Empty);

            allowInteraction = false;
            applyButton.interactable = false;
            WordFormingItemBehaviour wordBehaviour = itemBehaviour as WordFormingItemBehaviour;
            if (wordBehaviour != null)
            {
                wordBehaviour.WordFormed(word, correct);
            }
            else
            {
                itemBehaviour.itemEvents.InvokeTrialSelectedEvent(word, correct);
            }

            WordFormingAdaptation wordAdaptation = adaptation as WordFormingAdaptation;
            int tries = wordAdaptation != null ? wordAdaptation.tries : 2;
            if (correct)
            {
                MarkSlots();
                trialBehaviour.EndTrial();
            }
            else
            {
                wrongTries++;
                if (playWrongWordSound && levelSounds.wrongItemSound != null)
                {
                    SoundEngine.Instance.Play(levelSounds.wrongItemSound);
                }
                if (wrongTries >= tries)
                {
                    trialBehaviour.EndTrial();
                }
                else
                {
                    StartCoroutine(RetryRoutine());
                }
            }
        }

        /// <summary>After a wrong word: the wrong blocks go home (all of them unless right pieces are locked) and the player tries again.</summary>
        private IEnumerator RetryRoutine()
        {
            trialBehaviour.trialAnimPlaying = true;
            yield return new WaitForSeconds(WaitAfterWrong);
            for (int i = 0; i < answer.Count; i++)
            {
                WordFormingItem block = answer[i];
                if (block == null)
                {
                    continue;
                }
                bool right = i < correctPieces.Count && block.Item != null && block.Item.RichText == correctPieces[i];
                if (lockCorrectWordParts && right)
                {
                    // A locked piece stays in its slot and can no longer be moved.
                    block.gameObject.SetClickable(false);
                }
                else
                {
                    FreeSlot(block);
                    MoveHome(block);
                }
            }
            PlayTrialInstruction(0f);
            trialBehaviour.trialAnimPlaying = false;
            allowInteraction = true;
        }

        private static void MoveHome(WordFormingItem block)
        {
            object x = block.gameObject.GetInternalData("oldx");
            object y = block.gameObject.GetInternalData("oldy");
            if (x is double && y is double)
            {
                block.transform.position = new Vector3((float)(double)x, (float)(double)y, block.transform.position.z);
            }
        }

        private void MarkSlots()
        {
            foreach (WordFormingItem block in answer)
            {
                if (block != null)
                {
                    block.BackSpriteColor = correctSlotColor;
                }
            }
        }

        protected override void ResetTrialObjects()
        {
            foreach (WordFormingItem block in blocks)
            {
                if (block != null)
                {
                    block.gameObject.SetInternalData("inslot", null);
                    block.gameObject.SetClickable(true);
                }
            }
            blocks.Clear();
            ClearSlots();
            base.ResetTrialObjects();
        }

        /// <summary>The game's pause after a wrong answer.</summary>
        private static float WaitAfterWrong
        {
            get
            {
                QuateVia.game.GeneralSettings settings = QuateVia.game.GameSettings.generalSettings;
                return settings != null ? settings.defaultWaitAfterWrong : 1f;
            }
        }
    }
}
