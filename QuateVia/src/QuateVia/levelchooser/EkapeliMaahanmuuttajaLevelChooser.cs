using System.Collections.Generic;
using QuateVia.levels;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Ekapeli for immigrants: the practice stream in order, with a story from the story
    /// rewards stream after every STORY_EVERY passed levels. The levels file depends on the
    /// player's content language; ReloadLevels picks up a newly loaded file.
    /// </summary>
    public class EkapeliMaahanmuuttajaLevelChooser : BaseLevelChooser {
        public const int STORY_EVERY = 3;

        private readonly string practiceStream;
        private readonly string storyRewardsStream;
        private int storiesShown;

        public EkapeliMaahanmuuttajaLevelChooser(string practiceStream, string storyRewardsStream) {
            this.practiceStream = practiceStream;
            this.storyRewardsStream = storyRewardsStream;
        }

        /// <summary>Starts over with the levels of the current GameLevels.</summary>
        public void ReloadLevels() {
            storiesShown = 0;
        }

        public override void OnLevelSetChanged() {
            ReloadLevels();
        }

        protected override List<GameLevel> ChooseLevels(int preferredCount) {
            List<GameLevel> result = new List<GameLevel>();
            int practicePassed = StreamLevels(practiceStream).FindAll(IsPassed).Count;
            List<GameLevel> stories = Unpassed(storyRewardsStream);
            if (stories.Count > 0 && practicePassed >= (storiesShown + 1) * STORY_EVERY) {
                result.Add(stories[0]);
                storiesShown++;
            }
            result.AddRange(NextOfStream(practiceStream, preferredCount, true));
            return result;
        }

        public override bool NeedToAlwaysHaveLevels() {
            return true;
        }
    }
}
