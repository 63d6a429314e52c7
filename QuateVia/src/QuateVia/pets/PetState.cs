using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.player;

namespace QuateVia.pets
{
	/// <summary>
	/// The pet surprise boxes on the map now, and how many of the game's pets the player has
	/// found (the banner's "found / total").
	/// </summary>
	public class PetState
	{
		private static PetState _instance;
		private readonly List<MapPetNode> petNodes = new List<MapPetNode>();

		public static PetState Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PetState();
				}
				return _instance;
			}
		}

		public static bool HasInstance
		{
			get { return _instance != null; }
		}

		public void RegisterPetNode(MapPetNode node)
		{
			if (!petNodes.Contains(node)) { petNodes.Add(node); }
		}

		public void UnregisterPetNode(MapPetNode node)
		{
			petNodes.Remove(node);
		}

		/// <summary>
		/// Pets the current player has.
		/// </summary>
		public int UsedPetPlacements
		{
			get
			{
				int count;
				PlayerPets.CanGivePets(PlayerHandler.CurrentPlayer, out count);
				return count;
			}
		}

		/// <summary>
		/// Pets there are to find.
		/// </summary>
		public int TotalPetPlacements
		{
			get { return PlayerPets.Instance.Count; }
		}
	}
}
