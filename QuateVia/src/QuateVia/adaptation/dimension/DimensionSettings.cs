using System;
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.adaptation.dimension {
    /// <summary>
    /// The game's rules for content dimensions (letters, syllables, words, ...): triggers that
    /// fire when the player knows enough of a dimension, and limits that hold a dimension back
    /// until their triggers have fired. A fired trigger is kept in the player's progress.
    /// </summary>
    public class DimensionSettings {
        public RequirementType generalDimensionContentRequirement = RequirementType.knowsNothing;
        public bool generalDimensionShowLearnedLetters;
        /// <summary>Share of letters known below which only letters are played.</summary>
        public float generalDimensionLettersOnlyLimit;

        private readonly List<DimensionTrigger> triggers = new List<DimensionTrigger>();
        private readonly List<DimensionLimit> limits = new List<DimensionLimit>();
        private readonly Dictionary<ContentType, float> minContentChances = new Dictionary<ContentType, float>();

        /// <summary>True once Activate has been called after the setup.</summary>
        public bool IsActive { get; private set; }

        public void Activate() {
            IsActive = true;
        }

        public void AddDimensionTrigger(DimensionTrigger trigger) {
            triggers.Add(trigger);
        }

        public void AddDimensionLimit(DimensionLimit limit) {
            limits.Add(limit);
        }

        /// <summary>The least chance that a trial of a general dimension level uses this content type.</summary>
        public void SetMinContentChance(ContentType type, float chance) {
            minContentChances[type] = chance;
        }

        /// <summary>Whether the named trigger has fired for the current player.</summary>
        public static bool IsTriggered(string triggerName) {
            PlayerProgress progress = PlayerHandler.CurrentPlayer != null ? PlayerHandler.CurrentPlayer.progress : null;
            return progress != null && progress.GetFromDictionary(ProgressID.adaptationTrigger, triggerName, false);
        }

        /// <summary>
        /// How many items of the content type the player may get: the smallest limit whose
        /// triggers have not all fired, or int.MaxValue when nothing holds the type back.
        /// </summary>
        public int GetContentLimit(ContentType type) {
            int limit = int.MaxValue;
            foreach (DimensionLimit l in limits) {
                if (l.contentType == type && !Array.TrueForAll(l.triggerNames, IsTriggered)) {
                    limit = Math.Min(limit, l.limit);
                }
            }
            return limit;
        }

        /// <summary>
        /// Fires the triggers of the content type that the player's knowledge now reaches:
        /// records them in the progress, queues their levels and calls their listeners. Each
        /// trigger fires once per player.
        /// </summary>
        public void CheckTriggers(ContentType type, float percentageKnown, int itemsKnown) {
            PlayerProgress progress = PlayerHandler.CurrentPlayer != null ? PlayerHandler.CurrentPlayer.progress : null;
            if (progress == null) {
                return;
            }
            foreach (DimensionTrigger trigger in triggers) {
                if (trigger.contentType == type && !IsTriggered(trigger.name) && trigger.IsReached(percentageKnown, itemsKnown)) {
                    progress.PutToDictionary(ProgressID.adaptationTrigger, trigger.name, true);
                    if (trigger.enabledLevels != null && trigger.enabledLevels.Length > 0) {
                        progress.AddRangeToList(ProgressID.levelQueue, trigger.enabledLevels);
                    }
                    trigger.Fire();
                }
            }
        }
    }

    /// <summary>
    /// Fires when the player knows a share (0..1) or a count of a content type; -1 leaves
    /// either condition out. Levels given to it are queued for the player when it fires.
    /// </summary>
    public class DimensionTrigger {
        public readonly string name;
        public readonly ContentType contentType;
        public readonly float percentageKnown;
        public readonly int itemsKnown;
        public readonly string[] enabledLevels;
        private event Action triggerEnabled;

        public DimensionTrigger(string name, ContentType contentType, float percentageKnown, int itemsKnown = -1, string[] enabledLevels = null) {
            this.name = name;
            this.contentType = contentType;
            this.percentageKnown = percentageKnown;
            this.itemsKnown = itemsKnown;
            this.enabledLevels = enabledLevels;
        }

        /// <summary>Called when the trigger fires for the current player.</summary>
        public void AddTriggerEnabledListener(Action listener) {
            triggerEnabled += listener;
        }

        public bool IsReached(float percentage, int count) {
            return (percentageKnown >= 0 && percentage >= percentageKnown) || (itemsKnown >= 0 && count >= itemsKnown);
        }

        internal void Fire() {
            if (triggerEnabled != null) {
                triggerEnabled();
            }
        }
    }

    /// <summary>
    /// Holds a content type at `limit` items until all the named triggers have fired.
    /// </summary>
    public class DimensionLimit {
        public readonly ContentType contentType;
        public readonly int limit;
        public readonly string[] triggerNames;

        public DimensionLimit(ContentType contentType, int limit, params string[] triggerNames) {
            this.contentType = contentType;
            this.limit = limit;
            this.triggerNames = triggerNames;
        }
    }
}
