/*
 * A multi-step new player form runs through three states: name and gender, an optional content
 * language step, and player settings. Awake subscribes to Escape, starts on the first step and
 * then builds one language toggle per entry of the ContentLanguages resource. The language step
 * exists only when that resource loads. The create button moves the form forward, after a server
 * check of the research code when settings ask for it, and the last step calls the base
 * CreatePlayer. Escape walks back one step. UpdatePlayerData copies the fields into playerData or,
 * in language adjustment mode, changes only the current player's language.
 */
using System;
using QuateVia.avatar;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.ui.menus;
using QuateVia.user;
using QuateVia.playerselector;
using QuateVia.player;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.playercreation {
    public class NewPlayerForm : BasePlayerCreationForm
    {
        [Header("New Player Form")]
        [SerializeField]
        private GameObject nameAndGenderGroup;

        [SerializeField]
        private GameObject backButton;

        [Header("Player Settings")]
        [SerializeField]
        private GameObject playerSettingsGroup;

        [SerializeField]
        private PlayerSettingsMenu playerSettingsMenu;

        [Header("Content Languages")]
        [SerializeField]
        private GameObject contentLanguageGroup;

        [SerializeField]
        private RectTransform languageGroupContents;

        [SerializeField]
        private GameObject languageButtonPrefab;

        /// <summary>
        /// Set true only when LoadImmigrantContentLanguages finds the asset, and it adds the
        /// language step to the flow.
        /// </summary>
        private bool immigrantVersion;

        /// <summary>
        /// Holds the code read from the chosen button's name. While it is null or empty, the create
        /// button stays disabled on the language step.
        /// </summary>
        private string selectedContentLanguage;

        /// <summary>
        /// Found under contentLanguageGroup while loading and given to every language toggle, so at
        /// most one language is on at a time.
        /// </summary>
        private ToggleGroup languageToggleGroup;

        private FormState currentFormState;

        protected override void Awake()
        {
            // The base setup runs first so the inherited fields used by UpdateCreateButton are
            // ready when SwitchFormState refreshes the button.
            base.Awake();
            // This is removed again in OnDestroy, so the handler is not left on the static event
            // after the form is gone.
            GInput.OnEscapePressedEvent += OnEscPressed;
            SwitchFormState(FormState.NameAndGender);
            LoadImmigrantContentLanguages();
        }

		private void OnDestroy() {
			GInput.OnEscapePressedEvent -= OnEscPressed;
		}

        public override void UpdateCreateButton() {
            switch(currentFormState) {
                case FormState.NameAndGender:
                case FormState.PlayerSettings: {
                    // The first two steps need a valid name, plus research code text when the code
                    // group is visible. For example, a valid name with the code group shown and an
                    // empty field gives a disabled button.
                    createButton.interactable = nameOK && (!researchCodeGroup.activeSelf || researchCodeField.text.Length > 0);
                    break;
                }
                case FormState.SelectContentLanguage: {
                    // Adjust mode skips the name check because UpdatePlayerData then writes only
                    // the language, but a chosen language is still required.
                    createButton.interactable = (nameOK || AdjustImmigrantContentLanguage) && !string.IsNullOrEmpty(selectedContentLanguage);
                    break;
                }
            }
        }

        protected override void InitializeForm(Player player) {
            base.InitializeForm(player);
            
            if (researchCodeField != null) {
                researchCodeField.text = player.ResearchCode;
            }

            // The stored language is copied before the check so the create button rule sees it
            // even if no toggle matches.
            selectedContentLanguage = player.ImmigrantContentLanguage;
            if (immigrantVersion && !string.IsNullOrEmpty(selectedContentLanguage)) {
                // Clearing first means no toggle stays on when no button name matches the stored
                // code. Names are compared ignoring case, so a stored "FI" finds a button named
                // "fi".
                languageToggleGroup.SetAllTogglesOff();
                for (int i = languageGroupContents.childCount - 1; i >= 0; i--) {
                    GameObject buttonObj = languageGroupContents.GetChild(i).gameObject;
                    if(buttonObj.name.EqualsIgnoreCase(selectedContentLanguage)) {
                        buttonObj.GetComponent<Toggle>().isOn = true;
                        break;
                    }
                }
                // An existing player with a stored language reopens on the language step.
                SwitchFormState(FormState.SelectContentLanguage);
            } else if (AdjustImmigrantContentLanguage) {
                // Adjust mode opens on the language step even when nothing is stored.
                SwitchFormState(FormState.SelectContentLanguage);
            }
        }

        protected override void UpdatePlayerData()
        {
            // In adjust mode only the current player's language is written and the other fields
            // are ignored. With no current player, the full copy below runs instead.
            if (AdjustImmigrantContentLanguage && PlayerHandler.CurrentPlayer != null) {
                PlayerHandler.CurrentPlayer.ImmigrantContentLanguage = selectedContentLanguage;
                return;
            }

            playerData.playerName = playerNameField.text;
            playerData.gender = boyToggle.isOn ? Gender.boy : Gender.girl;
            playerData.excludedFromAnalysis = excludeFromAnalysisToggle.isOn;
            // The avatar gender is kept equal to the player's gender.
            playerData.avatarSettings.Gender = playerData.gender;
            if (researchCodeField != null) {
                playerData.ResearchCode = researchCodeField.text;
            }
            // The language is stored only when the language step exists, so forms without the
            // asset leave playerData's value untouched.
            if (immigrantVersion) {
                playerData.ImmigrantContentLanguage = selectedContentLanguage;
            }
            
            if (GameSettings.playerCreation.avatarModel == BaseAvatar.AvatarModelType.NewAvatar) {
                // The eye colour is picked uniformly from the list the map returns for eyes.
                List<ColorCardInfo> cardInfos = ColorsMap.Instance.GetColors(ColorUnlockType.Eyes, true) as List<ColorCardInfo>;
                playerData.avatarSettings.EyeColorPrefabID = cardInfos[UnityEngine.Random.Range(0, cardInfos.Count)].prefabID;
                
                // Integer Random.Range excludes its upper bound, so head and eyebrow indices fall
                // in 0 to 5 and ear indices in 0 to 4 before the casts.
                playerData.avatarSettings.HeadModel = (HeadModel)UnityEngine.Random.Range(0, 6);
                playerData.avatarSettings.EarsModel = (EarModel)UnityEngine.Random.Range(0, 5);
                playerData.avatarSettings.EyeBrowsModel = (EyeBrowModel)UnityEngine.Random.Range(0, 6);
                
                Debug.Log(playerData.avatarSettings);
            }
        }

        private void LoadImmigrantContentLanguages() {
            if(languageGroupContents != null) {
                // The old buttons are destroyed immediately rather than deferred, so childCount
                // and GetChild see only the new buttons when InitializeForm searches them.
                for(int i = languageGroupContents.childCount - 1; i >= 0; i--) {
                    DestroyImmediate(languageGroupContents.GetChild(i).gameObject);
                }
            }

            ContentLanguageAsset asset = Resources.Load<ContentLanguageAsset>("ContentLanguages");
            // Without the asset, immigrantVersion stays false and the flow has no language step.
            if (asset == null)
                return;
            languageToggleGroup = contentLanguageGroup.GetComponentInChildren<ToggleGroup>();
            Debug.Log(" - Found " + asset.languages.Length + " content languages.");
            foreach(ContentLanguage l in asset.languages) {
                GameObject button = Instantiate(languageButtonPrefab);
                button.transform.SetParent(languageGroupContents, false);
                // The button's name carries the language code that InitializeForm matches against
                // and that the listener reports.
                button.name = l.languageCode;
                ContentLanguageButton slider = button.GetComponent<ContentLanguageButton>();
                slider.icon.sprite = l.languageIcon;
                slider.nameText.text = l.languageName;
                slider.descriptionText.text = l.languageDescription;
                Toggle toggle = button.GetComponent<Toggle>();
                toggle.group = languageToggleGroup;
                // Only a toggle being switched on reports, so the group turning the previous one
                // off does not overwrite the selection.
                toggle.onValueChanged.AddListener(delegate(bool selected) {
                    if (selected) {
                        LanguageSelectionChanged(button.name);
                    }
                });
            }
            immigrantVersion = true;
        }

        public override void CreatePlayerButtonClicked() {
            // From the first step the research code may need a server check before moving on.
            // Later steps go straight on.
            if (currentFormState == FormState.NameAndGender) {
                ValidateResearchCodeAndProceed();
            }
            else {
                ProceedWithPlayerCreation();
            }
        }

        /// <summary>
        /// Without languages the path is name and gender, then settings, then creation. With
        /// languages it is name and gender, then language, then settings, then creation. In adjust
        /// mode the language step creates directly.
        /// </summary>
        private void ProceedWithPlayerCreation() {
            if (!immigrantVersion) {
                if (currentFormState == FormState.NameAndGender) {
                    SwitchFormState(FormState.PlayerSettings);
                }
                else {
                    CreatePlayer();
                }
            }
            else {
                if (currentFormState == FormState.NameAndGender) {
                    SwitchFormState(FormState.SelectContentLanguage);
                }
                else if (currentFormState == FormState.SelectContentLanguage && !AdjustImmigrantContentLanguage) {
                    SwitchFormState(FormState.PlayerSettings);
                }
                else {
                    CreatePlayer();
                }
            }
        }
        
        private void ValidateResearchCodeAndProceed() {
            // All five conditions must hold for the server check. Otherwise the form moves on at
            // once.
            if (GameSettings.playerCreation.askPlayerResearchCode
                && GameSettings.playerCreation.validatePlayerCode
                && researchCodeField != null
                && GameSettings.onlineSettings.useServers
                && !UserHandler.Instance.CurrentUser.isLocal) {
                // Input stays disabled while the server call runs and is enabled again when the
                // call returns.
                GInput.inputEnabled = false;

                ProgressDialogUI.ShowProgressDialog("Validating player code...", true, false);
                GameServer.Instance.QueueNetworkCall(()=>{
                    GameServer.Instance.ValidatePlayerCode(UserHandler.Instance.CurrentUser, researchCodeField.text,
                        result => {
                            ProgressDialogUI.CloseProgressDialog();
                            // Only an OK status moves the form on. Any other result shows an error
                            // and leaves the form on the first step, with input enabled again in
                            // both branches.
                            if (result == GraphoStatusCode.OK) {
                                GInput.inputEnabled = true;
                                ProceedWithPlayerCreation();
                            }
                            else {
                                Debug.LogWarning("Failed to validate research code " + result);
                                MenuManager.Instance.ShowErrorDialog("Error", Language.Get("invalidResearchCode", "Servers"), null);
                                GInput.inputEnabled = true;
                            }
                        });
                }, 10d);
            }
            else {
                ProceedWithPlayerCreation();
            }
        }

        /// <summary>
        /// Returning true marks the Escape press as handled. In the first step it returns false.
        /// </summary>
        private bool OnEscPressed() {
            if (currentFormState == FormState.SelectContentLanguage) {
                // In adjust mode BackToNameAndGender does nothing, so Escape is consumed without
                // leaving the language step.
                BackToNameAndGender();
                return true;
            }
            
            if (currentFormState == FormState.PlayerSettings) {
                // The settings menu gets the press first. If it handles it, the step stays.
                if (playerSettingsMenu.CheckESCPress()) return true;

                // Back goes to whichever step comes before settings in the current flow.
                if(!immigrantVersion)
                    BackToNameAndGender();
                else 
                    SwitchFormState(FormState.SelectContentLanguage);
                return true;
            }
            return false;
        }

        private void LanguageSelectionChanged(string lang) {
            if (Game.IsDebugBuild) {
                Debug.Log("Selected content language: " + lang);
            }
            selectedContentLanguage = lang;
            UpdateCreateButton();
        }

        /// <summary>
        /// Each switch ends by refreshing the create button, since its rule depends on the state.
        /// </summary>
        private void SwitchFormState(FormState newState) {
            currentFormState = newState;
            switch(currentFormState) {
                case FormState.NameAndGender: {
                    nameAndGenderGroup.SetActive(true);
                    contentLanguageGroup.SetActive(false);
                    playerSettingsGroup.SetActive(false);
                    exitButton.SetActive(true);
                    backButton.SetActive(false);
                    break;
                }
                case FormState.PlayerSettings: {
                    nameAndGenderGroup.SetActive(false);
                    contentLanguageGroup.SetActive(false);
                    playerSettingsGroup.SetActive(true);
                    exitButton.SetActive(false);
                    backButton.SetActive(true);
                    // The settings menu is initialised again with playerData each time this step
                    // is shown.
                    playerSettingsMenu.Initialize(playerData);
                    break;
                }
                case FormState.SelectContentLanguage: {
                    nameAndGenderGroup.SetActive(false);
                    contentLanguageGroup.SetActive(true);
                    playerSettingsGroup.SetActive(false);
                    // In adjust mode the language step is the whole flow, so exit is offered
                    // instead of back.
                    exitButton.SetActive(AdjustImmigrantContentLanguage);
                    backButton.SetActive(!AdjustImmigrantContentLanguage);
                    break;
                }
            }
            UpdateCreateButton();
        }

        public void BackToNameAndGender() {
            // In adjust mode the name step is never shown.
            if(!AdjustImmigrantContentLanguage)
                SwitchFormState(FormState.NameAndGender);
        }

        private enum FormState {
            NameAndGender,
            PlayerSettings,
            SelectContentLanguage
        }
    }
}
