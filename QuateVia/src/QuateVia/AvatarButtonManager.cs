using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia
{
	/// <summary>
	/// The avatar's buttons on the map (inventory tabs for cards, wearables and pets): each is
	/// shown only when the player has cards of its kind. UpdateButtonsAvailability refreshes every
	/// such button after the inventory changed.
	/// </summary>
	public class AvatarButtonManager : MonoBehaviour
	{
		[Tooltip("Button shown when the player has cards of the category.")]
		public Button cardsButton;
		public Button wearablesButton;
		public Button petsButton;

		private static readonly List<AvatarButtonManager> managers = new List<AvatarButtonManager>();

		private void OnEnable()
		{
			managers.Add(this);
			Refresh();
		}

		private void OnDisable()
		{
			managers.Remove(this);
		}

		/// <summary>
		/// Shows or hides the buttons of every manager for the current player's inventory.
		/// </summary>
		public static void UpdateButtonsAvailability()
		{
			foreach (var manager in managers.ToArray())
			{
				if (manager != null)
				{
					manager.Refresh();
				}
			}
		}

		private void Refresh()
		{
			Player player = PlayerHandler.CurrentPlayer;
			PlayerInventory inventory = player != null
				? player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory())
				: new PlayerInventory();
			SetAvailable(cardsButton, inventory.GetCardsOfCategory(CardCategory.MAP).Count + inventory.GetCardsOfCategory(CardCategory.INVENTORY).Count > 0);
			SetAvailable(wearablesButton, inventory.GetCardsOfCategory(CardCategory.WEARABLE).Count > 0);
			SetAvailable(petsButton, inventory.GetCardsOfCategory(CardCategory.PETS).Count > 0);
		}

		private static void SetAvailable(Button button, bool available)
		{
			if (button != null)
			{
				button.gameObject.SetActive(available);
			}
		}
	}
}
