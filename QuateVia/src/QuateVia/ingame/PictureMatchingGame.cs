namespace QuateVia.ingame
{
    /// <summary>
    /// The picture-matching game, named here for its module parameters and item types.
    /// </summary>
    public class PictureMatchingGame
    {
        public enum ModuleParams
        {
            [Template(typeof(MatchingItemType))] ItemType,
        }

        /// <summary>What a picture-matching item shows.</summary>
        public enum MatchingItemType
        {
            TextAndImage, Text, Image
        }
    }
}
