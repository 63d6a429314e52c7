/*
 * On Awake, loads the sprite named by filename from Resources and puts it on this object's Image.
 * If it is not found, it logs a message and the existing sprite stays.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector {
    public class LoadTitleLogoSprite : MonoBehaviour {

    	public bool replaceImage = false;
    	public string filename = "logo_wide";

        private void Awake() {
        	Sprite titleSprite = Resources.Load<Sprite>(filename);
        	if (titleSprite != null) {
                this.GetComponent<Image>().sprite = titleSprite;
        	} else {
        		Debug.Log("TitleSprite not found?!");
        	}
        }
    }
}
