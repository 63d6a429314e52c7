/*
 * Switches a hair item between its full and hat-compatible pieces: with a hat on, the upper hair
 * objects are hidden and the lower ones shown, and the reverse without a hat. Null or empty arrays
 * are skipped.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class WearableHairItem : WearableItem
    {
        [Header( "Hair Item" )]
        [SerializeField]
        private GameObject[] upperHair;
        [SerializeField]
        private GameObject[] lowerHair;

        public void WearHairWithHat( bool hatWorn )
        {
            if ( this.upperHair != null && this.upperHair.Length > 0 )
            {
                foreach ( var obj in this.upperHair )
                {
                    obj.SetActive( !hatWorn );
                }
            }

            // Enable lower hair
            if ( this.lowerHair != null && this.lowerHair.Length > 0 )
            {
                foreach ( var obj in this.lowerHair )
                {
                    obj.SetActive( hatWorn );
                }
            }
        }
    }
}
