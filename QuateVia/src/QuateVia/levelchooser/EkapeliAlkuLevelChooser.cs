using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.player;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Ekapeli's chooser. The player's reading level setting picks the stream: letters play the
    /// practice stream, words the words stream, fluency the fluency stream and auditory
    /// duration the duration practice stream. On Automatic the player moves on by progress:
    /// the practice stream until all of it is passed, then the words stream, then fluency.
    /// The first unpassed level of the stream comes first; a passed stream is replayed at random.
    /// </summary>
    public class EkapeliAlkuLevelChooser : BaseLevelChooser {
        private readonly string practiceStream;
        private readonly string wordsStream;
        private readonly string fluencyStream;
        private readonly string durationPracticeStream;

        public EkapeliAlkuLevelChooser(string practiceStream, string wordsStream, string fluencyStream, string durationPracticeStream) {
            this.practiceStream = practiceStream;
            this.wordsStream = wordsStream;
            this.fluencyStream = fluencyStream;
            this.durationPracticeStream = durationPracticeStream;
        }

        private static ReadingLevelSetting ReadingLevel {
            get { return Progress != null ? Progress.GetSetting(ProgressID.readingLevelSetting, ReadingLevelSetting.Automatic) : ReadingLevelSetting.Automatic; }
        }

        /// <summary>The stream that the player plays now.</summary>
        public string CurrentStream {
            get {
                switch (ReadingLevel) {
                    case ReadingLevelSetting.Letters:
                        return practiceStream;
                    case ReadingLevelSetting.Words:
                        return wordsStream;
                    case ReadingLevelSetting.Fluency:
                        return fluencyStream;
                    case ReadingLevelSetting.AuditoryDuration:
                        return durationPracticeStream;
                }
                foreach (string stream in new[] { practiceStream, wordsStream, fluencyStream }) {
                    if (Unpassed(stream).Count > 0) {
                        return stream;
                    }
                }
                return StreamLevels(fluencyStream).Count > 0 ? fluencyStream : practiceStream;
            }
        }

        protected override List<GameLevel> ChooseLevels(int preferredCount) {
            return NextOfStream(CurrentStream, preferredCount, false);
        }

        /// <summary>
        /// Letters always; syllables and words once the practice stream is passed (or the
        /// reading level says words or more); sentences once the words stream is passed (or on
        /// fluency).
        /// </summary>
        public override bool CanRead(ContentType content) {
            ReadingLevelSetting level = ReadingLevel;
            switch (content) {
                case ContentType.Syllables:
                case ContentType.Words:
                    return level == ReadingLevelSetting.Words || level == ReadingLevelSetting.Fluency || IsCompleted(practiceStream);
                case ContentType.Sentences:
                    return level == ReadingLevelSetting.Fluency || IsCompleted(wordsStream);
                default:
                    return true;
            }
        }

        public override bool CanSkipLevelsAfterTries() {
            return true;
        }

        public override bool NeedToAlwaysHaveLevels() {
            return true;
        }
    }
}
