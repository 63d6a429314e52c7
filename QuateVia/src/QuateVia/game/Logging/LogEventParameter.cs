namespace QuateVia.game.Logging {
    /// <summary>
    /// A named value attached to a logged event.
    /// </summary>
    public class LogEventParameter {
        public string key;
        public string value;

        public LogEventParameter(string key, string value) {
            this.key = key;
            this.value = value;
        }

        public override string ToString() {
            return key + "=" + value;
        }
    }
}
