using System.Collections.Generic;
using QuateVia.levels;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Reads through all the levels: every stream in file order, each level until passed.
    /// Pretests (the PRETEST_STREAM stream) come first when UseCustomPretests is set; a story
    /// of StoryStreamName follows every STORY_EVERY passed levels. At the end of the streams the
    /// failed levels come again (RepeatFailedLevelsAtEndOfStream), then random levels
    /// (GiveRandomLevelsAtEnd).
    /// </summary>
    public class ReadAllLevelChooser : BaseLevelChooser {
        public const string PRETEST_STREAM = "Pretests";
        public const int STORY_EVERY = 3;

        public bool GiveRandomLevelsAtEnd;
        public bool RepeatFailedLevelsAtEndOfStream = true;
        public string StoryStreamName;
        public bool UseCustomPretests;

        /// <summary>The levels read through, in order: the streams other than pretests and stories.</summary>
        protected virtual List<GameLevel> MainLevels() {
            List<GameLevel> levels = new List<GameLevel>();
            foreach (GameLevelStream stream in GameLevels.Instance.GetStreamsReference()) {
                if (stream.streamName != StoryStreamName && stream.streamName != PRETEST_STREAM) {
                    levels.AddRange(StreamLevels(stream.streamName));
                }
            }
            return levels;
        }

        protected virtual string PretestStream {
            get { return PRETEST_STREAM; }
        }

        protected override List<GameLevel> ChooseLevels(int preferredCount) {
            List<GameLevel> result = new List<GameLevel>();
            if (UseCustomPretests) {
                result.AddRange(Unpassed(PretestStream));
            }
            List<GameLevel> main = MainLevels();
            List<GameLevel> stories = Unpassed(StoryStreamName);
            if (stories.Count > 0 && main.FindAll(IsPassed).Count >= (StreamLevels(StoryStreamName).Count - stories.Count + 1) * STORY_EVERY) {
                result.Add(stories[0]);
            }
            // A level tried and failed waits for the end of the streams when repeats are on.
            List<GameLevel> unpassed = main.FindAll(l => !IsPassed(l));
            List<GameLevel> fresh = unpassed.FindAll(l => !RepeatFailedLevelsAtEndOfStream || TimesTried(l) == 0);
            result.AddRange(fresh);
            if (RepeatFailedLevelsAtEndOfStream) {
                result.AddRange(unpassed.FindAll(l => TimesTried(l) > 0));
            }
            if (result.Count == 0 && GiveRandomLevelsAtEnd) {
                result.AddRange(RandomLevels(main, preferredCount));
            }
            return result;
        }

        public override bool NeedToAlwaysHaveLevels() {
            return GiveRandomLevelsAtEnd;
        }
    }
}
