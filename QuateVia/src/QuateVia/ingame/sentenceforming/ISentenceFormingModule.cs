using QuateVia.levels;
using UnityEngine;

namespace QuateVia.ingame.sentenceforming {
    /// <summary>
    /// This interface is used to gain access to the word holders that exist in the sentence forming game.
    /// </summary>
    public interface ISentenceFormingModule {

        /// <summary>
        /// Function to setup all the word holder that contain each a word in the sentence
        /// </summary>
        void SetupWordHolders();
    }
}
