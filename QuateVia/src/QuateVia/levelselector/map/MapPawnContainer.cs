/*
 * Tracks the map's pawns through the container base class and builds them with the factories in
 * `factories`. `AddPawns` collects pawns from every factory for one level and grid. The `AddPawn`
 * overloads ask the factories in turn for a single id and keep the first pawn one returns. Each
 * created pawn is given `HandlePawnClicked` as its click listener, so a click on it raises
 * `MapPawnSelectedListeners`.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;

namespace QuateVia.levelselector.map
{

	public class MapPawnContainer : MapObjectContainer<MapPawn>
	{
		public MapPawnFactory[] factories;

		public delegate void MapPawnSelectedHandler(MapPawn pawn);
		public event MapPawnSelectedHandler MapPawnSelectedListeners;

		/// <summary>
		/// The getter hands out the container's own list. Assigning replaces the contents: the
		/// container is cleared first, then each new pawn goes through `AddObject`.
		/// </summary>
		public List<MapPawn> Pawns { get { return containerObjects; } set { Clear(); foreach (MapPawn p in value) { AddObject(p); } } }



		protected override float GetAlpha(MapPawn containerObject)
		{
			return containerObject.Alpha;
		}

		protected override void SetAlpha(MapPawn containerObject, float alpha)
		{
			containerObject.Alpha = alpha;
		}



		/// <summary>
		/// Returns null when `factories` is unset, but an empty list when it is an empty array.
		/// </summary>
		public IList<MapPawn> AddPawns(MapLevelProgress level, MapScreenGrid grid)
		{
			if (factories != null)
			{
				List<MapPawn> pawns = new List<MapPawn>();
				foreach (MapPawnFactory f in factories)
				{
					List<MapPawn> created = f.CreatePawns(level, grid, HandlePawnClicked);
					pawns.AddRange(created);
				}

				// Pawns are added only after every factory has run, in factory order.
				foreach (MapPawn p in pawns)
				{
					AddObject(p);
				}
				return pawns;
			}


			return null;
		}


		public List<string> GetIds()
		{
			List<string> ids = new List<string>();
			// Ids are joined in array order, and an id offered by two factories appears twice.
			for (int i = 0; i < factories.Length; i++)
			{
				ids.AddRange(factories[i].GetIds());
			}
			return ids;
		}


		/// <summary>
		/// `ids` must not be empty. One id is picked at random, then tried against the factories as
		/// in `AddPawn`.
		/// </summary>
		public MapPawn AddRandomPawn(List<string> ids, MapPositionRandomizer positionRandomizer)
		{
			int rIndex = RandRange.RandInt(0, ids.Count);
			string id = ids[rIndex];
			return AddPawn<string>(id, positionRandomizer);
		}


		public MapPawn AddPawn<T>(T id, MapPositionRandomizer positionRandomizer)
		{
			MapPawn pawn = null;
			// Only the first factory that returns a non-null pawn counts, and later factories are
			// not asked. If none returns one, null comes back and nothing is added.
			foreach (MapPawnFactory f in factories)
			{
				pawn = f.CreatePawn<T>(id, positionRandomizer, HandlePawnClicked);
				if (pawn != null)
				{
					AddObject(pawn);
					break;
				}
			}
			return pawn;
		}

		public MapPawn AddPawn<T>(T id, MapScreenGrid grid, MapScreenGrid.Coordinate position)
		{
			MapPawn pawn = null;
			foreach (MapPawnFactory f in factories)
			{
				pawn = f.CreatePawn<T>(id, grid, position, HandlePawnClicked);
				if (pawn != null)
				{
					AddObject(pawn);
					break;
				}
			}
			return pawn;
		}


		private void HandlePawnClicked(MouseClickedEvent e)
		{
			// Clicks from objects with no `MapPawn` are ignored, and so are clicks when no
			// listener is subscribed.
			MapPawn pawn = e.sender.GetComponent<MapPawn>();
			if (pawn != null && MapPawnSelectedListeners != null)
			{
				MapPawnSelectedListeners(pawn);
			}
		}

	}
}
