using QuateVia.player;
using UnityEngine;

namespace QuateVia.treasure
{
	/// <summary>
	/// Gives cards to the player: the card goes into the inventory kept in the player's progress.
	/// </summary>
	public static class TreasureCard
	{
		/// <summary>
		/// Adds the card to the current player's inventory; with notify the avatar's buttons are
		/// refreshed for it.
		/// </summary>
		public static void AddCardToPlayerProfile(Card card, bool notify)
		{
			if (card == null || PlayerHandler.CurrentPlayer == null)
			{
				Debug.LogWarning("No card or player to add a card to");
				return;
			}
			var progress = PlayerHandler.CurrentPlayer.progress;
			PlayerInventory inventory = progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
			inventory.AddCard(card.Info);
			progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
			if (notify)
			{
				AvatarButtonManager.UpdateButtonsAvailability();
			}
		}
	}
}
