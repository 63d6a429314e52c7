/*
 * Click handler that opens the sticker selector scene.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

public class StickerBookButton : MonoBehaviour
{
	public void OnClick()
	{
		Game.Instance.ActivateModule(SceneName.STICKER_SELECTOR);
	}
}
