/*
 * Picks the letters stream until IsCompleted reports it done and the words stream has levels, then
 * the words stream; CanRead lets only letters be read before that switch.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Spel (Swedish): the letters stream until all of it is passed, then the words stream.
    /// </summary>
    public class SpelEttLevelChooser : BaseLevelChooser {
        private readonly string lettersStream;
        private readonly string wordsStream;

        public SpelEttLevelChooser(string lettersStream, string wordsStream) {
            this.lettersStream = lettersStream;
            this.wordsStream = wordsStream;
        }

        protected override List<GameLevel> ChooseLevels(int preferredCount) {
            // An empty words stream keeps the player on letters even after completion, so the
            // chooser never moves to a stream with no levels.
            string stream = IsCompleted(lettersStream) && StreamLevels(wordsStream).Count > 0 ? wordsStream : lettersStream;
            return NextOfStream(stream, preferredCount, true);
        }

        public override bool CanRead(ContentType content) {
            // Every content type other than letters stays unreadable until the letters stream is
            // completed.
            return content == ContentType.Letters || IsCompleted(lettersStream);
        }

        public override bool NeedToAlwaysHaveLevels() {
            return true;
        }
    }
}
