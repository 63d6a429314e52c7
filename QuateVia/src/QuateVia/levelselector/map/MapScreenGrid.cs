/*
 * Converts row and column cells into world positions for the map's pawns. Coordinate is a value
 * type that can be added, subtracted, compared and hashed, so it works as an offset or as a key in
 * hashed collections. GetWorldPositionOnCoordinates converts only from cell to world.
 */
using System;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// The grid the map screen places its pawns on: rows downwards and columns to the right of
    /// the grid's origin, one cell size apart.
    /// </summary>
    public class MapScreenGrid : MonoBehaviour
    {
        /// <summary>
        /// A cell of the grid.
        /// </summary>
        [Serializable]
        public struct Coordinate : IEquatable<Coordinate>
        {
            /// <summary>
            /// The private fields are serialized so Unity can store a coordinate, while other code
            /// can only read them through Row and Column.
            /// </summary>
            [SerializeField]
            private int row;
            [SerializeField]
            private int column;

            public Coordinate(int row, int column)
            {
                this.row = row;
                this.column = column;
            }

            public int Row { get { return row; } }
            public int Column { get { return column; } }

            public static Coordinate operator +(Coordinate a, Coordinate b)
            {
                return new Coordinate(a.row + b.row, a.column + b.column);
            }

            public static Coordinate operator -(Coordinate a, Coordinate b)
            {
                return new Coordinate(a.row - b.row, a.column - b.column);
            }

            public static bool operator ==(Coordinate a, Coordinate b)
            {
                return a.row == b.row && a.column == b.column;
            }

            public static bool operator !=(Coordinate a, Coordinate b)
            {
                return !(a == b);
            }

            public bool Equals(Coordinate other)
            {
                return this == other;
            }

            public override bool Equals(object obj)
            {
                return obj is Coordinate && this == (Coordinate)obj;
            }

            public override int GetHashCode()
            {
                // Multiplying row by 397 before the xor keeps (1, 0) and (0, 1) apart: 397 against
                // 1.
                return row * 397 ^ column;
            }

            public override string ToString()
            {
                return "(" + row + ", " + column + ")";
            }
        }

        public int rows = 5;
        /// <summary>
        /// World units per cell along x (columns) and y (rows).
        /// </summary>
        public Vector2 cellSize = new Vector2(2f, 2f);

        /// <summary>
        /// World position of the cell's centre.
        /// </summary>
        public Vector3 GetWorldPositionOnCoordinates(Coordinate coordinate)
        {
            // Rows grow downwards, hence the minus sign. With the origin at (0, 0, 0) and 2 by 2
            // cells, cell (1, 3) lands at (6, -2, 0). The z value is the grid's own.
            return transform.position + new Vector3(coordinate.Column * cellSize.x, -coordinate.Row * cellSize.y, 0f);
        }
    }
}
