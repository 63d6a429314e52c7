/*
 * Lets the user pick one level from the game's level streams and hands it to a caller-assigned
 * OnLevelSelected delegate. Start builds one button per stream and a filter dropdown. Choosing a
 * stream or a filter calls ShowStreamLevels, which copies the stream, applies the filter and
 * reuses or creates level toggles under a ToggleGroup. Toggle changes go to LevelSelected, which
 * tracks the chosen level and enables the apply button only while one is selected.
 * LevelSelectionConfirmed passes the choice on and returns to the previous menu.
 */
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class LevelPickerMenu : BaseMenu
    {
        [Header("LevelPickerMenu")]
        [SerializeField]
        private GameObject streamButtonModel;

        [SerializeField]
        private Transform streamButtonsHolder;

        [SerializeField]
        private GameObject levelButtonModel;

        [SerializeField]
        private Transform levelButtonsHolder;

        [SerializeField]
        private ToggleGroup levelSelectionGroup;

        [SerializeField]
        private Button applyButton;

        [SerializeField]
        private TMP_Dropdown levelFilterDropdown;

        [Space]
        [SerializeField]
        private Color assessmentColor = Color.white;

        [Space]
        [SerializeField]
        private LevelIconCollection levelIcons;
        [SerializeField]
        private Sprite missingLevelIconSprite;
        [SerializeField]
        private Sprite demoLevelIconSprite;

        private GameLevel selectedLevel;
        private Button selectedStreamButton;
        private Color defaultStreamButtonColor;
        private Color defaultLevelButtonColor;

        /// <summary>
        /// -1 means no stream is shown yet, so the first ShowStreamLevels(0) is not skipped by the
        /// same-index check.
        /// </summary>
        private int selectedStreamIndex = -1;
        private List<GameLevelStream> streams;

        private LevelFilter levelFilter;

        public delegate void LevelDelegate(GameLevel level);

        public LevelDelegate OnLevelSelected;

        private void Start()
        {
            streams = GameLevels.Instance.GetStreamsReference();
            for (int streamIndex = 0; streamIndex < streams.Count; streamIndex++)
            {
                CreateStreamButton(streamIndex);
            }
            // The model is hidden only after the loop, so clones made from it start active.
            streamButtonModel.SetActive(false);

            // Both colours must be read before ShowStreamLevels(0), which applies
            // defaultLevelButtonColor to every shown toggle.
            defaultStreamButtonColor = streamButtonModel.GetComponent<Image>().color;
            defaultLevelButtonColor = levelButtonModel.GetComponent<Image>().color;

            //set apply button uninteractable while we have no selection
            applyButton.interactable = false;

            ShowStreamLevels(0);

            // Options are added in LevelFilter order because LevelFilterChanged casts the dropdown
            // index straight to that enum: 0 is all levels, 1 is assessments only.
            var filterValues = new List<string>();
            filterValues.Add(Language.Get("levelPicker_filterAllLevels"));
            filterValues.Add(Language.Get("levelPicker_filterAssessmentLevels"));
            levelFilterDropdown.AddOptions(filterValues);
            levelFilterDropdown.onValueChanged.AddListener(LevelFilterChanged);
        }

        /// <summary>
        /// Clears the previous selection on each show. A toggle that was on reports false to
        /// LevelSelected, which clears selectedLevel and disables the apply button.
        /// </summary>
        internal override void OnShowMenu()
        {
            //reset selection
            levelSelectionGroup.SetAllTogglesOff();
        }

        public void LevelSelectionConfirmed()
        {
            if (OnLevelSelected != null)
            {
                // selectedLevel is passed as it is; the apply button is only interactable while it
                // is non-null.
                OnLevelSelected(selectedLevel);
            }

            BackToPreviousMenu();
        }

        private void ShowStreamLevels(int streamIndex, bool forceRefresh = false)
        {
            // Clicking the current stream again does nothing unless forceRefresh is set, as it is
            // when the filter changes.
            if (!forceRefresh && streamIndex == selectedStreamIndex)
            {
                return;
            }

            //important to reset ToggleGroup while manipulating children. Otherwise we'll get errors
            levelSelectionGroup.SetAllTogglesOff();

            // Buttons are filled from CopyStream's result after ApplyLevelFilter has removed
            // entries from it.
            var stream = GameLevels.Instance.CopyStream(streams[streamIndex], true);

            ApplyLevelFilter(ref stream);

            //populate the stream levels
            int levelCount = stream.streamLevels.Count;

            //make sure we have enough buttons, create new ones if needed
            while (levelButtonsHolder.childCount - 1 < stream.streamLevels.Count)
            {
				// Child 0 of the holder is not used as a level button, so childCount - 1 buttons
				// exist. With 3 levels and 2 children, two more buttons are created.
				Instantiate(levelButtonModel, levelButtonsHolder);
            }

            //hide all, then show correct amount
            for (int i = 1; i < levelButtonsHolder.childCount; i++)
            {
                // Buttons 1 to levelCount are shown and the rest hidden. This also activates
                // clones made while the model was inactive from an earlier call.
                levelButtonsHolder.GetChild(i).gameObject.SetActive(i < levelCount + 1);
            }

            //set correct texts and show right count of the buttons
            for (int i = 0; i < levelCount; i++)
            {
                var levelButton = levelButtonsHolder.GetChild(i + 1).gameObject;
                var level = stream.streamLevels[i];

                //text
                levelButton.transform.Find("Text").GetComponent<TMP_Text>().text = level.VisibleName;

                //support level text
                levelButton.transform.Find("SupportLevel").gameObject.SetActive(level.IsSupportLevel);

                //is it a demo-level that should not be selected?
                bool isDemo = level.settings != null && level.analysisSettings.levelIntention == LevelIntention.DEMO;
                bool isAssessment = level.settings != null && level.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL;

                //set picture
                levelButton.transform.Find("LevelIcon").GetComponent<Image>().sprite = level.GetLevelPicture(levelIcons, missingLevelIconSprite, demoLevelIconSprite);
                //the Toggle component
                var toggle = levelButton.GetComponent<Toggle>();
                toggle.isOn = false;
                // Demo levels are listed but cannot be toggled, so they never become the
                // selection.
                toggle.interactable = !isDemo;

                GameLevel level1 = level;
                // Buttons are reused across calls, so old listeners are removed; otherwise a
                // toggle would also report the level it showed before.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(selected => LevelSelected(selected, level1));

                toggle.image.color = isAssessment ? assessmentColor : defaultLevelButtonColor;

                //tooltip
                var tooltip = levelButton.GetComponentInChildren<TouchTooltipTrigger>();
                if (tooltip != null)
                {
                    tooltip.tooltipText = level.description;
                }
            }
            levelButtonModel.SetActive(false);

            //set correct selected stream button color
            if (selectedStreamButton != null)
            {
                // The previously highlighted stream button gets its default colour back before the
                // new one is set to white.
                selectedStreamButton.image.color = defaultStreamButtonColor;
            }

            // Stream buttons also start at child 1 of their holder, in the order
            // CreateStreamButton added them in Start.
            var streamButton = streamButtonsHolder.GetChild(streamIndex + 1).GetComponent<Button>();
            selectedStreamIndex = streamIndex;
            selectedStreamButton = streamButton;
            selectedStreamButton.image.color = Color.white;
        }

        private enum LevelFilter
        {
            /// <summary>
            /// Show all levels.
            /// </summary>
            AllLevels = 0,
            /// <summary>
            /// Show only levels that are intended to be used as assessments.
            /// </summary>
            AssessmentsOnly = 1
        }

        private void ApplyLevelFilter(ref GameLevelStream stream)
        {
            switch (levelFilter)
            {
                case LevelFilter.AllLevels:
                    //Don't filter anything
                    break;
                // Iterating from the end keeps RemoveAt from shifting entries not yet checked.
                // With [A, B, C], removing B at index 1 leaves A at index 0 for the next step.
                case LevelFilter.AssessmentsOnly:
                    //Remove all levels that don't have assessment flag
                    for (int i = stream.streamLevels.Count - 1; i >= 0; i--)
                    {
                        var level = stream.streamLevels[i];
                        if (level.settings == null || level.analysisSettings.levelIntention != LevelIntention.ASSESSMENT_LEVEL)
                        {
                            stream.streamLevels.RemoveAt(i);
                        }
                    }
                    break;
            }
        }

        private void LevelFilterChanged(int filter)
        {
            var oldFilter = levelFilter;
            levelFilter = (LevelFilter)filter;
            // Only a real change redraws. forceRefresh is needed because the stream index is
            // unchanged.
            if (oldFilter != levelFilter)
            {
                ShowStreamLevels(selectedStreamIndex, true);
            }
        }


        //called when any "level"-button is selected/unselected
        private void LevelSelected(bool selected, GameLevel level)
        {
            if (selected)
            {
                selectedLevel = level;
            }
            else
            {
                selectedLevel = null;
            }

            //make apply button only interactable when we have a selected level
            applyButton.interactable = (selectedLevel != null);
        }

        private void CreateStreamButton(int streamIndex)
        {
            GameObject streamButton = Instantiate(streamButtonModel, streamButtonsHolder);
            streamButton.GetComponentInChildren<TMP_Text>().text = streams[streamIndex].streamName;
            var buttonComponent = streamButton.GetComponent<Button>();
            // The lambda captures this call's streamIndex parameter, so each stream button keeps
            // its own index.
            buttonComponent.onClick.AddListener(() => ShowStreamLevels(streamIndex));
        }
    }
}
