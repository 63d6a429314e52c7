namespace QuateVia.ingame
{
    /// <summary>
    /// The kinds of objects a mini-game makes, each with the tag its objects carry, so they can be
    /// found by tag.
    /// </summary>
    public sealed class GameObjectType
    {
        public static readonly GameObjectType INGAME = new GameObjectType("Untagged");

        public readonly string tag;

        private GameObjectType(string tag)
        {
            this.tag = tag;
        }
    }
}
