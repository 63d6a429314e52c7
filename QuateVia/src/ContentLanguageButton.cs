/*
 * Holds inspector references to a button's icon and two text labels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContentLanguageButton : MonoBehaviour {

	public Image icon;
	public TMP_Text nameText;
	public TMP_Text descriptionText;
}
