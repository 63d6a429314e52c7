/*
 * Turns each content line into a word-forming trial: ParseSet keeps the line's first item as an
 * unclickable MODEL target, and BuildTrial adds that word's pieces, each tagged with its place in
 * the word, then shuffles them. SetupAdaptation reads the level's parameters first.
 */
using System.Collections.Generic;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Word forming: each line is a word to build. The trial holds the word as its MODEL
    /// target and the pieces to build it from (its syllables when hyphenated, else its letters),
    /// shuffled. The player has `tries` tries per word.
    /// </summary>
    public class WordFormingAdaptation : GroupedSetsAdaptation
    {
        public new enum AdaptationParams
        {
            [Template(typeof(bool))] dontReplayWrongTrials,
            [Template(typeof(bool))] fixedOrder,
            [Template(typeof(bool))] playItemSounds,
            [Template(typeof(string))] requireCorrectAnswerGroupSize,
            [Template(typeof(int))] tries,
            [Template(typeof(bool))] useContinuousCorrectAnswerGroupCheck,
        }

        /// <summary>Tries the player has for each word.</summary>
        public int tries = 2;

        public override void SetupAdaptation()
        {
            base.SetupAdaptation();
            var a = levelSettings.adaptationSettings;
            fixedOrder = a.GetAdaptationParam(AdaptationParams.fixedOrder, fixedOrder);
            playItemSounds = a.GetAdaptationParam(AdaptationParams.playItemSounds, playItemSounds);
            tries = a.GetAdaptationParam(AdaptationParams.tries, tries);
            // The setting is negated, so wrong words are replayed unless dontReplayWrongTrials is
            // true.
            repeatFailedTrials = !a.GetAdaptationParam(AdaptationParams.dontReplayWrongTrials, false);
            SetGroupRequirement(a.GetAdaptationParam(AdaptationParams.requireCorrectAnswerGroupSize, (string)null));
            continuousGroupCheck = a.GetAdaptationParam(AdaptationParams.useContinuousCorrectAnswerGroupCheck, continuousGroupCheck);
            // Set on every setup, whatever the level's settings say.
            fixedOrderItems = true;
        }

        protected override List<TrialItem> ParseSet(string line)
        {
            List<TrialItem> items = ParseTrialLine(line);
            if (items.Count > 0)
            {
                // Only the first item of the line is kept; an empty result, from a line with no
                // items, is returned as it is.
                items.RemoveRange(1, items.Count - 1);
                items[0].itemType = ItemType.MODEL;
                items[0].canClick = false;
            }
            return items;
        }

        protected override Trial BuildTrial(Trial trial)
        {
            TrialItem model = trial.firstTarget;
            // This runs before the pieces are built, so PlainText below is already without
            // hyphens: a text "ca-t" under the name "cat" gives the three letters c, a, t.
            trial.firstTarget.RichText = model.PlainText.Replace("-", string.Empty);
            // The syllables come from the name, not the text: "ba-na-na" gives "ba", "na", "na",
            // each a separate item.
            string[] pieces = model.name.Contains("-") ? model.name.Split('-') : null;
            List<TrialItem> parts = new List<TrialItem>();
            int count = pieces != null ? pieces.Length : model.PlainText.Length;
            for (int i = 0; i < count; i++)
            {
                string piece = pieces != null ? pieces[i] : model.PlainText.Substring(i, 1);
                TrialItem part = new TrialItem(piece, piece, null);
                // Repeated pieces keep their own index (0, 1, 2 for "ba-na-na"), so the built
                // word's order stays known after the shuffle.
                part.indexInWordFormingTarget = i;
                parts.Add(part);
            }
            // Only the pieces are shuffled; they are appended after the items already in the
            // trial.
            parts.Shuffle(random);
            trial.Items.AddRange(parts);
            trial.contentType = ContentType.Words;
            return trial;
        }
    }
}
