/*
 * Shows a trial's items as a row of words in a horizontal panel, then plays each item's sound in
 * turn while a highlight panel sits over the matching word. Start reads the module parameters,
 * wires the replay button and starts the first trial. GenerateTrial builds and sizes the text
 * objects, shrinks the row to fit the canvas, and starts PlaySoundsRoutine, which runs
 * HighlightAndPlayText once per item. Clicking a word runs the same coroutine through
 * StoryItemObject, and the shared clickCount decides which highlight may clear the panel.
 * SkipTrial removes the words and ends the trial, and with the test robot active waits shrink and
 * Update skips automatically.
 */
using QuateVia;
using QuateVia.ui;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using QuateVia.sound;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QuateVia.adaptation;
using System.Text;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using TMPro;
using Object = UnityEngine.Object;

public class StoryGame : BaseTrialGame
{
    [Header("StoryGame")]
    public GameObject textPrefab;
    public RectTransform itemTextPanel;
    public RectTransform highlightPanel;
    public Image image;
    public GameObject skipButton;
    public GameObject StoryReplayButton; //This needs to be implemented like this as storygames do not use the regular replaybutton

    [SerializeField] // For debugging
    private Color[] wordColors;
    /// <summary>
    /// One holder per trial item, in trial order. MODEL and POSTVIEW items are kept with a null
    /// text, so playback still covers them.
    /// </summary>
    private List<StoryItemHolder> textItems;

    /// <summary>
    /// Advanced once per hyphenated word, so each new word starts one color later in the palette.
    /// </summary>
    private int colorIndex;
    private float fontSize = 70;
    /// <summary>
    /// Spacing of the layout group captured in Start. Each trial either scales this baseline down
    /// or restores it.
    /// </summary>
    private float wordSpacing;
    /// <summary>
    /// Stays false until a whole playback sequence has finished. Word clicks and the robot's
    /// automatic skip both wait on it.
    /// </summary>
    private bool canSkip;
    /// <summary>
    /// Each highlight start takes the next value. A highlight clears the panel only if no later
    /// highlight started meanwhile.
    /// </summary>
    private int clickCount;
    private bool highlightItems = true;
    private bool wordWrapItems = false;

    /// <summary>
    /// Read with GetModuleParam: fontSize, highlightItems and wordWrapItems in Start, the other two
    /// in GenerateTrial, each falling back to a default.
    /// </summary>
    public enum ModuleParams {
        [Template(typeof(float))] fontSize,
        [Template(typeof(bool))]  coloredHyphenation,
        [Template(typeof(bool))]  alwaysShowSkipButton,
        [Template(typeof(bool))]  highlightItems,
        [Template(typeof(bool))]  wordWrapItems,
    }

    /// <summary>
    /// Pairs a trial item with its on-screen text, which is null for items that get no word object.
    /// </summary>
    public class StoryItemHolder
    {
        public TrialItem item;
        public TextMeshProUGUI text;
        public StoryItemHolder(TrialItem item, TextMeshProUGUI tmp) {
            this.item = item;
            this.text = tmp;
        }
    }
    
    /// <summary>
    /// Returns a fixed level for the current gameID. The first two are built inline from "group:"
    /// and "frame" raw lines, the next ones are looked up by name, and any other game throws.
    /// </summary>
    public override GameLevel GetLevelForTesting() {
        // interesing levels..
        switch (LaunchConfig.Instance.gameID) {
            case GameID.SAMOGLASTAVUUSKARTE:
                GameLevel level1 = new GameLevel("StoryGame");
                level1.settings.trialSettings.soundFolder = "tarinat/Tarina13";
                level1.settings.theme = "aarresaari";
                level1.settings.background = "Backgrounds/HauntedHouse.jpg";
                level1.contentRawData.Add("group:");
                level1.contentRawData.Add("Sa-lis-sa");
                level1.contentRawData.Add("on");
                level1.contentRawData.Add("hil-jais-ta. tositositositositosipitkäsana. Diibadaaba. JEEJEE! Tää varmaan pitäis pienentyä.");
                level1.contentRawData.Add("frame image=\"tarinat/Tarina13/Lause1/frame.png\"");
                level1.contentRawData.Add("group:");
                level1.contentRawData.Add("Yht-äk-kiä");
                level1.contentRawData.Add("kuu-luu");
                level1.contentRawData.Add("ko-li-naa.");
                level1.contentRawData.Add("frame image=\"tarinat/Tarina13/Lause2/frame.png\"");
                return level1;
            case GameID.SUSIJAAASI:
                GameLevel level2 = new GameLevel("StoryGame");
                level2.settings.trialSettings.soundFolder = "susi-aasi-tarinat/Tarina13";
                level2.settings.theme = "aarresaari";
                level2.settings.background = "Backgrounds/HauntedHouse.jpg";
                level2.contentRawData.Add("group:");
                level2.contentRawData.Add("Sa-lis-sa");
                level2.contentRawData.Add("on");
                level2.contentRawData.Add("hil-jais-ta...");
                level2.contentRawData.Add("frame image=\"susi-aasi-tarinat/Tarina13/Lause1/frame.png\"");
                level2.contentRawData.Add("group:");
                level2.contentRawData.Add("Yht-äk-kiä");
                level2.contentRawData.Add("kuu-luu");
                level2.contentRawData.Add("ko-li-naa.");
                level2.contentRawData.Add("frame image=\"susi-aasi-tarinat/Tarina13/Lause2/frame.png\"");
                return level2;
            case GameID.KGSISALLON35:
                return GameLevels.Instance.GetLevel("Stream 11:Level 6Demo", true);
            case GameID.CLASSICEN_WORDFAMILIES:
            case GameID.EN_WORDFAMILIES: 
                return GameLevels.Instance.GetLevel("Stream 1:Level 1Demo", true);
            case GameID.EN_JINGLE_AT:
                return GameLevels.Instance.GetLevel("Stream 1:Level 3 Jingle AT", true);
            default:
                throw new NotImplementedException("StoryGame can't be tested with random items!");
        }
    }
    
    protected override void Start() {
        base.Start();
        // An existing button is found by name, or one is loaded from Resources. The copy is
        // renamed so later Find calls locate it.
        if (StoryReplayButton == null) { //This part is only needed in storygames, due to storygame has some weird stuff happening in games/levels
            StoryReplayButton = GameObject.Find("ReplayButton");

            if (StoryReplayButton == null)
            {
                StoryReplayButton = Instantiate(Resources.Load("GUI/ReplayButton")) as GameObject;
                StoryReplayButton.name = "ReplayButton";
            }
        }
        // Replay is ignored while sounds are queued, as ReplayStimuli checks.
        StoryReplayButton.GetComponent<Button>().onClick.AddListener(delegate
        {
            ReplayStimuli();
        });

        UseTemplateBackground();

        // Read before any trial has scaled the spacing, so this is the unscaled baseline.
        wordSpacing = itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing;

        textItems = new List<StoryItemHolder>();

        // fontSize is applied only in word-wrap mode, where auto-sizing is turned off.
        fontSize = GetModuleParam<float>(ModuleParams.fontSize, fontSize);
        highlightItems = GetModuleParam<bool>(ModuleParams.highlightItems, highlightItems);
        wordWrapItems = GetModuleParam<bool>(ModuleParams.wordWrapItems, wordWrapItems);

        if (wordWrapItems) {
            // Move skip button to upper right
            RectTransform skipRT = skipButton.transform as RectTransform;
            // Anchors the skip button at the right edge, at 60% of the height.
            skipRT.anchorMin = skipRT.anchorMax = new Vector2(1, 0.6f);
        }
        PlayLevelInstructionsAndStartTrial(0.5f);
    }

    /// <summary>
    /// Builds the word objects for the active trial, measures them, scales the row down if it is
    /// wider than the canvas, then starts playback.
    /// </summary>
    protected internal override List<TrialItem> GenerateTrial() {
        StoryReplayButton.SetActive(false);
        textItems.Clear();
        itemTextPanel.gameObject.SetActive(true);
        float totalWidth = 0;
        var items = activeTrial.Items;
        for(int i = 0; i < items.Count; ++i) {
            TrialItem item = items[i];
            // These items get no text object but still take part in playback.
            if(item.itemType == ItemType.MODEL || item.itemType == ItemType.POSTVIEW) {
                textItems.Add(new StoryItemHolder(item, null));
                continue;
            }
            GameObject textObject = Instantiate(textPrefab);
            TextMeshProUGUI text = textObject.GetComponent<TextMeshProUGUI>();
            ItemFactory.SetOverrideFont(text, activeTrial.OverrideFont);
            string rText = item.RichText;

            // add syllable coloring
            if (GetModuleParam<bool>(ModuleParams.coloredHyphenation, true) &&
                PlayerHandler.CurrentPlayer.progress.SyllableMarksOn()) {
                rText = ColorHyphenate(rText);
            } else {
                // disable coloring
                rText = "<#000000>" + rText.Replace("-", string.Empty);
            }

            // Uppercasing after the tags were added keeps them valid, because the hex codes hold
            // only digits and uppercase letters.
            if (PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.UPPER) {
                rText = rText.ToUpperInvariant();
            }

            text.text = rText;
            text.enableWordWrapping = wordWrapItems;
            
            // Word-wrap mode turns off forced expansion and auto-size so that the fixed fontSize
            // and the wrapped height hold.
            if (wordWrapItems) {
                HorizontalLayoutGroup hlg = itemTextPanel.GetComponent<HorizontalLayoutGroup>();
                hlg.childForceExpandHeight = false;
                hlg.childForceExpandWidth = false;
                text.enableAutoSizing = false;
                text.fontSize = fontSize;
            }
            
            textObject.transform.SetParent(itemTextPanel, false);
            
            // Measured after the text, font and size are set. The measured width feeds both the
            // layout element and the running total.
            Vector2 textDimens = text.GetPreferredValues();
            float width = textDimens.x;
            
            LayoutElement layout = textObject.GetComponent<LayoutElement>();
            // Height is fixed only without wrapping. Wrapped text keeps whatever height its lines
            // need.
            if (!wordWrapItems) {
                layout.preferredHeight = textDimens.y;    
            }
            
            layout.preferredWidth = textDimens.x;
            totalWidth += width;
            // Spacing is added after each word unless it is the last trial item, matching the gaps
            // the layout group inserts.
            if(i < items.Count - 1) {
                totalWidth += wordSpacing;
            }

            var holder = new StoryItemHolder(item, text);
            textItems.Add(holder);

            textObject.AddComponent<StoryItemObject>().Setup(holder, this);
        }
        // The panel background shows only with more than one child. SkipTrial keeps highlightPanel
        // among the children.
        itemTextPanel.GetComponent<Image>().enabled = itemTextPanel.childCount > 1;
        GameObject ugui_holder = GUIHandler.FindUGUIHolder();
        Canvas canvas = ugui_holder.GetComponentInChildrenRecursive<Canvas>();
        // Example: a 1920-wide canvas leaves 1824, and a totalWidth of 2400 gives a ratio of 0.76,
        // so spacing and widths shrink by 0.76, and without wrapping so do heights and font sizes.
        // A totalWidth of 0 gives Infinity, which falls to the else branch.
        float ratio = ((canvas.GetComponent<RectTransform>().sizeDelta.x*0.95f))/totalWidth;
        if (ratio < 1f) {
            itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing = wordSpacing * ratio;
            for (int i = 0; i < textItems.Count; i++) {
                if (textItems[i].text != null) {
                    textItems[i].text.GetComponent<LayoutElement>().preferredWidth *= ratio;
                    if (!wordWrapItems) {
                        textItems[i].text.GetComponent<LayoutElement>().preferredHeight *= ratio;
                        textItems[i].text.fontSize *= ratio;    
                    }
                }
            }
        } else {
            // Restores the baseline, since an earlier trial may have shrunk the spacing.
            itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing = wordSpacing;
        }

        
        StartCoroutine(PlaySoundsRoutine());
        // Otherwise the skip button first appears when PlaySoundsRoutine finishes.
        if (GetModuleParam<bool>(ModuleParams.alwaysShowSkipButton, false) && skipButton != null) {
            skipButton.SetActive(true);
        }
        return items;
    }

    /// <summary>
    /// Skips the replay while sounds are queued, so two playback sequences never overlap.
    /// </summary>
    protected internal override void ReplayStimuli() {
        if (!trialSoundEngine.HasQueuedSounds()) {
            StartCoroutine(PlaySoundsRoutine());
        }
    }

    /// <summary>
    /// Clicks pass true and are ignored until the full sequence has played once (canSkip).
    /// Sequential playback passes false.
    /// </summary>
    IEnumerator HighlightAndPlayText(bool refuseIfSentenceStillPlaying, TextMeshProUGUI text, TrialItem item) {
        if (refuseIfSentenceStillPlaying && !canSkip)
            yield break;
        // Stops the current word's sound and takes a new click token for this highlight.
        trialSoundEngine.StopAllSounds(true);
        ++clickCount;
        int tempClickCount = clickCount;

        // disable color override so that highlight color takes effect
        for (int i = 0; i < textItems.Count; ++i) {
            StoryItemHolder sih = textItems[i];
            if (sih.text != null) {
                sih.text.overrideColorTags = false;
            }
        }
        // The panel is sized to the word's preferred width plus 25 and its preferred height, then
        // moved onto it. overrideColorTags with white makes the word ignore its color tags while
        // highlighted.
        if (text != null && highlightItems) {
            // correct highlight position
            highlightPanel.gameObject.SetActive(true);
            RectTransform rt = (RectTransform) text.transform;
            highlightPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                LayoutUtility.GetPreferredWidth(rt) + 25);
            highlightPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                LayoutUtility.GetPreferredHeight(rt));
            highlightPanel.position = rt.position;
            text.overrideColorTags = true;

            Color white = Color.white;
            text.color = white;
        }
        else {
            highlightPanel.gameObject.SetActive(false);
        }
        // Any item image replaces the current sprite and stays shown until SkipTrial clears it.
        if (item.Image != null) {
            var imgname = item.Image;
            // The extension is cut before GetSprite, for example "x/frame.png" becomes "x/frame".
            if (imgname.EndsWith(".png") || imgname.EndsWith(".jpg")) imgname = imgname.Substring(0, imgname.Length - 4);
            image.sprite = ResourceList.Instance.GetSprite(imgname);
            image.enabled = true;
        }
        if (item.HasItemSound) {
            if(item.FirstItemSound != null) {
                PlayingSound ps = trialSoundEngine.LoadAndPlay(item.FirstItemSound, 1f);
                // Waits for the sound's length, scaled by GetWait, then keeps polling while the
                // engine is playing, except under the test robot.
                if(ps != null && ps.length > 0) {
                    yield return new WaitForSeconds(GetWait(ps.length));
                    while (trialSoundEngine.IsPlaying() && !EkapeliInstance.testRobotActive) {
                        yield return null;
                    }
                }
            } else {
                yield return new WaitForSeconds(1f);
            }

            // After the sound there is an extra pause: 1.3 s after a full stop, otherwise 0.6 s
            // plus 0.06 s per character of RichText, tags and hyphens included. For example,
            // "kuu-luu" (7 characters) gives 1.02 s.
            if (item.RichText.EndsWith(".")) {
                // Add a bit more waiting time for full stots
                yield return new WaitForSeconds(GetWait(1.3f));
            } else {
                // estimate a 60ms / letter delay
                yield return new WaitForSeconds(GetWait(0.6f + item.RichText.Length * 0.06f));
            }
        } else {
            // Add small wait between words with no sound
            yield return new WaitForSeconds(0.5f);
        }
        // If a newer call raised clickCount, that call owns the panel and this one leaves it
        // alone.
        if (clickCount == tempClickCount) {
            if (text != null)
                text.overrideColorTags = false;
            highlightPanel.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Plays every holder in order. Yielding on each nested coroutine makes each word wait for the
    /// one before it. At the end it shows skip and replay and sets canSkip.
    /// </summary>
    IEnumerator PlaySoundsRoutine() {
        StoryReplayButton.SetActive(false);
        if (QuateVia.game.GameSettings.logging.fullLogs)
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);

        // Waits one frame so the UI appears before sounds start playing.
        yield return null; // wait 1 frame so that UI appears before sounds start playing
        for (int i = 0; i < textItems.Count; ++i) {
            var holder = textItems[i];
            yield return StartCoroutine(HighlightAndPlayText(false, holder.text, holder.item));
        }
        if (QuateVia.game.GameSettings.logging.fullLogs)
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);

        highlightPanel.gameObject.SetActive(false);
        skipButton.SetActive(true);
        canSkip = true;
        StoryReplayButton.SetActive(true);
    }

    /// <summary>
    /// The test robot shortens waits to 10%, for example 1.3 s becomes 0.13 s.
    /// </summary>
    float GetWait(float time) {
        if (EkapeliInstance.testRobotActive) {
            return time * 0.1f;
        }
        return time;
    }

    /// <summary>
    /// Stops this game's coroutines and sounds, clears the image, destroys every word except
    /// highlightPanel, hides the panel and ends the trial. Resetting canSkip keeps Update from
    /// skipping again.
    /// </summary>
    internal override void SkipTrial() {
        Debug.Log("Skiptrial");
        StopAllCoroutines();
        trialSoundEngine.StopAllSounds(true);
        canSkip = false;
        image.sprite = null;
        image.enabled = false;
        for (int i = itemTextPanel.childCount-1; i >= 0; --i) {
            if(itemTextPanel.GetChild(i) == highlightPanel) continue;
            Destroy(itemTextPanel.GetChild(i).gameObject);
        }
        itemTextPanel.gameObject.SetActive(false);
        trialBehaviour.EndTrial();
        skipButton.SetActive(false);
    }

    /// <summary>
    /// Stops both the trial sound engine and the global one before the base class ends the level.
    /// </summary>
    protected internal override void EndLevel(float waitTime = 0.5f) {
        StopAllCoroutines();
        trialSoundEngine.StopAllSounds(false);
        SoundEngine.Instance.StopAllSounds(false);
        base.EndLevel(waitTime);
    }

    /// <summary>
    /// Example: colorIndex 2, a four-color palette and "ko-li-naa." give colors 2, 3 and 0 for the
    /// three parts, with black middle dots between them. Text with no hyphen gets a single color.
    /// </summary>
    string ColorHyphenate(string text) {
        StringBuilder sb = new StringBuilder();
        string[] parts = text.Split('-');
        for (int i = 0; i < parts.Length; i++) {
            sb.Append("<#");
            sb.Append(ColorUtility.ToHtmlStringRGB(wordColors[(colorIndex + i) % wordColors.Length]));
            sb.Append('>');
            sb.Append(parts[i]);
            if (i < parts.Length - 1) {
                sb.Append("<#000000>·");
            }
        }
        colorIndex++;
        return sb.ToString();
    }

    /// <summary>
    /// Added to each word object. A press replays that one word, only when the word is interactable
    /// and no sounds are queued. The coroutine runs on this word's object.
    /// </summary>
    public class StoryItemObject : Selectable, IPointerDownHandler {
        private StoryGame storygame;
        private StoryItemHolder sih;

        public void Setup(StoryItemHolder storyitemholder, StoryGame game) {
            storygame = game;
            sih = storyitemholder;
        }

        private StoryItemHolder GetStoryItemHolder() {
            return sih;
        }

        public override void OnPointerDown(PointerEventData eventData) {
            if (!IsInteractable())
                return;
            if (!storygame.trialSoundEngine.HasQueuedSounds()) {
                StartCoroutine(storygame.HighlightAndPlayText(true, sih.text, sih.item));
            }
        }
    }

    /// <summary>
    /// Delegates to HandleAudioSpeed. The robot flag itself is read from EkapeliInstance in GetWait
    /// and Update.
    /// </summary>
    internal override void SetTestRobotActive(bool testRobotActive) {
        HandleAudioSpeed();
    }

    /// <summary>
    /// With the test robot, each trial is skipped as soon as its playback sequence has finished.
    /// </summary>
    protected override void Update() {
        base.Update();
        if (canSkip && EkapeliInstance.testRobotActive) {
            SkipTrial();
        }
    }
}
