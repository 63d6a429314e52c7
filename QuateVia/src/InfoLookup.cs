/*
 * Fetches a notice feed from the configured info URL once per run. When an entry's date window
 * contains the current time, it stores that entry's text, optional link and follow-up module on a
 * single persistent InfoLookup and switches to the InfoScreen module. FindInfo creates that object
 * only outside the editor (or when TestNotices allows it) and only while the static lookup is
 * still null, then starts the LoadInfo coroutine on it. LoadInfo parses only if the active scene
 * is SponsorScreen or PlayerSelector when the download completes. InfoScreen later reads the
 * stored fields through the static lookup.
 */
using System.Collections;
using System.Xml;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using QuateVia.files;

public class InfoLookup : MonoBehaviour
{
    /// <summary>
    /// Stays set once FindInfo creates it, so later calls start no further download, whatever the
    /// first one returned.
    /// </summary>
    public static InfoLookup lookup;

    public string TextToShow;
    public string link;
    public SceneName NextModule;

    private UnityWebRequest www;

    public static void FindInfo()
    {
        DevSettingsManager settingsManager = new DevSettingsManager();
        // Parsed as (not Windows editor and not macOS editor) or TestNotices(): player builds
        // always check, the editor only when TestNotices returns true.
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor || settingsManager.TestNotices())
        {
            // Creating an object and loading info from the configured info URL any time a game is started, from which InfoScreen can get the info for showing
            if (QuateVia.LaunchConfig.Instance.infoURL != null && lookup == null)
            {
                GameObject newGameObject = new GameObject();
                lookup = newGameObject.AddComponent<InfoLookup>();
                // Keeps the component alive across the scene change to InfoScreen, which reads its
                // fields.
                DontDestroyOnLoad(lookup);
                lookup.StartCoroutine(lookup.LoadInfo());
            }
        }
    }

    /// <summary>
    /// Loads info about any on-going sponsor screens from the given URL.
    /// The text entries in the XML can use rich text tags to format the text.
    /// https://docs.unity3d.com/Manual/StyledText.html
    /// https://docs.unity3d.com/Manual/UIOther.html
    /// </summary>
    private IEnumerator LoadInfo()
    {
        www = new UnityWebRequest(QuateVia.LaunchConfig.Instance.infoURL);
        // A buffer handler keeps the whole response so its text can be parsed and also logged on
        // failure.
        www.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (!www.isHttpError && !www.isNetworkError)
        {
            try
            {
                // Checked when the response arrives, not when the request started: if the game has
                // already left these scenes, the notice is dropped.
                if (SceneManager.GetActiveScene().name == "SponsorScreen" || SceneManager.GetActiveScene().name == "PlayerSelector")
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(www.downloadHandler.text)))
                    {
                        // Entries are tried in document order; the first whose window contains the
                        // current time is used and the rest are not read.
                        while (reader.ReadToFollowing("entry"))
                        {
                            XmlReader entryReader = reader.ReadSubtree();

                            string content = null;
                            string downloadLink = null;
                            // Without a nextModule element the value stays as SceneName 0.
                            SceneName nextModule = 0;

                            // DateTime(0) is the earliest possible value, so a missing startDate
                            // leaves the window open at the start, while a missing endDate makes
                            // the test below fail and the entry is skipped.
                            DateTime startDate = new DateTime(0);
                            DateTime endDate = new DateTime(0);
                            // Day, month, four-digit year; with a null provider ParseExact uses
                            // the current culture, and a mismatching string throws
                            // FormatException, which the general catch handles and which ends
                            // processing of all entries.
                            string dateInputFormat = "dd.MM.yyyy";

                            while (entryReader.Read())
                            {
                                switch (entryReader.Name)
                                {
                                    case "startDate":
                                        {
                                            startDate = DateTime.ParseExact(entryReader.ReadString(), dateInputFormat, null);
                                            break;
                                        }
                                    case "endDate":
                                        {
                                            endDate = DateTime.ParseExact(entryReader.ReadString(), dateInputFormat, null);
                                            break;
                                        }
                                    case "content":
                                        {
                                            content = entryReader.ReadString();
                                            break;
                                        }
                                    case "link":
                                        {
                                            downloadLink = entryReader.ReadString();
                                            break;
                                        }
                                    case "nextModule":
                                        {
                                            // Enum.Parse throws for a name that is not a SceneName
                                            // member, which also ends the whole parse through the
                                            // general catch.
                                            nextModule = (SceneName)(Enum.Parse(typeof(SceneName), entryReader.ReadString().Trim()));
                                            break;
                                        }
                                }
                            }

                            DateTime currentDate = DateTime.UtcNow;
                            // Both bounds are exclusive and the parsed dates are midnight, so the
                            // window opens just after the start of startDate and closes at the
                            // start of endDate, leaving the end day itself out.
                            if (currentDate > startDate && currentDate < endDate)
                            {
                                TextToShow = content.Trim();
                                link = downloadLink != null ? downloadLink.Trim() : null;
                                NextModule = nextModule;
                                break;
                            }
                        }
                    }

                    // An XML file with an appropriate entry was found
                    if (!string.IsNullOrEmpty(TextToShow))
                    {
                        // Reached only with non-empty text, so an entry with blank content never
                        // opens the screen.
                        QuateVia.Game.Instance.ActivateModule(SceneName.InfoScreen);
                    }
                }
            }
            catch (XmlException)
            {
                // Malformed XML; the raw response is logged for inspection.
                Debug.Log("Broken xml, probably could not read info file");
                Debug.Log(www.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.Log("Error reading from " + QuateVia.LaunchConfig.Instance.infoURL);
                Debug.Log(www.downloadHandler.text);
                Debug.LogException(e);
            }
        }
        else
        {
            // HTTP or network failure: only the error is logged and nothing is shown.
            Debug.Log(www.error);
        }
    }
}
