/*
 * Opens the resolution menu when clicked, and hides itself in Awake whenever a trial game is
 * present in the scene.
 */
using UnityEngine;

public class ResolutionButton : MonoBehaviour {

	void Awake () {
        QuateVia.ingame.BaseTrialGame baseTrialGame = FindObjectOfType<QuateVia.ingame.BaseTrialGame>();
        if (baseTrialGame) {
            gameObject.SetActive(false);
        }
    }
	
    public void OnClick()
    {
        MenuManager.Instance.SwitchMenu("Resolution Menu");
    }
}
