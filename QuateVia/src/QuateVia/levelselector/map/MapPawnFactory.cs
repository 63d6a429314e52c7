/*
 * Abstract Unity component that turns pawn ids into placed map pawns. Subclasses supply the ids,
 * bulk creation for a level, and the bare `CreatePawn(id)`. The two concrete overloads wrap that
 * call to set the pawn's grid, position it, create its joint and attach an optional click
 * listener. The random-placement overload can destroy the new pawn and return null when no cell is
 * free.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;

namespace QuateVia.levelselector.map
{
	public abstract class MapPawnFactory : MonoBehaviour
	{
		public MapPawn pawnPrefab;

		public abstract List<string> GetIds();
		public abstract List<MapPawn> CreatePawns(MapLevelProgress level, MapScreenGrid grid, GameEventListener<MouseClickedEvent> clickHandler);
		/// <summary>
		/// A null result lets `MapPawnContainer` move on to the next factory.
		/// </summary>
		public abstract MapPawn CreatePawn<T>(T id);


		public MapPawn CreatePawn<T>(T id, MapPositionRandomizer positionRandomizer, GameEventListener<MouseClickedEvent> clickHandler)
		{
			MapPawn pawn = CreatePawn(id);

			if (pawn != null)
			{
				// The grid is set before positioning, so `SetPosition` works on the randomizer's
				// grid.
				pawn.Positioner.grid = positionRandomizer.Grid;

				if (clickHandler != null)
				{
					pawn.gameObject.AddEventListener(clickHandler);
				}

				MapScreenGrid.Coordinate position;
				if (positionRandomizer.RandomizePosition(pawn, out position))
				{
					pawn.Positioner.SetPosition(position);
				}
				else
				{
					// don't create this pawn.  
					Debug.LogWarning("Unable to find position for pawn " + pawn.name);
					// The caller receives null, so a pawn that could not be placed never reaches
					// the container.
					Destroy(pawn.gameObject);
					pawn = null;
				}
			}

			// Unity's bool test on the component is false once `pawn` is null, so a joint is only
			// made for a placed pawn.
			if (pawn)
			{
				pawn.CreateJoint();
			}

			return pawn;
		}

		public MapPawn CreatePawn<T>(T id, MapScreenGrid grid, MapScreenGrid.Coordinate gridPosition, GameEventListener<MouseClickedEvent> clickHandler)
		{
			MapPawn pawn = CreatePawn(id);

			if (pawn != null)
			{
				pawn.Positioner.grid = grid;
				pawn.Positioner.SetPosition(gridPosition);
				// This path has no failure case, so the joint is created right after positioning.
				pawn.CreateJoint();

				if (clickHandler != null)
				{
					pawn.gameObject.AddEventListener(clickHandler);
				}
			}
			return pawn;
		}

	}
}
