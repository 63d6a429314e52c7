using UnityEngine;

namespace QuateVia.avatar.items
{
    /// <summary>
    /// On a wearable card: the items the avatar wears when the card is worn.
    /// </summary>
    public class WearableItemCard : MonoBehaviour
    {
        public WearableItem[] itemDefinitions = new WearableItem[0];

        /// <summary>
        /// Puts the card's items on the avatar, saved to its player's settings.
        /// </summary>
        public void WearOn(BaseAvatar avatar)
        {
            foreach (WearableItem item in itemDefinitions)
            {
                if (item != null)
                {
                    avatar.WearItem(item.gameObject, true, true);
                }
            }
        }
    }
}
