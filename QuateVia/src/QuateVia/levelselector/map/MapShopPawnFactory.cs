using System.Collections.Generic;
using QuateVia.game;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Makes the map's shop pawns from its shop pawn templates: a pawn's id is its template's name
    /// ("Shop Pawn - Hats"), and each template holds the shop inventory that the pawn opens.
    /// </summary>
    public class MapShopPawnFactory : MapPawnFactory
    {
        public MapShopPawn[] shopPawnPrefabs;

        /// <summary>
        /// Rebuilds the batch's saved shop pawns; ids of other pawns are left to their factories.
        /// </summary>
        public override List<MapPawn> CreatePawns(MapLevelProgress level, MapScreenGrid grid,
            GameEventListener<MouseClickedEvent> clickHandler)
        {
            var pawns = new List<MapPawn>();
            foreach (MapLevelProgress.Pawn pawnData in level.levelPawns)
            {
                MapPawn pawn = CreatePawn(pawnData.id, grid, pawnData.Coordinate, clickHandler);
                if (pawn != null)
                {
                    pawns.Add(pawn);
                }
            }
            return pawns;
        }

        /// <summary>
        /// The names of the shop pawn templates.
        /// </summary>
        public override List<string> GetIds()
        {
            var ids = new List<string>();
            foreach (MapShopPawn shop in shopPawnPrefabs) { ids.Add(shop.name); }
            return ids;
        }

        /// <summary>
        /// A copy of the template named by the id, named as it (its saved id); null for other ids.
        /// </summary>
        public override MapPawn CreatePawn<T>(T id)
        {
            foreach (MapShopPawn shop in shopPawnPrefabs)
            {
                if (shop.name == id as string)
                {
                    MapShopPawn pawn = Instantiate(shop);
                    pawn.name = shop.name;
                    return pawn;
                }
            }
            return null;
        }
    }
}
