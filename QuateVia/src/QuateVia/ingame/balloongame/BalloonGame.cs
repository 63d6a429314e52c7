namespace QuateVia.ingame.balloongame
{
    /// <summary>
    /// The balloon game, named here for its module parameters.
    /// </summary>
    public class BalloonGame
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))] RegenerateBalloons,
        }
    }
}
