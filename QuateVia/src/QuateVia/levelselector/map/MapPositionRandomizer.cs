/*
 * Finds a random free grid cell for a new pawn. It searches the columns `firstColumn` through
 * `lastColumn` across every row and avoids cells that existing pawns occupy or overlap. The column
 * bounds are not serialized, so they must be set at runtime before `RandomizePosition` is called.
 * The pawn list is fetched again from `levelCreator` on each call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	public class MapPositionRandomizer : MonoBehaviour
	{
		private IList<MapPawn> m_allPawns;
		private List<MapScreenGrid.Coordinate> m_availableCells;

		public MapLevelCreator levelCreator;
		[System.NonSerialized]
		public int firstColumn;
		[System.NonSerialized]
		public int lastColumn;

		/// <summary>
		/// Null without a `levelCreator`, although `RandomizePosition` itself needs both the
		/// creator and its grid.
		/// </summary>
		public MapScreenGrid Grid { get { return levelCreator == null ? null : levelCreator.grid; } }


		void OnEnable()
		{
			ResetRandomizer();
		}

		/// <summary>
		/// Creates the lists lazily so `RandomizePosition` can clear `m_availableCells`. `OnEnable`
		/// runs this before any placement.
		/// </summary>
		public void ResetRandomizer()
		{
			if (m_allPawns == null)
			{
				m_allPawns = new List<MapPawn>(30);
			}

			if (m_availableCells == null)
			{
				m_availableCells = new List<MapScreenGrid.Coordinate>(100);
			}

			if (levelCreator != null)
			{
				m_allPawns = levelCreator.GetAllPawns();
			}
		}




		public bool RandomizePosition(MapPawn pawn, out MapScreenGrid.Coordinate position)
		{
			m_allPawns = levelCreator.GetAllPawns();
			m_availableCells.Clear();
			// Both column bounds are inclusive. For example, columns 2 to 4 with 3 rows give 9
			// candidates. If `lastColumn` is below `firstColumn`, there are no candidates and the
			// method returns false.
			for (int c = firstColumn; c <= lastColumn; c++)
			{
				for (int r = 0; r < Grid.rows; r++)
				{
					m_availableCells.Add(new MapScreenGrid.Coordinate(r, c));
				}
			}

			while (m_availableCells.Count > 0)
			{
				int index = RandRange.RandInt(0, m_availableCells.Count);
				MapScreenGrid.Coordinate coords = m_availableCells[index];
				Bounds bounds = pawn.GetPawnBoundsOnGrid(levelCreator.grid, coords);

				bool available = true;
				foreach (MapPawn p in m_allPawns)
				{
					Bounds pBounds = p.GetPawnBoundsOnGrid(levelCreator.grid);
					// A cell is rejected if a pawn sits exactly on it or if that pawn's bounds
					// intersect the new pawn's bounds at the cell. Each rejection removes one
					// candidate, so the loop always ends.
					if (p.Positioner.GetPosition() == coords || pBounds.Intersects(bounds))
					{
						m_availableCells.RemoveAt(index);
						available = false;
						break;
					}
				}

				if (available)
				{
					m_allPawns.Add(pawn);
					position = coords;
					return true;
				}
			}

			// The out parameter must be assigned even on failure, so a default coordinate is
			// returned.
			position = new MapScreenGrid.Coordinate();
			return false;
		}
	}
}
