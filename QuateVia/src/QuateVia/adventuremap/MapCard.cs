using System.Collections;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// The big card spun on screen when a map card is played; the card's effect runs when the
    /// spin ends.
    /// </summary>
    public class MapCard : MonoBehaviour {
        public float spinDuration = 1.2f;
        public float spinsPerSecond = 2f;

        /// <summary>
        /// The card being played (a copy, shown under this object).
        /// </summary>
        public Card Card { get; set; }

        public IEnumerator PlayCard() {
            float time = 0f;
            while (time < spinDuration) {
                time += Time.deltaTime;
                transform.localRotation = Quaternion.Euler(0f, 360f * spinsPerSecond * time, 0f);
                yield return null;
            }
            transform.localRotation = Quaternion.identity;

            if (Card != null) {
                var behaviour = Card.CardBehaviour as BaseMapCardBehaviour;
                if (behaviour != null) {
                    behaviour.UseOnMap(Card);
                }
            }
            gameObject.SetActive(false);
        }
    }
}
