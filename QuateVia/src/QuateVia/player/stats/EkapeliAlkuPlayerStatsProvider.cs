namespace QuateVia.player.stats
{
    /// <summary>
    /// Stats of Ekapeli Alku: the answer counts of all trials (see BasePlayerStatsProvider).
    /// </summary>
    public class EkapeliAlkuPlayerStatsProvider : BasePlayerStatsProvider
    {
        /// <summary>
        /// The letters are those of the letter screen (the game's settings give them); no stats
        /// are kept of them.
        /// </summary>
        public EkapeliAlkuPlayerStatsProvider(string[] letters)
        {
        }

        protected override int StatsVersion
        {
            get { return 1; }
        }
    }
}
