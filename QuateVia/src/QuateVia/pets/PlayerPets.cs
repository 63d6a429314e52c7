using System;
using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.pets
{
	/// <summary>
	/// The pets of the game, read from the data file Resources/PlayerPets.json (its "pets" list):
	/// each pet's asset ID, its card and the prefab that follows the avatar on the map. Also the
	/// current player's chosen pet, kept in the player's progress.
	/// </summary>
	public class PlayerPets : ScriptableObject
	{
		public const string RESOURCE_NAME = "PlayerPets";

		[Serializable]
		public class PetAsset
		{
			public int assetID;
			public int cardID;
			public string name;
			[Tooltip("Follows the avatar on the map; a Resources path in the data file.")]
			public GameObject mapPetPrefab;
		}

		[SerializeField]
		private List<PetAsset> pets = new List<PetAsset>();

		private static PlayerPets _instance;

		public static PlayerPets Instance
		{
			get
			{
				if (_instance == null)
				{
					ForceInit();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Loads the pets now (at start-up) rather than on first use.
		/// </summary>
		public static void ForceInit()
		{
			_instance = Resources.Load<PlayerPets>(RESOURCE_NAME);
			if (_instance == null)
			{
				Debug.LogError("Pets " + RESOURCE_NAME + " not found");
				_instance = CreateInstance<PlayerPets>();
			}
		}

		public int Count
		{
			get { return pets.Count; }
		}

		public PetAsset GetPetAsset(int assetID)
		{
			return pets.Find(p => p.assetID == assetID);
		}

		public PetAsset GetPetAssetByCard(int cardID)
		{
			return pets.Find(p => p.cardID == cardID);
		}

		/// <summary>
		/// Card ID of the current player's pet; 0 for none.
		/// </summary>
		public static int CurrentPlayerPetID
		{
			get
			{
				Player player = PlayerHandler.CurrentPlayer;
				return player != null ? player.progress.GetSetting(ProgressID.PlayerCurrentPetID, 0) : 0;
			}
		}

		/// <summary>
		/// Asset ID of the current player's pet; 0 for none.
		/// </summary>
		public static int CurrentPlayerPetAssetID
		{
			get
			{
				Player player = PlayerHandler.CurrentPlayer;
				return player != null ? player.progress.GetSetting(ProgressID.PlayerCurrentPetAssetID, 0) : 0;
			}
		}

		/// <summary>
		/// Makes the pet of the card the player's pet (card ID 0 takes the pet away).
		/// </summary>
		public static void SetCurrentPet(Player player, int cardID, int assetID)
		{
			player.progress.SetSetting(ProgressID.PlayerCurrentPetID, cardID, DataChangeImportance.Normal);
			player.progress.SetSetting(ProgressID.PlayerCurrentPetAssetID, cardID != 0 ? assetID : 0, DataChangeImportance.Normal);
		}

		/// <summary>
		/// True while the player does not own every pet yet; count is the number owned.
		/// </summary>
		public static bool CanGivePets(Player player, out int count)
		{
			count = 0;
			if (player == null) { return false; }
			PlayerInventory inventory = player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
			count = inventory.GetCardsOfCategory(CardCategory.PETS).Count;
			return count < Instance.Count;
		}
	}
}
