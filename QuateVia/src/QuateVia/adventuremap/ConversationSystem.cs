/*
 * Runs the conversation panel. A marked-up dialogue string is parsed into speaker lines with
 * optional triggers, and the panel then slides and fades in while the player steps through the
 * lines with buttons, arrow keys, Space, Return or Escape. Lines must be parsed before
 * BeginConversation, which refuses to start with none. Portrait cameras set by
 * SetParticipantPortraits beforehand decide which portraits appear. Setting the current index is
 * what shows a line: it switches the right-hand portrait camera if the speaker differs, fires the
 * previous line's end triggers and this line's start triggers at most once each, and lays out the
 * text. Closing fires the last line's end triggers, slides the panel out and invokes the end
 * callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prime31.GoKitLite;
using TMPro;
using QuateVia.player;
using System.Linq.Expressions;
using QuateVia.adventuremap.serialization;
using System.Resources;
using QuateVia.adaptation;
using QuateVia.game;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Two cameras are used to render the portraits of talking npcs. Each camera renders to their own RenderTextures.
    /// These render textures are shown on respective RawImages, which are ultimately displayed on canvas as normal UI elements.
    /// </summary>
    public class ConversationSystem : MonoBehaviour
    {
        [SerializeField]
        private TextWithImages textBox;
        [SerializeField]
        private GameObject contents;
        [SerializeField]
        private GameObject title;
        /// <summary>
        /// This is the pivot y that parks the panel below its resting place. Tweening the pivot
        /// from -3 to contentPivot slides the panel in, and the reverse slides it out.
        /// </summary>
        private const float bottomPivot = -3;

        [Header("Portraits")]
        [SerializeField]
        private GameObject leftPortrait;
        [SerializeField]
        private GameObject rightPortrait;
        [SerializeField]
        private GameObject leftPortraitArrow;
        [SerializeField]
        private GameObject rightPortraitArrow;
        [SerializeField]
        private GameObject leftSpacer;
        [SerializeField]
        private GameObject rightSpacer;
        /// <summary>
        /// rightCam can be replaced line by line in DisplayDialogue, while the two RenderTextures
        /// are created once and reused until OnDestroy releases them.
        /// </summary>
        private ConversationCamera leftCam, rightCam;
        private GameObject leftParticipant, rightParticipant;
        private RenderTexture leftPortraitRT, rightPortraitRT;

        /// <summary>
        /// These layer names are converted to layer indices and given to each portrait camera as
        /// its TargetLayer.
        /// </summary>
        public const string LEFT_PORTRAIT_LAYER = "Player";
        public const string RIGHT_PORTRAIT_LAYER = "3D";

        [Header("Navigation")]
        [SerializeField]
        private GameObject previousDialogButton;
        [SerializeField]
        private GameObject nextDialogButton;
        [SerializeField]
        private GameObject exitButton;
        /// <summary>
        /// This is captured in Awake so PrepareDialogue can shift the exit button 30 units from its
        /// authored position and later put it back.
        /// </summary>
        private Vector2 origExitButtonPos;
        [SerializeField]
        private float tweenDuration = 1f;

        private Vector2 contentPivot;
        /// <summary>
        /// A value of 0 means no tween is tracked; StopTweens stops any positive id and resets it
        /// to 0.
        /// </summary>
        private int animTweenID;
        private int fadeTweenID;
        /// <summary>
        /// This is resolved from the active quest's introObjectID when a conversation begins, and
        /// replaces the right participant on Intro lines.
        /// </summary>
        private GameObject introObject;

        private static readonly char[] DIALOGUE_SEPARATORS = new char[] { '[', ']' };
        private static readonly char[] TRIGGER_SEPARATORS = new char[] { ',' };

        public event ConversationDelegate conversationStartCallback;
        public delegate void ConversationDelegate(GameObject talkingWith);
        public event DefaultDelegate conversationEndCallback;

        /// <summary>
        /// Awake sets this field, so the most recently awakened component wins; OnDestroy clears
        /// it.
        /// </summary>
        private static ConversationSystem _instance;
        public static bool HasInstance => _instance != null;
        public static ConversationSystem Instance => _instance;

        private TalkingSide _talkingPortraitSide;
        public TalkingSide TalkingPortraitSide
        {
            get => _talkingPortraitSide;
            // The arrow is shown beside the speaker, and the spacer on the opposite side is shown.
            // Intro would hide all four, so DisplayDialogue maps Intro to Right before it assigns
            // this.
            set
            {
                _talkingPortraitSide = value;
                leftPortraitArrow.SetActive(value == TalkingSide.Left);
                leftSpacer.SetActive(value == TalkingSide.Right);
                rightPortraitArrow.SetActive(value == TalkingSide.Right);
                rightSpacer.SetActive(value == TalkingSide.Left);
            }
        }

        public enum TalkingSide
        {
            Left,
            Right,
            Intro
        }

        /// <summary>
        /// startTriggers and endTriggers stay null when a line has no triggers. The used flags keep
        /// each list from firing more than once per parse, including when the player goes back.
        /// </summary>
        public class DialogueLine
        {
            public TalkingSide talkingPortrait;
            public string text;
            public List<string> startTriggers;
            public List<string> endTriggers;
            public bool startTriggerUsed;
            public bool endTriggerUsed;

            public DialogueLine(TalkingSide side, string text, string[] triggers = null)
            {
                this.talkingPortrait = side;
                this.text = text;
                if (triggers != null && triggers.Length > 0)
                {
                    startTriggers = new List<string>();
                    endTriggers = new List<string>();
                    for (int i = 0; i < triggers.Length; i++)
                    {
                        string trigger = triggers[i].Trim();
                        // A leading "$" marks a trigger to run when the line is left. For example,
                        // " wave , $leave" gives start ["wave"] and end ["leave"].
                        if (trigger.StartsWith("$"))
                            endTriggers.Add(trigger.Substring(1));
                        else
                            startTriggers.Add(trigger);
                    }
                }
            }

            public override string ToString()
            {
                return "[" + talkingPortrait + ": " + text + ", param:'" + startTriggers.ListToString(",") + endTriggers.ListToString(",") + "']";
            }
        }

        public List<DialogueLine> DialogueLines { get; set; }

        public int DialogueCount => DialogueLines == null ? 0 : DialogueLines.Count;

        private int _currentDialogueIndex = -1;
        public int CurrentDialogueIndex
        {
            get => _currentDialogueIndex;
            set
            {
                int previousIndex = _currentDialogueIndex;
                // The value is clamped to the line range, so stepping past either end leaves the
                // index unchanged. A line is redisplayed only when the index actually changes. For
                // example, GoForward on the last of 5 lines turns 4 into 5, which clamps back to
                // 4, and nothing happens.
                _currentDialogueIndex = Mathf.Clamp(value, 0, DialogueCount - 1);
                if (previousIndex != _currentDialogueIndex)
                    DisplayDialogue(_currentDialogueIndex);
            }
        }

        public bool CanGoBack => CurrentDialogueIndex > 0;
        public bool CanGoForward => CurrentDialogueIndex < DialogueCount - 1;

        private void Awake()
        {
            // A duplicate is only logged; the newer component still replaces the stored instance.
            if (_instance != null)
                Debug.LogError("Several ConversationSystem instances!");
            _instance = this;

            // The resting pivot is stored before any tween moves it, because both open and close
            // tween relative to it.
            contentPivot = contents.GetComponent<RectTransform>().pivot;

            // Disabling the component stops LateUpdate's key handling until BeginConversation
            // enables it again.
            enabled = false;
            this.GetComponent<EmptyBlockingGraphic>().raycastTarget = false;
            contents.SetActive(false);
            title.SetActive(false);
            origExitButtonPos = (exitButton.transform as RectTransform).anchoredPosition;
        }

        private void OnDestroy()
        {
            _instance = null;
            GInput.OnEscapePressedEvent -= OnEscPressed;
            StopTweens();
            if (leftPortraitRT != null)
            {
                leftPortraitRT.Release();
                leftPortraitRT = null;
            }
            if (rightPortraitRT != null)
            {
                rightPortraitRT.Release();
                rightPortraitRT = null;
            }
        }

        private void StopTweens()
        {
            if (GoKitLite.HasInstance)
            {
                if (animTweenID > 0)
                {
                    GoKitLite.instance.stopTween(animTweenID);
                    animTweenID = 0;
                }
                if (fadeTweenID > 0)
                {
                    GoKitLite.instance.stopTween(fadeTweenID);
                    fadeTweenID = 0;
                }
            }
        }

        /// <summary>
        /// Space and Return advance, or close on the last line. Right arrow is checked only while
        /// more lines remain, so it cannot close the panel. Left arrow on the first line clamps to
        /// a no-op.
        /// </summary>
        private void LateUpdate()
        {
            if (GInput.GetKeyUp(KeyCode.LeftArrow))
            {
                GoBack();
            }
            else if ((CanGoForward && GInput.GetKeyUp(KeyCode.RightArrow)) || GInput.GetKeyUp(KeyCode.Space) || GInput.GetKeyUp(KeyCode.Return))
            {
                if (CanGoForward)
                    GoForward();
                else
                    CloseConversation();
            }
        }

        public bool BeginConversation(DefaultDelegate conversationEndCallback = null)
        {
            if (DialogueCount <= 0)
                return false;

            PrepareDialogue();

            introObject = null;
            if (AdventureMap.HasInstance && AdventureState.Instance.QuestState.ActiveQuest != null)
            {
                var NPCObject = AdventureMap.Instance.FindMapObjectByID(AdventureState.Instance.QuestState.ActiveQuest.introObjectID);
                if (NPCObject != null)
                    introObject = NPCObject.gameObject;
            }

            GInput.OnEscapePressedEvent += OnEscPressed;
            // Resetting to -1 first makes the assignment of 0 a real change. Without it, a new
            // conversation that starts while the index is still 0 from the last one would not
            // display its first line.
            _currentDialogueIndex = -1;
            this.CurrentDialogueIndex = 0;
            enabled = true;

            this.GetComponent<EmptyBlockingGraphic>().raycastTarget = true;
            contents.SetActive(true);
            StopTweens();

            RectTransform rtel = contents.GetComponent<RectTransform>();
            // The panel is placed at the bottom pivot and tweened back to rest, while the canvas
            // alpha fades from 0 to 1 over the same tweenDuration.
            rtel.pivot = new Vector2(contentPivot.x, bottomPivot);
            var vt2p = new Vector2TweenProperty(rtel, "pivot", contentPivot);
            animTweenID = GoKitLite.instance.propertyTween(vt2p, this.tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut).getId();

            var cg = GetComponent<CanvasGroup>();
            cg.interactable = true;
            cg.alpha = 0;
            var ftp = new FloatTweenProperty(cg, "alpha", 1);
            fadeTweenID = GoKitLite.instance.propertyTween(ftp, this.tweenDuration).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

            if (AdventureMap.HasInstance)
            {
                var mapCam = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();
                // The map camera zooms to 75% of its original orbit distance; CloseConversation
                // restores it.
                mapCam.orbitDistance = mapCam.OriginalOrbitDistance * 0.75f;
            }

            // The start event receives rightParticipant, which is null if no right portrait was
            // set.
            if (conversationStartCallback != null)
                conversationStartCallback(rightParticipant);

            this.currentConversationEndCallback = conversationEndCallback;

            return true;
        }

        /// <summary>
        /// This needs at least one parsed line, because it reads the last entry directly. The last
        /// line's end triggers fire here unless they already fired.
        /// </summary>
        public void CloseConversation()
        {
            GInput.OnEscapePressedEvent -= OnEscPressed;
            var lineData = DialogueLines[DialogueLines.Count - 1];
            CallTriggers(ref lineData.endTriggerUsed, lineData.endTriggers, lineData.talkingPortrait);

            enabled = false;

            this.GetComponent<EmptyBlockingGraphic>().raycastTarget = false;
            StopTweens();
            RectTransform rtel = contents.GetComponent<RectTransform>();
            var vt2p = new Vector2TweenProperty(rtel, "pivot", new Vector2(contentPivot.x, bottomPivot));
            var tween = GoKitLite.instance.propertyTween(vt2p, this.tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
            animTweenID = tween.getId();
            // Contents are hidden and the portrait cameras stopped only after the slide-out
            // completes, so the panel stays visible while it animates away.
            tween.setCompletionHandler((Transform tr) =>
            {
                contents.SetActive(false);
                if (title != null)
                    title.SetActive(false);
                if (leftCam != null)
                    leftCam.StopRendering();
                if (rightCam != null)
                    rightCam.StopRendering();
                leftParticipant = null;
                rightParticipant = null;
            });

            var cg = GetComponent<CanvasGroup>();
            cg.interactable = false;
            var ftp = new FloatTweenProperty(cg, "alpha", 0);
            fadeTweenID = GoKitLite.instance.propertyTween(ftp, this.tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut).getId();

            if (AdventureMap.HasInstance)
            {
                var mapCam = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();
                mapCam.orbitDistance = mapCam.OriginalOrbitDistance;
            }

            // The persistent end event fires first. The one-shot callback is cleared before it is
            // invoked, so if that callback begins a new conversation, the new callback it stores
            // is not wiped afterwards.
            if (conversationEndCallback != null)
                conversationEndCallback();

            if (currentConversationEndCallback != null)
            {
                var tmpCallback = currentConversationEndCallback;
                currentConversationEndCallback = null;
                tmpCallback();
            }
        }

        private event DefaultDelegate currentConversationEndCallback;
        /// <summary>
        /// Escape behaves like Space: it advances, or closes on the last line. It returns true on
        /// both paths.
        /// </summary>
        private bool OnEscPressed()
        {
            if (CanGoForward)
                GoForward();
            else
                CloseConversation();

            return true;
        }

        public void SetParticipantPortraits(GameObject left, GameObject right)
        {
            leftParticipant = left;
            rightParticipant = right;
            leftCam = rightCam = null;
            if (left != null)
                leftCam = left.GetComponentInChildren<ConversationCamera>(true);
            if (right != null)
                rightCam = right.GetComponentInChildren<ConversationCamera>(true);

            // The textures are 256 pixels square, or 128 on mobile below quality level 2. They are
            // created only on the first call, so later calls keep the first size.
            int rtSize = 256;
            if (Application.isMobilePlatform && QualitySettings.GetQualityLevel() < 2)
                rtSize /= 2;

            if (leftPortraitRT == null)
            {
                leftPortraitRT = new RenderTexture(rtSize, rtSize, 16, RenderTextureFormat.ARGB32);
                leftPortraitRT.Create();
                leftPortrait.GetComponentInChildren<RawImage>().texture = leftPortraitRT;
            }
            if (rightPortraitRT == null)
            {
                rightPortraitRT = new RenderTexture(rtSize, rtSize, 16, RenderTextureFormat.ARGB32);
                rightPortraitRT.Create();
                rightPortrait.GetComponentInChildren<RawImage>().texture = rightPortraitRT;
            }

            if (leftCam != null)
            {
                leftCam.RT = leftPortraitRT;
                leftPortrait.GetComponentInChildren<RawImage>().material = leftCam.portraitMaterial;
                leftCam.SetupRenderering(left);
                // Instance into player layer
                leftCam.TargetLayer = LayerMask.NameToLayer(LEFT_PORTRAIT_LAYER);
            }
            if (rightCam != null)
            {
                rightCam.RT = rightPortraitRT;
                rightPortrait.GetComponentInChildren<RawImage>().material = rightCam.portraitMaterial;
                rightCam.SetupRenderering(right);
                // Instance into 3D layer
                rightCam.TargetLayer = LayerMask.NameToLayer(RIGHT_PORTRAIT_LAYER);
            }
        }

        /// <summary>
        /// A "(title=…)" tag is cut out and shown as the title first. For example,
        /// "(title=Shop)[L]Hi" shows "Shop" and parses "[L]Hi".
        /// </summary>
        public bool ParseDialogue(string dialogue)
        {
            const string titleTag = "(title=";
            int titleIndex = dialogue.IndexOf(titleTag);
            title.SetActive(false);
            if (titleIndex >= 0)
            {
                int endIndex = dialogue.IndexOf(")", titleIndex);
                int titleStart = titleIndex + titleTag.Length;
                string titleText = dialogue.Substring(titleStart, endIndex - titleStart);
                dialogue = dialogue.Remove(titleIndex, endIndex - titleIndex + 1);
                title.GetComponentInChildren<TextMeshProUGUI>().text = titleText;
                title.SetActive(true);
            }

            const string readingLevelLongDelimiter = "+++";
            // First we split the string by "+++" which is then followed by next reading level text
            // We then check if the user has permission to read the next level and reduce the text based on this
            // Finally the reduced level will not contain "+++"
            int splitStart = dialogue.IndexOf(readingLevelLongDelimiter);
            // The condition is > 0, so a "+++" at the very start is not treated as a split. The
            // chosen half is parsed recursively.
            if (splitStart > 0)
            {
                bool canRead;
                try
                {
                    // A game that throws NotImplementedException here is treated as unable to read
                    // the second part.
                    canRead = GameSettings.levelSelection.levelChooser.CanRead(ContentType.Sentences);
                }
                catch (NotImplementedException)
                {
                    Debug.LogWarning("Conversation includes reading level split, but game does not implement it.");
                    canRead = false;
                }
                // The recursive call hides the title because its half no longer contains the tag,
                // so the title is re-shown afterwards if it was shown and the parse succeeded.
                bool titleShown = title.activeSelf;
                bool parsed;
                if (canRead)
                {
                    // Remove non-readable first part
                    parsed = ParseDialogue(dialogue.Substring(splitStart + readingLevelLongDelimiter.Length));
                }
                else
                {
                    // Remove readable second part meant for splitting the text
                    parsed = ParseDialogue(dialogue.Substring(0, splitStart));
                }
                if (parsed && titleShown)
                    title.SetActive(true);
                return parsed;
            }

            dialogue = dialogue.Trim();

            if (DialogueLines == null)
                DialogueLines = new List<DialogueLine>();
            else
            {
                DialogueLines.Clear();
            }

            textBox.ClearLayout();

            // Text without any brackets becomes a single left-side line.
            if (dialogue.IndexOf('[') < 0 && dialogue.IndexOf(']') < 0)
                dialogue = "[L]" + dialogue;

            /* Dialogue structure:
            [Speaker_name:optional_event(parameter),comma_separated_optional_parameters_get_passed_to_mentioned_event] [L_is_left_R_is_right:(title=titlestring)] This is the dialogue text.
            */
            string[] split = dialogue.Split(DIALOGUE_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            if (split == null || split.Length <= 0 || split.Length % 2 == 1)
            {
                Debug.LogError("Invaliding dialogue syntax:\n" + dialogue);
                title.SetActive(false);
                return false;
            }

            for (int i = 0; i < split.Length; i += 2)
            {
                string sideStr = split[i].Trim();
                string[] triggers = null;
                int triggerIndex = sideStr.IndexOf(':');
                // The text after the first colon becomes comma-separated triggers, and the part
                // before it becomes the side. A colon at position 0 is not treated as a split.
                if (triggerIndex > 0)
                {
                    triggers = sideStr.Substring(triggerIndex + 1).Split(TRIGGER_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                    sideStr = sideStr.Substring(0, triggerIndex);
                }
                string sideUpper = sideStr.ToUpperInvariant();
                string lineText = split[i + 1].Trim();
                TalkingSide talkingSide = TalkingSide.Left;
                // The marker is matched case-insensitively: L or P is left, R or C is right, and
                // @INTRO is intro. Anything else logs a warning and stays Left.
                switch (sideUpper)
                {
                    case "L":
                    case "P":
                        talkingSide = TalkingSide.Left;
                        break;
                    case "R":
                    case "C":
                        talkingSide = TalkingSide.Right;
                        break;
                    case "@INTRO":
                        talkingSide = TalkingSide.Intro;
                        break;
                    default:
                        Debug.LogWarning("Unknown side marker: '" + sideUpper + "'! Should be L or P for left side, R or C or @ for right side.");
                        break;
                }
                DialogueLines.Add(new DialogueLine(talkingSide, lineText, triggers));
            }

            // Syllable marks are added only when the setting is on, the locale is Finnish, and
            // either no player progress is loaded or it has syllable marks on. In that case "·" is
            // inserted into the text and word spacing widens to 1.75.
            bool hyphen = GameSettings.adventureMapSettings.HyphenateConversationTexts
                          && LaunchConfig.Instance.Locale == LanguageCode.fi
                          && (PlayerHandler.CurrentPlayer == null || PlayerHandler.CurrentPlayer.progress == null
                                                                   || (PlayerHandler.CurrentPlayer.progress.SyllableMarksOn()));
            if (hyphen)
            {
                foreach (var lineData in DialogueLines)
                    lineData.text = Hyphenate.AddHyphensIgnoreTags(lineData.text, "·");
                textBox.wordSpacingMul = 1.75f;

            }
            else
                textBox.wordSpacingMul = 1f;

            return true;
        }

        private void PrepareDialogue()
        {
            // Both flags are constant true, so a portrait shows exactly when its camera was found.
            bool leftNeeds = true;
            bool rightNeeds = true;
            leftPortrait.SetActive(leftNeeds && leftCam != null);
            rightPortrait.SetActive(rightNeeds && rightCam != null);
            if (!rightPortrait.activeSelf)
            {
                Vector2 p = origExitButtonPos;
                p.x -= 30;
                (exitButton.transform as RectTransform).anchoredPosition = p;
            }
            else
            {
                (exitButton.transform as RectTransform).anchoredPosition = origExitButtonPos;
            }
        }

        private void DisplayDialogue(int index)
        {
            if (index < 0 || index >= DialogueCount)
            {
                Debug.LogError("Invalid dialogue index: " + index);
                return;
            }

            var lineData = DialogueLines[index];
            GameObject talkPartner = rightParticipant;
            var portraitSide = lineData.talkingPortrait;
            // Intro lines speak through the quest's intro object when one was found, otherwise
            // through the right participant, and in both cases use the right portrait.
            if (lineData.talkingPortrait == TalkingSide.Intro)
            {
                if (introObject != null)
                    talkPartner = introObject;
                portraitSide = TalkingSide.Right;
            }
            if (talkPartner != null)
            {
                var p = talkPartner.GetComponentInChildren<ConversationCamera>(true);
                // The right camera is switched only when the speaker carries a different one. The
                // old camera stops rendering, and the new one takes over the shared right texture.
                if (p != null && p != rightCam)
                {
                    if (rightCam != null)
                        rightCam.StopRendering();
                    rightCam = p;
                    rightCam.RT = rightPortraitRT;
                    rightPortrait.GetComponentInChildren<RawImage>().material = rightCam.portraitMaterial;
                    rightCam.SetupRenderering(talkPartner);
                    // Instance into 3D layer
                    rightCam.TargetLayer = LayerMask.NameToLayer(RIGHT_PORTRAIT_LAYER);
                }
            }

            // The previous line's end triggers fire before this line's start triggers. When going
            // back, index - 1 is the line before the new one, so the line just left fires nothing.
            if (index > 0)
            {
                CallTriggers(ref DialogueLines[index - 1].endTriggerUsed, DialogueLines[index - 1].endTriggers, DialogueLines[index - 1].talkingPortrait);
            }
            CallTriggers(ref lineData.startTriggerUsed, lineData.startTriggers, lineData.talkingPortrait);

            TalkingPortraitSide = portraitSide;

            textBox.LayoutText(lineData.text);

            previousDialogButton.SetActive(CanGoBack);
            nextDialogButton.SetActive(CanGoForward);
            // The exit button replaces the next button only on the last line.
            exitButton.SetActive(!CanGoForward);
        }

        /// <summary>
        /// The speaker's ConversationEvent gets each trigger first, and only triggers it does not
        /// handle are offered to the other side. Intro lines count as the right side. Events come
        /// from the two participants, not from introObject, and the list is marked used even if
        /// nothing handled a trigger.
        /// </summary>
        private void CallTriggers(ref bool triggerUsed, List<string> triggers, TalkingSide talkingPortrait)
        {
            if (!triggerUsed && triggers != null && triggers.Count > 0)
            {
                ConversationEvent leftEvent = null;
                ConversationEvent rightEvent = null;
                if (leftParticipant != null)
                    leftEvent = leftParticipant.GetComponentInChildren<ConversationEvent>();
                if (rightParticipant != null)
                    rightEvent = rightParticipant.GetComponentInChildren<ConversationEvent>();

                ConversationEvent talkingEvent = null;
                ConversationEvent reactingEvent = null;
                if (talkingPortrait == TalkingSide.Left)
                {
                    talkingEvent = leftEvent;
                    reactingEvent = rightEvent;
                }
                else
                {
                    talkingEvent = rightEvent;
                    reactingEvent = leftEvent;
                }

                // The triggers are copied so that removing handled ones leaves the line's own list
                // intact.
                var triggerList = new List<string>(triggers);
                if (talkingEvent != null)
                {
                    for (int i = 0; i < triggerList.Count; i++)
                    {
                        if (talkingEvent.HandleTrigger(triggerList[i]))
                        {
                            triggerList.RemoveAt(i);
                            // Stepping back keeps i on the element that shifted into the removed
                            // slot.
                            i--;
                        }
                    }
                }
                if (reactingEvent != null)
                {
                    for (int i = 0; i < triggerList.Count; i++)
                    {
                        if (reactingEvent.HandleTrigger(triggerList[i]))
                        {
                            triggerList.RemoveAt(i);
                            i--;
                        }
                    }
                }
                triggerUsed = true;
            }
        }

        public void GoBack()
        {
            // The index setter clamps this, so going back from the first line does nothing.
            CurrentDialogueIndex--;
        }

        public void GoForward()
        {
            CurrentDialogueIndex++;
        }
    }
}
