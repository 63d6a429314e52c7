using QuateVia.game;

namespace QuateVia.player
{
    /// <summary>
    /// Play times of the current player's session, made anew whenever the player changes. The
    /// session may be limited (GeneralSettings.maxSessionTime, in seconds) and the time spent
    /// outside levels on extra activities may be limited (ResearchSettings.limitExtraActivitySeconds).
    /// </summary>
    public class SessionPlayTimes
    {
        private long sessionPlayTimeMs;
        private long sessionLevelPlayTimeMs;

        public SessionPlayTimes()
        {
            SessionTimeRemaining = GameSettings.generalSettings != null ? GameSettings.generalSettings.maxSessionTime : 0f;
        }

        /// <summary>
        /// Seconds left in the session; below zero when the session time is used up.
        /// </summary>
        public float SessionTimeRemaining { get; set; }

        /// <summary>
        /// True while the time spent outside levels (sticker book, shop, ...) is below the
        /// extra-activity limit, or when there is no limit.
        /// </summary>
        public bool extrasAvailable
        {
            get
            {
                float limitSeconds = GameSettings.researchSettings.limitExtraActivitySeconds;
                if (limitSeconds <= 0f)
                {
                    return true;
                }
                return (sessionPlayTimeMs - sessionLevelPlayTimeMs) / 1000f < limitSeconds;
            }
        }

        public void IncreaseSessionPlayTime(long milliseconds)
        {
            sessionPlayTimeMs += milliseconds;
            SessionTimeRemaining -= milliseconds / 1000f;
        }

        public void IncreaseSessionLevelPlayTime(long milliseconds)
        {
            sessionLevelPlayTimeMs += milliseconds;
        }
    }
}
