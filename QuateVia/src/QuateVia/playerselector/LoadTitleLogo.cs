/*
 * On Awake, instantiates the TitleSprite prefab from Resources. It then either parents the
 * instance under this object or copies the instance's first child Image sprite onto this object's
 * Image and destroys the instance. If the prefab is missing, it only logs a message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector {
    public class LoadTitleLogo : MonoBehaviour {

    	public bool replaceImage = false;

        private void Awake() {
        	GameObject titlePrefab = Resources.Load("TitleSprite") as GameObject;
        	if (titlePrefab != null) {
                GameObject levelSelectImage = Instantiate(titlePrefab);
                if (!replaceImage) {
                    // Passing false keeps the prefab's local layout instead of its world position.
                    levelSelectImage.transform.SetParent(transform, false);
                } else {
                    this.GetComponent<Image>().sprite = levelSelectImage.GetComponentInChildren<Image>().sprite;
                    DestroyImmediate(levelSelectImage);
                }
        	} else {
        		Debug.Log("TitleSprite not found?!");
        	}
        }
    }
}
