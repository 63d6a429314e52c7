namespace QuateVia.ingame.sentenceforming {
    /// <summary>
    /// Item behaviour of the modules where the player forms a sentence as a whole (segmentation,
    /// sentence forming): the module hands over the formed sentence, which is the trial's answer.
    /// </summary>
    public class SentenceItemBehaviour : BaseItemBehaviour {
        /// <summary>The player's sentence is ready: it goes to the trial as its answer, right or wrong.</summary>
        public void SentenceFormed(string sentence, bool correct) {
            itemEvents.InvokeTrialSelectedEvent(sentence, correct);
        }
    }
}
