using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// What a map card does when it is played on the map. keepInputsDisabled leaves the map's
    /// input off after the card was played (the card then turns it on itself when done).
    /// </summary>
    public abstract class BaseMapCardBehaviour : MonoBehaviour {
        public bool keepInputsDisabled;

        /// <summary>
        /// Runs the card's effect on the map.
        /// </summary>
        public abstract void UseOnMap(Card card);
    }
}
