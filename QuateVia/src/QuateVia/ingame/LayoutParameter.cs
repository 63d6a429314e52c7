namespace QuateVia.ingame
{
    /// <summary>
    /// How PositioningItemFactory lays out a trial's items: the orientation of the grid, the most
    /// columns and rows (0 for no limit), and whether the game places the items itself.
    /// </summary>
    [System.Serializable]
    public class LayoutParameter
    {
        public LayoutOrientation orientation;
        public int maxColumns;
        public int maxRows;
        /// <summary>True leaves the items' positions and sizes to the caller.</summary>
        public bool customLayout;
    }
}
