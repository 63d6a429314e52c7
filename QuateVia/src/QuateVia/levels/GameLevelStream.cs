using System.Collections.Generic;

namespace QuateVia.levels {
    /// <summary>
    /// A named sequence of levels, played in order (e.g. "Practice").
    /// </summary>
    public class GameLevelStream {
        public string streamName;
        public List<GameLevel> streamLevels = new List<GameLevel>();

        public GameLevelStream(string streamName) {
            this.streamName = streamName;
        }
    }
}
