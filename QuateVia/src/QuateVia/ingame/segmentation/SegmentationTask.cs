/*
 * Runs a word-segmentation trial. The sentence is drawn with negative word spacing so its words
 * run together, and the player marks each gap by moving pins from a pin container onto the text.
 * GenerateTrial squeezes the text, counts the gaps and creates that many pins. Clicks routed
 * through WordClickListener call HandlePinPosition to pick a slot and AddUsedPin to record it.
 * ApplyPins rebuilds the sentence from the placed pins, compares it with the trial text, sends
 * wrong pins back and saves right ones so a retry restores them. The trial then waits in
 * HideTrialItemsAfterDelay until ContinueFinishingTrial is called from the continue button or on
 * cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.ingame.sentenceforming;
using QuateVia.levels;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.segmentation
{
    public class SegmentationTask : BaseTrialGame, ITextClickingModule
    {
        public enum ModuleParams
        {
            [Template(typeof (bool))] showSpaceAnimation,
            [Template(typeof (float))] fontSize
        }

        /// <summary>
        /// World position and text index of a pin that sat on a real space, saved so
        /// RestoreCorrectPins can put it back on the next trial.
        /// </summary>
        [Serializable]
        private struct PinPos
        {
            public Vector3 pos;
            public int index;
        }


        [Header("SegmentationTask")]
        public TextMeshProUGUI trialText;

        /// <summary>
        /// Pins currently placed on the text, as opposed to those still waiting in pinContainer;
        /// GetFormedSentence expects them sorted by pinIndex.
        /// </summary>
        private List<Pin> pins;
        public WordClickListener wordClickListener;

        public Button applyButton;
        public ParticleSystem highlightParticles;
        public ParticleSystem smokeParticles;
        public Transform pinContainer;
        public Transform usedPinsContainer;
        public Pin pinPrefab;
        public Canvas levelCanvas;

        [SerializeField] private Button continueFinishingButton;

        private Camera guiCam;

        private WispTarget wispTarget;

        private string originalStr;
        /// <summary>
        /// Number of pins the current trial needs, from CountPinsNeeded; Update enables the apply
        /// button only when this many pins are placed.
        /// </summary>
        private int availablePins;
        private bool _allowAdjustPins;
        private bool showSpaceAnimation = true;

        private float fontSizeMul = 1f;

        // Stores last full trial's correct pin positions to restore them to the trial if player makes a wrong guess and gets to retry
        private List<PinPos> lastTrialCorrectPinPositions = new List<PinPos>();


        /// <summary>
        /// The setter also switches wordClickListener, whose enabled flag GetRobotClickPosition and
        /// GetWispTarget read to decide whether pins can still be placed.
        /// </summary>
        public bool AllowAdjustPins
        {
            get { return _allowAdjustPins; }
            set
            {
                _allowAdjustPins = value;
                wordClickListener.enabled = value;
            }
        }


        /// <summary>
        /// Builds a standalone level with sample sentences, including one with an explicit line
        /// break and one long enough to wrap, at font size multiplier 1.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            var level = new GameLevel(nameof(SegmentationTask));
            level.moduleSettings.AddModuleParam(ModuleParams.fontSize, 1f);
            level.contentRawData.Add("Das Gespenst hat Angst vor Spinnen.");
            level.contentRawData.Add("One space!");
            level.contentRawData.Add("Mark the spaces with the pins!");
            level.contentRawData.Add("Just a sentence\non two lines.");
            level.contentRawData.Add("This is a quite long sentence which should result in several lines of text.");
            ApplyFeedbackTestSettings(level);
            return level;
        }


        protected override void Awake()
        {
            base.Awake();
            guiCam = Game.GetGUICamera();
            pins = new List<Pin>();

            // Hooked here so a canceled trial can clear its pins and release the wait in
            // HideTrialItemsAfterDelay.
            trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        }


        protected override void Start()
        {
            base.Start();
            showSpaceAnimation = this.GetModuleParam(ModuleParams.showSpaceAnimation, showSpaceAnimation);
            // The multiplier is clamped to 0.1 to 2, so a setting of 3 becomes 2. The minimum
            // auto-size is scaled only when shrinking, so it never rises above its inspector value
            // while the max and current size double.
            fontSizeMul = Mathf.Clamp(this.GetModuleParam(ModuleParams.fontSize, fontSizeMul), 0.1f, 2f);
            if (fontSizeMul < 1f)
                trialText.fontSizeMin *= fontSizeMul;
            trialText.fontSizeMax *= fontSizeMul;
            trialText.fontSize *= fontSizeMul;
        }


        /// <summary>
        /// Handles only a canceled trial: input is switched off, every placed pin is destroyed and
        /// ContinueFinishingTrial is called so the level does not wait for the continue button.
        /// </summary>
        private void OnTrialEnding()
        {
            if (trialResult == TrialResult.Canceled)
            {
                AllowAdjustPins = false;
                for (int i = pins.Count - 1; i >= 0; i--)
                {
                    var pin = pins[i];
                    pins.RemoveAt(i);
                    Destroy(pin.gameObject);
                }

                ContinueFinishingTrial();
            }
        }


        protected override void Update()
        {
            base.Update();
            if (!Game.Paused)
            {
                // The count includes pins restored from a failed attempt, so a retry only needs
                // the missing ones.
                applyButton.interactable = pins.Count == availablePins;
            }
        }


        /// <summary>
        /// Prepares one trial: it clears leftover placed pins and squeezes the sentence. A practice
        /// trial then plays the reveal straight away, and a real trial hands out the pins.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            levelCanvas.gameObject.SetActive(true);

            for (int i = pins.Count - 1; i >= 0; i--)
            {
                Destroy(pins[i].gameObject);
            }

            pins.Clear();

            var items = activeTrial.Items;
            string sentenceStr = items[0].RichText;

            // hack to calculate proper word spacing value, sill hard-coded to match pin graphic, since it's ugly art anyway
            var textInfo = trialText.GetTextInfo(" ");
            var spaceCharInfo = textInfo.characterInfo[0];
            var edgeStart = trialText.rectTransform.TransformPoint(spaceCharInfo.topLeft);
            var edgeEnd = trialText.rectTransform.TransformPoint(spaceCharInfo.topRight);
            // The width of one space in world units scales the negative spacing; a 0.35-unit space
            // at multiplier 1 gives -0.7 / 0.35 = -2.
            trialText.wordSpacing = -0.7f * fontSizeMul / (edgeEnd.x - edgeStart.x);

            // format text
            originalStr = sentenceStr.Replace("\\n", "\n").Trim();
            // Literal backslash-n sequences from the content become real line breaks. originalStr
            // is the reference that ApplyPins and GetRobotClickPosition index into, so it must
            // match the displayed text character for character.
            trialText.text = originalStr;
            // The mesh update refreshes textInfo so CountPinsNeeded and HandlePinPosition see the
            // new line layout.
            trialText.ForceMeshUpdate();

            // Practice trials take no input: pins and buttons are hidden, the spaces are revealed
            // at once, and the trial ends on the next frame after this method has returned its
            // items.
            if (activeTrial.practiceTrial)
            {
                pinContainer.gameObject.SetActive(false);
                AllowAdjustPins = false;
                applyButton.gameObject.SetActive(false);
                continueFinishingButton.gameObject.SetActive(false);
                ShowSmokePuffs();
                continueFinishingButton.interactable = !showSpaceAnimation;
                EventScheduler.Instance.ScheduleNextFrame(trialBehaviour.EndTrial);
                // Cleared so saved pins from an earlier failed trial are not restored into a later
                // one.
                lastTrialCorrectPinPositions.Clear();
            }
            else
            {
                // create pins for each space in the text and spread them over the bottom of screen
                pinContainer.gameObject.SetActive(true);
                availablePins = CountPinsNeeded(trialText);
                CreatePins(availablePins);
                AllowAdjustPins = true;
                applyButton.gameObject.SetActive(true);
                continueFinishingButton.gameObject.SetActive(false);

                // have to add restore after pins are created to make sure proper space taking is calculated
                if (lastTrialCorrectPinPositions.Count > 0)
                {
                    RestoreCorrectPins();
                }
            }

            return items;
        }


        /// <summary>
        /// Takes child 0 each time because reparenting to usedPinsContainer removes the pin from
        /// pinContainer, so the next unused pin moves to index 0. This needs at least as many pins
        /// in the container as saved positions. Restored pins are disabled and placed without
        /// animation.
        /// </summary>
        private void RestoreCorrectPins()
        {
            foreach (var pinPos in lastTrialCorrectPinPositions)
            {
                var pin = pinContainer.GetChild(0).GetComponent<Pin>();
                pin.positioned = true;
                pin.transform.SetParent(usedPinsContainer, true);
                pin.pinIndex = pinPos.index;
                pin.transform.position = pinPos.pos;
                pin.enabled = false;
                AddUsedPin(pin);
            }

            lastTrialCorrectPinPositions.Clear();
            UpdateWisp();
        }


        /// <summary>
        /// DestroyImmediate drops childCount at once. Destroy would leave the old pins counted
        /// until the end of the frame, and the position loop below would pick them up.
        /// </summary>
        private void CreatePins(int pinsNeeded)
        {
            for (int i = pinContainer.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(pinContainer.GetChild(i).gameObject);
            }

            var grid = pinContainer.GetComponent<GridLayoutGroup>();
            var fitter = pinContainer.GetComponent<ContentSizeFitter>();
            fitter.enabled = true;
            grid.enabled = true;
            // Twelve or more pins switch the grid to a constraint count of 2 instead of 1.
            grid.constraintCount = pinsNeeded >= 12 ? 2 : 1;
            for (int i = 0; i < pinsNeeded; i++)
            {
                var pinInstance = Instantiate(pinPrefab);
                pinInstance.transform.SetParent(pinContainer, false);
                pinInstance.segmentationModule = this;
            }

            // The layout is built once, then the grid and fitter are disabled so they do not
            // re-lay-out pins that move out of or back into the container.
            LayoutRebuilder.ForceRebuildLayoutImmediate(pinContainer as RectTransform);
            grid.enabled = false;
            fitter.enabled = false;

            // remember pin container positions
            for (int i = 0; i < pinContainer.childCount; i++)
            {
                var pin = pinContainer.GetChild(i).GetComponent<Pin>();
                pin.containerPosition = pin.transform.position;
            }
        }


        /// <summary>
        /// Called from the apply button, which Update enables only once every pin is placed.
        /// </summary>
        public void ApplyPins()
        {
            // first make sure all pins are sorted by index
            pins.Sort();

            // gather text from pins and see if it matches the trial text (minus line breaks replaced by spaces)
            var correctState = GetFormedSentence();
            // Line breaks count as spaces in this comparison, because GetFormedSentence turns both
            // wrap spaces and explicit breaks into spaces.
            var sentenceMatch = correctState.Equals(originalStr.Replace('\n', ' '));

            // clear and then fill last trial's correct pin positions
            // so that if player fails the trial, they will be restored and player won't have to pick them again
            lastTrialCorrectPinPositions.Clear();

            // go through all the pins and take out the ones that are in wrong spaces
            // if sentence didn't match, all the rest will be taken out too, otherwise
            // gather correct pin positions along the way
            for (int i = pins.Count - 1; i >= 0; i--)
            {
                var pin = pins[i];
                // A pin is right only when its index points at a space in the original text; in
                // "One space!" index 3 is right and index 1 ('n') is wrong. Walking backwards
                // keeps RemoveAt from shifting the pins not yet visited.
                if (originalStr[pin.pinIndex] != ' ')
                {
                    sentenceMatch = false;
                    Highlight(pin.transform.position, false);
                    pins.RemoveAt(i);
                    pin.BackToContainer();
                }
                else
                {
                    Highlight(pin.transform.position, true);
                    var pinPos = new PinPos {pos = pin.transform.position, index = pin.pinIndex};
                    lastTrialCorrectPinPositions.Add(pinPos);
                }
            }

            if (sentenceMatch)
            {
                // Tweens are stopped before the pins are destroyed, so no pin tween is left
                // targeting a destroyed pin.
                GoKitLite.instance.stopAllTweens();
                for (int i = pins.Count - 1; i >= 0; i--) // show highlights for all the right pins
                {
                    var pin = pins[i];
                    Highlight(pin.transform.position, true);
                    Destroy(pin.gameObject);
                }

                pins.Clear();
                // Saved positions are dropped on success so the next sentence starts without pins.
                lastTrialCorrectPinPositions.Clear();
                UpdateTrialResult(true);

                ((SentenceItemBehaviour) itemBehaviour).SentenceFormed(correctState, true);
                trialBehaviour.EndTrial();
            }
            else
            {
                // A wrong answer still ends the trial, but the continue button is shown, so the
                // level waits in HideTrialItemsAfterDelay until the player presses it.
                UpdateTrialResult(false);
                ((SentenceItemBehaviour) itemBehaviour).SentenceFormed(correctState, false);
                trialBehaviour.EndTrial();
                continueFinishingButton.gameObject.SetActive(true);
                continueFinishingButton.interactable = true;
            }

            // Placement stays locked until GenerateTrial sets up the next trial.
            AllowAdjustPins = false;
        }


        /// <summary>
        /// Adds each line's space count, minus one for every line except the last, since that space
        /// is taken as the one used by word wrapping. A wrapped sentence with 3 spaces on line one
        /// and 2 on line two needs 2 + 2 = 4 pins.
        /// </summary>
        private static int CountPinsNeeded(TMP_Text text)
        {
            int pinSlots = 0;
            var info = text.textInfo;

            for (int i = 0; i < info.lineCount; i++)
            {
                var line = info.lineInfo[i];
                var spaceCount = line.spaceCount;
                if (i < info.lineCount - 1)
                    spaceCount--;


                pinSlots += spaceCount;
            }

            return pinSlots;
        }


        /// <summary>
        /// Adding the same pin twice leaves a single entry.
        /// </summary>
        public void AddUsedPin(Pin pin)
        {
            if (!pins.Contains(pin))
                pins.Add(pin);
        }


        /// <summary>
        /// Removing a pin that is not in the list does nothing.
        /// </summary>
        public void RemoveUsedPin(Pin pin)
        {
            pins.Remove(pin);
        }


        /// <summary>
        /// Rebuilds the sentence the player formed. Original spaces become '|' and wrap spaces at
        /// line ends become '\n'. Each pin turns a '|' back into a space or inserts a space after
        /// the character it sits on, and unpinned '|' are then dropped. For "One space!", a pin at
        /// 3 gives "One space!", no pin gives "Onespace!", and a pin at 1 gives "On espace!".
        /// </summary>
        private string GetFormedSentence()
        {
            var builder = new StringBuilder();
            var info = trialText.textInfo;
            // Uses the displayed text, which equals originalStr after GenerateTrial.
            builder.Append(trialText.text);
            builder.Replace(" ", "|"); // used instead later as it won't trim, can't use standard space char as it would get trimmed...
            if (info.lineCount > 1)
            {
                for (int i = 0; i < info.lineCount - 1; i++)
                {
                    var line = info.lineInfo[i];
                    // Only a line's last character is checked, so only a space left there by
                    // wrapping is marked; it counts as a gap without a pin, as in CountPinsNeeded.
                    var index = line.lastCharacterIndex;
                    char lastChar = builder[index];
                    if (lastChar == '|')
                        builder[index] = '\n'; // mark white space introduced by word wrap with new line char
                }
            }

            // Pins are walked from the highest index down so Insert only shifts characters already
            // handled; this relies on the Sort in ApplyPins.
            for (int i = pins.Count - 1; i >= 0; i--)
            {
                var pin = pins[i];
                if (builder[pin.pinIndex] == '|')
                    builder[pin.pinIndex] = ' ';
                else
                    builder.Insert(pin.pinIndex + 1, ' ');
            }

            builder.Replace("|", string.Empty);
            // Explicit line breaks also become spaces here, matching the comparison in ApplyPins.
            builder.Replace('\n', ' '); // remove new lines introduced by word wrap

            if (Game.IsDebugBuild)
            {
                Debug.Log("Segmented text: '" + builder + "'");
            }

            // Trim drops any space left at either end.
            return builder.ToString().Trim();
        }


        /// <summary>
        /// Reveals the real spaces in one of two ways: it animates the word spacing back to zero,
        /// or sets it at once and puffs smoke over each character. Both paths end with the continue
        /// button active.
        /// </summary>
        internal void ShowSmokePuffs()
        {
            if (showSpaceAnimation)
            {
                trialText.text = originalStr;
                StartCoroutine(ShowSpacesAnimRoutine());
            }
            else
            {
                trialText.wordSpacing = 0f;
                // Forces a layout at zero spacing so the character positions read below are the
                // unsqueezed ones.
                trialText.ForceMeshUpdate();

                var textInfo = trialText.textInfo;
                // show smoke puffs in path of previously shown highlights
                for (int i = 0; i < textInfo.lineCount; i++)
                {
                    var line = textInfo.lineInfo[i];
                    float ascender = line.ascender;
                    float descender = line.descender;

                    var textLeftEdge = trialText.transform.TransformPoint(
                        new Vector3(textInfo.characterInfo[line.firstCharacterIndex].bottomLeft.x, descender, 0));
                    var textRightEdge = trialText.transform.TransformPoint(
                        new Vector3(textInfo.characterInfo[line.lastCharacterIndex].topRight.x, ascender, 0));

                    // All puffs on a line share one height, halfway between the line's descender
                    // and ascender.
                    float yPos = (textLeftEdge.y + textRightEdge.y) * .5f;
                    for (int j = line.firstCharacterIndex; j <= line.lastCharacterIndex; j++)
                    {
                        var charInfo = textInfo.characterInfo[j];
                        var charPos = trialText.transform.TransformPoint(charInfo.bottomLeft);
                        var nextCharPos = trialText.transform.TransformPoint(charInfo.bottomRight);
                        var charCenter = (charPos + nextCharPos) * .5f;
                        charCenter.y = yPos;

                        SmokePuff(charCenter);
                    }
                }

                continueFinishingButton.gameObject.SetActive(true);
                continueFinishingButton.interactable = true;
            }
        }


        /// <summary>
        /// Waits 0.5 s, then eases the spacing from its squeezed value to zero over 0.75 s with
        /// SmoothStep. The final assignment makes the spacing end at exactly zero whatever the last
        /// frame's time step.
        /// </summary>
        private IEnumerator ShowSpacesAnimRoutine()
        {
            yield return new WaitForSeconds(0.5f);
            float noWordSpacing = trialText.wordSpacing;

            float t = 0f;
            while (t < 0.75f)
            {
                trialText.wordSpacing = Mathf.SmoothStep(noWordSpacing, 0f, t / 0.75f);
                t += Time.deltaTime;
                yield return null;
            }

            trialText.wordSpacing = 0f;
            continueFinishingButton.interactable = true;
            continueFinishingButton.gameObject.SetActive(true);
        }


        /// <summary>
        /// Emits two particles at the pin: one green or red for right or wrong, then a white one at
        /// a third of the system's start size on top of it.
        /// </summary>
        private void Highlight(Vector3 position, bool correct)
        {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = position;
            emitParams.startColor = correct ? Color.green : Color.red;
            highlightParticles.Emit(emitParams, 1);
            emitParams.startColor = Color.white;
            emitParams.startSize = highlightParticles.main.startSize.constant * .33f;
            highlightParticles.Emit(emitParams, 1);
        }


        private void SmokePuff(Vector3 position)
        {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = position;
            smokeParticles.Emit(emitParams, 1);
        }


        /// <summary>
        /// Maps a world point on the text to a pin slot. It finds the line whose extents contain
        /// the point, walks that line's characters to the first counted one whose center lies right
        /// of the point, and takes the character before it as the slot. The pin goes halfway
        /// between the right edge of the previous character and the left edge of that one, at the
        /// line's vertical middle.
        /// </summary>
        public bool HandlePinPosition(Vector3 worldPosition, int currentIndex, out int newPinIndex, out Vector3 pinPosition)
        {
            if (trialText.textInfo.characterCount > 0)
            {
                for (int i = 0; i < trialText.textInfo.lineCount; i++)
                {
                    var line = trialText.textInfo.lineInfo[i];
                    var lineMin = trialText.transform.TransformPoint(line.lineExtents.min);
                    var lineMax = trialText.transform.TransformPoint(line.lineExtents.max);

                    if (worldPosition.x < lineMin.x || worldPosition.x > lineMax.x || worldPosition.y < lineMin.y ||
                        worldPosition.y > lineMax.y)
                        continue;
                    var nextPosOffset = Vector3.zero;
                    var usedPosOffset = Vector3.zero;
                    int closestBlankIndex = -1;
                    for (int j = line.firstCharacterIndex; j <= line.lastCharacterIndex; j++)
                    {
                        var charInfo = trialText.textInfo.characterInfo[j];
                        // Spaces and other marks are skipped, and so are '.' and ',' when they are
                        // among the line's last two characters.
                        if (!char.IsLetterOrDigit(charInfo.character) &&
                            (charInfo.character != '.' && charInfo.character != ',' || j >= line.lastCharacterIndex - 1))
                            continue;
                        var charPos = trialText.transform.TransformPoint(charInfo.vertex_BL.position);
                        var nextCharPos = trialText.transform.TransformPoint(charInfo.vertex_BR.position);
                        var charCenter = (charPos + nextCharPos) * .5f;
                        // Each counted character left of the point may overwrite nextPosOffset, so
                        // it ends as the right edge of the last such character followed by a
                        // letter, digit or space.
                        if (worldPosition.x >= charCenter.x)
                        {
                            if (j < line.lastCharacterIndex)
                            {
                                var nextCharInfo = trialText.textInfo.characterInfo[j + 1];
                                if (char.IsLetterOrDigit(nextCharInfo.character)
                                    || char.IsWhiteSpace(nextCharInfo.character))
                                    nextPosOffset = nextCharPos;
                            }
                        }
                        else if (worldPosition.x <= charCenter.x)
                        {
                            if (char.IsLetterOrDigit(charInfo.character) || char.IsWhiteSpace(charInfo.character))
                            {
                                // A slot needs a preceding character on the same line and is not
                                // taken before the text's last character.
                                if (j > line.firstCharacterIndex && j < trialText.textInfo.characterCount - 1)
                                {
                                    var prevCharInfo = trialText.textInfo.characterInfo[j - 1];
                                    if (char.IsLetterOrDigit(prevCharInfo.character) ||
                                        prevCharInfo.character == ' ' ||
                                        prevCharInfo.character == '.' ||
                                        prevCharInfo.character == ',')
                                    {
                                        usedPosOffset = charPos;
                                        closestBlankIndex = j;
                                    }
                                }
                            }

                            // Stops at the first character right of the point, whether or not it
                            // gave a slot.
                            break;
                        }
                    }


                    // The slot index is the character before the one found. In squeezed "One
                    // space!", a point between 'e' and 's' finds 's' at 4, so the pin goes to
                    // index 3, the space. A slot held by another pin is refused, but currentIndex
                    // lets a pin keep its own slot.
                    if (closestBlankIndex >= 0 && !IndexReserved(currentIndex, closestBlankIndex - 1))
                    {
                        var pinPos = (nextPosOffset + usedPosOffset) * .5f;
                        pinPos.y = (lineMin.y + lineMax.y) * .5f;

                        newPinIndex = closestBlankIndex - 1;
                        pinPosition = pinPos;

                        return true;
                    }
                }
            }

            // Returns -1 and a zero position when the text is empty, the point lies outside every
            // line, or no free slot is found.
            newPinIndex = -1;
            pinPosition = Vector3.zero;
            return false;
        }


        /// <summary>
        /// True only when a pin other than the one at currentPinIndex already holds newPinIndex;
        /// passing -1 makes any occupied slot reserved.
        /// </summary>
        private bool IndexReserved(int currentPinIndex, int newPinIndex)
        {
            for (int i = 0; i < pins.Count; i++)
            {
                var pin = pins[i];
                int index = pin.pinIndex;
                if (index == newPinIndex)
                {
                    if (index == currentPinIndex)
                        return false;
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Ignores showCorrect and delay: it hides the apply button and blocks until
        /// ContinueFinishingTrial clears levelAnimPlaying.
        /// </summary>
        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            applyButton.gameObject.SetActive(false);
            levelAnimPlaying = true;

            while (levelAnimPlaying)
            {
                yield return null;
            }
        }


        /// <summary>
        /// Called from the continue button and from OnTrialEnding on cancel. Clearing
        /// levelAnimPlaying ends the wait in HideTrialItemsAfterDelay, and the canvas stays hidden
        /// until GenerateTrial shows it again.
        /// </summary>
        public void ContinueFinishingTrial()
        {
            continueFinishingButton.gameObject.SetActive(false);
            levelAnimPlaying = false;
            levelCanvas.gameObject.SetActive(false);
        }


        /// <summary>
        /// Picks where an automatic player should click. The first choice is any placed pin on a
        /// non-space index. Otherwise it is the first space in originalStr that has no pin and is
        /// not at a line end, given as a screen point between its neighbours. Returns false when
        /// placement is off or nothing is left.
        /// </summary>
        public bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos)
        {
            if (wordClickListener.enabled)
            {
                for (int i = 0; i < pins.Count; i++)
                {
                    var pin = pins[i];
                    if (originalStr[pin.pinIndex] != ' ')
                    {
                        clickable = pin.gameObject;
                        clickPos = guiCam.WorldToScreenPoint(pin.transform.position);
                        return true;
                    }
                }

                var info = trialText.textInfo;
                for (int i = 0; i < info.lineCount; i++)
                {
                    var line = info.lineInfo[i];
                    for (int j = line.firstCharacterIndex; j <= line.lastCharacterIndex; j++)
                    {
                        // Line-end spaces are skipped, since they are the wrap spaces that
                        // CountPinsNeeded gives no pin.
                        if (originalStr[j] != ' ' || j == line.lastCharacterIndex)
                            continue;
                        bool pinAlreadyThere = false;
                        for (int k = 0; k < pins.Count; k++)
                        {
                            var pin = pins[k];
                            if (pin.pinIndex == j)
                            {
                                pinAlreadyThere = true;
                                break;
                            }
                        }
                        if (pinAlreadyThere)
                            continue;
                        var lastCharInfo = trialText.textInfo.characterInfo[j - 1];
                        var nextCharInfo = trialText.textInfo.characterInfo[j + 1];
                        var lastCharPos = trialText.transform.TransformPoint(lastCharInfo.vertex_BR.position);
                        var nextCharPos = trialText.transform.TransformPoint(nextCharInfo.vertex_TL.position);
                        Debug.DrawLine(lastCharPos, nextCharPos, Color.red);
                        var spotWorldPos = (lastCharPos + nextCharPos) * .5f;
                        var spotPos = guiCam.WorldToScreenPoint(spotWorldPos);

                        clickable = trialText.gameObject;
                        clickPos = spotPos;
                        return true;
                    }
                }
            }

            clickPos = Vector3.zero;
            clickable = null;
            return false;
        }


        /// <summary>
        /// Creates the target object once. It then moves the target to the next robot click point
        /// while pins can be placed, and otherwise onto the apply button.
        /// </summary>
        public WispTarget GetWispTarget()
        {
            Debug.Log("GetWispTarget");
            if (wispTarget == null)
            {
                var wispGo = new GameObject("WispTarget");
                wispTarget = wispGo.AddComponent<WispTarget>();
            }

            if (wordClickListener.enabled && GetRobotClickPosition(out var robotPosGO, out var robotClickPos))
            {
                // The screen point from GetRobotClickPosition is turned back into world space with
                // the same GUI camera.
                wispTarget.transform.position = guiCam.ScreenToWorldPoint(robotClickPos);
            }
            else
            {
                wispTarget.transform.position = applyButton.transform.position;
            }

            return wispTarget;
        }
    }
}
