/*
 * Fills the info screen from the shared InfoLookup: shows its text, hides the read-more button
 * when no link was stored, and its two button handlers either open that link or activate the
 * module the matching entry named.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoScreen : MonoBehaviour
{
    public GameObject continueButton;
    public GameObject readMoreButton;
    public TextMeshProUGUI text;

    protected void Start()
    {
        if (InfoLookup.lookup != null)
        {
            InfoLookup lookup = InfoLookup.lookup;

            // If no link is given, the button is irrelevant.
            if (lookup.link == null)
            {
                readMoreButton.SetActive(false);
            }

            text.text = lookup.TextToShow;
        }
    }

    public void StartNextModule()
    {
        QuateVia.Game.Instance.ActivateModule(InfoLookup.lookup.NextModule);
    }

    public void OpenLink()
    {
        Application.OpenURL(InfoLookup.lookup.link);
    }
}
