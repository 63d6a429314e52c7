using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Keeps an object on a cell of the map grid.
    /// </summary>
    public class GridPositioner : MonoBehaviour
    {
        public MapScreenGrid grid;

        [SerializeField]
        private MapScreenGrid.Coordinate position;

        public MapScreenGrid.Coordinate GetPosition()
        {
            return position;
        }

        /// <summary>
        /// Puts the object on the cell (its world place follows when the grid is set).
        /// </summary>
        public void SetPosition(MapScreenGrid.Coordinate coordinate)
        {
            position = coordinate;
            if (grid != null)
            {
                transform.position = grid.GetWorldPositionOnCoordinates(coordinate);
            }
        }
    }
}
