using QuateVia.game;

namespace QuateVia
{
    /// <summary>
    /// Constants shared by the modules, under the names the level creation code uses.
    /// </summary>
    public static class GameConstants
    {
        /// <summary>
        /// The shop systems; the values are those of ShopSettings.ShopSystemType.
        /// </summary>
        public static class ShopSystem
        {
            public const ShopSettings.ShopSystemType None = ShopSettings.ShopSystemType.NoShops;
        }
    }
}
