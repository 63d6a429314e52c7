/*
 * Shows an end-user license agreement and records the player's answer in PlayerPrefs. The static
 * HasEULAText decides once whether any agreement text exists. It prefers a Resources text asset
 * and otherwise checks the newuser_eula string from Language.Get, and it caches the override text
 * that Start later copies into the label. AcceptEULA and DeclineEULA raise the matching
 * UnityEvent, and only acceptance is persisted.
 */
using QuateVia;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class EULAForm : MonoBehaviour
{
    private const string EULA_OVERRIDE_RES = "EULA override";
    private const string EULA_ACCEPTED_KEY = "eula_Accepted";

    [SerializeField]
    TMP_Text eulaText;

    private const string VERSION_INFO = "<VERSION_INFO>";
    private bool versionInjected = false;

    /// <summary>
    /// Event invoked when user accepts EULA. Also triggered when EULA has been previously accepted.
    /// </summary>
    public UnityEvent onEulaAccepted = new UnityEvent();

    /// <summary>
    /// Event invoked when user declines EULA.
    /// </summary>
    public UnityEvent onEulaDeclined = new UnityEvent();

    private static string eulaOverrideText;

    public static bool HasEULAText
    {
        get
        {
            // hasEula stays -1 until the first read and then becomes 0 or 1, so the resource load
            // and the lookup run only once per session.
            if (hasEula < 0) {
                TextAsset overrideText = Resources.Load<TextAsset>(EULA_OVERRIDE_RES);
                if(overrideText != null) {
                    eulaOverrideText = overrideText.text;
                    // An empty asset is treated like having no override.
                    if(eulaOverrideText != null && eulaOverrideText.Length <= 0) eulaOverrideText = null;
                    hasEula =  string.IsNullOrEmpty(eulaOverrideText) ? 0 : 1;
                } else {
                    hasEula =  string.IsNullOrEmpty(Language.Get("newuser_eula", "Servers")) ? 0 : 1;
                }
            }

            return hasEula == 1;
        }
    }

    private static int hasEula = -1;

    public static bool IsEULAAccepted
    {
        get { return PlayerPrefs.GetInt(EULA_ACCEPTED_KEY, 0) == 1; }
    }

    private void Start()
    {
        // eulaOverrideText is filled only by HasEULAText, so the override reaches the label only
        // if that property was read before Start runs.
        if(eulaText != null && eulaOverrideText != null) {
            eulaText.text = eulaOverrideText;
        }

        if (!versionInjected && eulaText != null && eulaText.text.Contains(VERSION_INFO))
            {
                // The placeholder is replaced by the game name and the version name, joined by a
                // space; versionInjected stops a second replacement.
                eulaText.text = eulaText.text.Replace(VERSION_INFO, QuateVia.LaunchConfig.Instance.GameName + " " + VersionInfo.Instance.versionName);
                versionInjected = true;
            }
    }

    public void AcceptEULA()
    {
        // Save writes the flag out immediately, so IsEULAAccepted returns true on later launches.
        PlayerPrefs.SetInt(EULA_ACCEPTED_KEY, 1);
        PlayerPrefs.Save();

        Debug.Log("User accepted EULA.");

        onEulaAccepted.Invoke();
    }

    public void DeclineEULA()
    {
        Debug.Log("User declined EULA.");

        onEulaDeclined.Invoke();
    }

    public void Quit()
    {
        Application.Quit();
    }
}
