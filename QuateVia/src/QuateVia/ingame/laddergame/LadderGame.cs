namespace QuateVia.ingame.laddergame
{
    /// <summary>
    /// The ladder game, named here for its module parameters.
    /// </summary>
    public class LadderGame
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))] ClassicLadderGame,
        }
    }
}
