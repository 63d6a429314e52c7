/*
 * Builds and runs a per-player settings panel. Awake fills the letter case, reading level, level
 * set and immigrant language dropdowns once, from game settings and assets loaded from Resources.
 * Initialize runs on every show: it chooses which sections and buttons are visible and moves each
 * control to the value stored for the player. Dropdown and toggle callbacks write the user's
 * choice back into the player's progress settings, and some also notify the active level selector,
 * the map guidance system or ManagerRef. Pass code changes go through an optional password check,
 * a PIN menu and a save to disk. For non-local users a queued server call follows, and on failure
 * the old code is restored.
 */
using System;
using UnityEngine;
using QuateVia.player;
using TMPro;
using QuateVia.ui.menus;
using QuateVia.ui;
using UnityEngine.UI;
using QuateVia.adventuremap;
using QuateVia.levelselector;
using Quatevia.levels;
using QuateVia;
using QuateVia.user;

using QuateVia.connection;

namespace QuateVia.ui.menus
{
/// <summary>
/// Works on one player at a time through CurrentPlayer. OnLeavingMenus clears it together with
/// ManagerRef, so the Switch* handlers, which check for a null player, do nothing after the menus
/// are left.
/// </summary>
public class PlayerSettingsMenu : BaseMenu {

    /// <summary>
    /// EmbeddedIntoScene hides the exit button, makes the level set dropdown editable and skips the
    /// password check. A pass code change in this mode is not saved or sent to the server.
    /// </summary>
    public enum PlayerSettingsMenuMode {
        NormalMenu,
        EmbeddedIntoScene
    }

    [Header("Player settings menu")]
    [SerializeField]
    private PlayerSettingsMenuMode menuMode;
    [SerializeField]
    private GameObject pinButton;
    [SerializeField]
    private GameObject setHousePassCodeButton;
    [SerializeField]
    private GameObject exitButton;
    public Toggle SyllableSettingsToggle;
    public Toggle AdventureMapToggle;
    [SerializeField]
    private Toggle showGuideArrowsToggle;


    [Header("Letter case settings")]
    public GameObject lettercaseSettings;
    [SerializeField]
    private TMP_Dropdown lettercaseDropdown;
    public Sprite lowercaseSprite;
    public Sprite uppercaseSprite;
    public Sprite autocaseSprite;

    [Header("Reading level settings")]
    [SerializeField]
    private TMP_Dropdown readingLevelDropdown;
    public GameObject readingLevelSettings;
    public Sprite readingLevelSpriteAuto;
    public Sprite readingLevelSpriteLetters;
    public Sprite readingLevelSpriteWords;
    public Sprite readingLevelSpriteFluency;
    public Sprite readingLevelSpriteAuditoryDuration;
    
    [Header("Level set settings")]
    [SerializeField]
    private TMP_Dropdown levelSetDropdown;
    [SerializeField]
    private GameObject levelSetSettings;
    /// <summary>
    /// Loaded in Awake only when level sets are in use, otherwise null. Initialize hides the level
    /// set section when it is null.
    /// </summary>
    private LevelSetAsset levelSets;
    

    [Header("Immigrant language settings")]
    [SerializeField]
    private TMP_Dropdown immigrantLangDropdown;
    [SerializeField]
    private GameObject immigrantLangSettings;
    /// <summary>
    /// Loaded only for the Pseudo_GAME id in NormalMenu mode, otherwise null. A null value hides
    /// the immigrant language section.
    /// </summary>
    private ContentLanguageAsset contentLanguages;

    public Player CurrentPlayer { get; set; }
    public PlayerManager ManagerRef { get; set; }

    /// <summary>
    /// False while Initialize assigns dropdown values, so the Switch* handlers that fire from those
    /// assignments return early and don't store the values being loaded. The toggle handlers don't
    /// check it.
    /// </summary>
    private bool isInitialized = false;

    /// <summary>
    /// Returns true as soon as any one feature would give the menu something to show. The checks
    /// are independent, so their order only decides which one returns. For example, a game with no
    /// PIN type and no other options still returns true for a player whose passCode is non-empty.
    /// </summary>
    public static bool HaveSettingsForPlayer(Player player) {
        if (QuateVia.game.GameSettings.playerCreation.PinSettingType != PINType.None) {
            return true;
        }
        if (LaunchConfig.Instance.gameID == GameID.Pseudo_GAME || LaunchConfig.Instance.gameID == GameID.Demo) {
            return true;
        }
        if (QuateVia.game.GameSettings.levelSelection.levelSelector == game.LevelSelectorType.ADVENTURE_MAP) {
            return true;
        }
        
        if (QuateVia.game.GameSettings.textSettings.showPlayerLetterCaseSetting &&
            QuateVia.game.GameSettings.textSettings.letterCase != adaptation.ItemCase.NONE) {
            return true;
        }
        if (QuateVia.game.GameSettings.generalSettings.ReadingLevelSettingsAvailable != null) {
            return true;
        }
        if (!string.IsNullOrEmpty(player.passCode)) {
            return true;
        }
        if (QuateVia.game.GameSettings.levelSelection.UseLevelSets) {
            return true;
        }
        return false;
    }

    // NOTE: If you change any of the selectable items of this menu, please be sure that HaveSettingsForPlayer handles the case correctly! 

    internal override void OnHideMenu()
    {
        base.OnHideMenu();

        // Only these two game ids ever show the adventure map toggle, so only they can need the
        // rebuild.
        if (LaunchConfig.Instance.gameID == GameID.Demo || LaunchConfig.Instance.gameID == GameID.Pseudo_GAME)
        {
            // This just recreates the map screen after changing adventure map game setting, hasn't nothing to do with actual ekapeli game screen
            if (UnityEngine.Object.FindObjectOfType<BaseLevelSelector>() != null &&
                adventureMapSettingWas != AdventureMapToggle.isOn &&
                AdventureMapToggle.gameObject.activeInHierarchy)
            {
                // Runs only when a level selector exists, the toggle differs from the value
                // captured in Initialize, and the toggle was visible. If the setting is unchanged,
                // the current screen is kept.
                BaseLevelSelector.StartLevelSelector();
            }
        }
    }

    private void Awake() {
        if (menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene) {
            this.exitButton.SetActive(false);
        }

        // The option order is fixed: index 0 is automatic, 1 is lowercase and 2 is uppercase.
        // UpdateLetterCaseSelection and SwitchLetterCase both depend on these indices.
        lettercaseDropdown.ClearOptions();
        var opts = lettercaseDropdown.options;
        opts.Add(new TMP_Dropdown.OptionData(Language.Get("settings_LetterCaseAutomatic"), autocaseSprite));
        opts.Add(new TMP_Dropdown.OptionData(Language.Get("settings_LetterCaseLowercase"), lowercaseSprite));
        opts.Add(new TMP_Dropdown.OptionData(Language.Get("settings_LetterCaseUppercase"), uppercaseSprite));
        
        // Options follow the order of ReadingLevelSettingsAvailable, so dropdown index i means
        // array element i in UpdateReadingLevelSelection and SwitchReadingLevel. With a null array
        // the dropdown stays empty.
        readingLevelDropdown.ClearOptions();
        if (QuateVia.game.GameSettings.generalSettings.ReadingLevelSettingsAvailable != null) {
            var opts2 = readingLevelDropdown.options;
            foreach (var readingLevelSetting in QuateVia.game.GameSettings.generalSettings.ReadingLevelSettingsAvailable) {
                opts2.Add(new TMP_Dropdown.OptionData(GetTextForReadingLevel(readingLevelSetting), GetSpriteForReadingLevel(readingLevelSetting)));
            }
        }

        // Dropdown index i matches levelSets.levelSets[i], with no extra leading entry, unlike the
        // immigrant language list.
        if (QuateVia.game.GameSettings.levelSelection.UseLevelSets) {
            levelSetDropdown.ClearOptions();
            levelSets = Resources.Load<LevelSetAsset>("LevelSets");
            if (levelSets != null) {
                var opts3 = levelSetDropdown.options;
                foreach (LevelSet levelSet in levelSets.levelSets) {
                    opts3.Add(new TMP_Dropdown.OptionData(levelSet.levelsName, levelSet.setIcon));
                }
            }
        } else {
            this.levelSets = null;
        }

        if (LaunchConfig.Instance.gameID == GameID.Pseudo_GAME && this.menuMode == PlayerSettingsMenuMode.NormalMenu) {
            immigrantLangDropdown.ClearOptions();
            contentLanguages = Resources.Load<ContentLanguageAsset>("ContentLanguages");
            if (contentLanguages != null) {
                var opts3 = immigrantLangDropdown.options;
                // This leading "none" entry shifts every language one index higher than its
                // position in contentLanguages.languages. UpdateImmigrantLanguageSelection adds
                // one and SwitchImmigrantContentLanguage subtracts one to match.
                opts3.Add(new TMP_Dropdown.OptionData(Language.Get("settings_NoImmigrantContentLangSet"), null));
                foreach (ContentLanguage lang in contentLanguages.languages) {
                    // The near-zero line height draws the smaller, faded, right-aligned code on
                    // the same row as the name. For example, code "en" shows as "(EN)".
                    string name = $"<line-height=0.001>{lang.languageName}\n<size=70%><align=right><alpha=#AA>({lang.languageCode.ToUpperInvariant()})</align></size></line-height>";
                    opts3.Add(new TMP_Dropdown.OptionData(name, lang.languageIcon));
                }
            }
        } else {
            this.contentLanguages = null;
        }
    }

    // Returns true if the esc press has already been handled (so that the menu underneath doesn't need to react)
    public bool CheckESCPress() {
        return HandleESCPress();
    }

    /// <summary>
    /// Closes at most one expanded dropdown per ESC press, checking letter case, reading level,
    /// immigrant language and level set in that order. Returns false when none is open, so the
    /// caller can handle ESC itself.
    /// </summary>
    internal override bool HandleESCPress() {
        // first, check if some dropdown menu is open, and close them...
        if (lettercaseDropdown.IsActive() && lettercaseDropdown.IsExpanded) {
            lettercaseDropdown.Hide();
            return true;
        }
        if (readingLevelDropdown.IsActive() && readingLevelDropdown.IsExpanded) {
            readingLevelDropdown.Hide();
            return true;
        }
        if (immigrantLangDropdown.IsActive() && immigrantLangDropdown.IsExpanded) {
            immigrantLangDropdown.Hide();
            return true;
        }
        if (levelSetDropdown.IsActive() && levelSetDropdown.IsExpanded) {
            levelSetDropdown.Hide();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null argument falls back to PlayerHandler.CurrentPlayer; OnShowMenu passes null after
    /// OnLeavingMenus. Progress is loaded if missing, because every section below reads
    /// CurrentPlayer.progress.
    /// </summary>
    public void Initialize(Player player) {
        // Reset first, so callbacks raised by the value assignments below are ignored until the
        // flag is set again at the end.
        isInitialized = false;

        this.CurrentPlayer = player;
        if (CurrentPlayer == null) {
            CurrentPlayer = PlayerHandler.CurrentPlayer;
        }

        if (CurrentPlayer.progress == null) {
            CurrentPlayer.LoadLocalPlayerProgress();
        }


        if (QuateVia.game.GameSettings.textSettings.showSyllableSetting) {
            this.SyllableSettingsToggle.gameObject.SetActive(true);
            // A player with no stored syllable setting sees it switched on.
            this.SyllableSettingsToggle.isOn = this.CurrentPlayer.progress.GetSetting<bool>(ProgressID.syllablesEnabledSetting, true);
        } else {
            this.SyllableSettingsToggle.gameObject.SetActive(false);
        }

        // Adventure map enabled setting
        AdventureMapToggle.gameObject.SetActive(false);
        if (LaunchConfig.Instance.gameID == GameID.Demo || LaunchConfig.Instance.gameID == GameID.Pseudo_GAME)
        {
            if (CurrentPlayer.progress != null && CurrentPlayer.progress.Contains(ProgressID.mapScreenProgress))
            {
                AdventureMapToggle.gameObject.SetActive(true);
                bool defaultValue = false;
                if (CurrentPlayer.progress == null || !CurrentPlayer.progress.Contains(ProgressID.mapScreenProgress))
                {
                    defaultValue = true;
                }
                AdventureMapToggle.isOn = CurrentPlayer.progress.GetSetting<bool>(ProgressID.adventureMapEnabledSetting, defaultValue);

                // Initial value must be set to progress
                CurrentPlayer.progress.SetSetting(ProgressID.adventureMapEnabledSetting, (object)AdventureMapToggle.isOn);

                // Captured so that OnHideMenu can tell whether the toggle changed during this
                // visit.
                adventureMapSettingWas = AdventureMapToggle.isOn;
            }
        }

        bool show_GuideArrowsToggle =
            LaunchConfig.Instance.gameID == GameID.Demo ||
            LaunchConfig.Instance.gameID == GameID.Pseudo_GAME ||
            QuateVia.game.GameSettings.levelSelection.levelSelector == game.LevelSelectorType.ADVENTURE_MAP
            ;

        if (show_GuideArrowsToggle)
        {
            // Defaults to true when the player has no stored value.
            this.showGuideArrowsToggle.isOn = this.CurrentPlayer.progress.GetSetting(ProgressID.showAdventureMapGuideArrowsSetting, true);
        }
        this.showGuideArrowsToggle.gameObject.SetActive(false);

        // Uses the same condition as HaveSettingsForPlayer, so the section is visible exactly when
        // that check counts it.
        if (!QuateVia.game.GameSettings.textSettings.showPlayerLetterCaseSetting || QuateVia.game.GameSettings.textSettings.letterCase == adaptation.ItemCase.NONE) {
            lettercaseSettings.SetActive(false);
        } else {
            lettercaseSettings.SetActive(true);

            // A NONE or unlisted case from progress selects index 0, the automatic entry.
            adaptation.ItemCase letterCaseSetting = CurrentPlayer.progress.GetLetterCase();
            UpdateLetterCaseSelection(letterCaseSetting);
            // Updates the shown caption to the newly assigned value.
            lettercaseDropdown.RefreshShownValue();
        }

        if (QuateVia.game.GameSettings.generalSettings.ReadingLevelSettingsAvailable == null) {
            readingLevelSettings.SetActive(false);
        } else {
            readingLevelSettings.SetActive(true);

            ReadingLevelSetting setting = CurrentPlayer.progress.GetReadingLevelSetting();
            UpdateReadingLevelSelection(setting);
            readingLevelDropdown.RefreshShownValue();
        }

        if (levelSets == null) {
            levelSetSettings.SetActive(false);
        } else {
            levelSetSettings.SetActive(true);
            UpdateLevelSetSelection(CurrentPlayer.progress.GetSetting<string>(ProgressID.LevelSetName));
            levelSetDropdown.RefreshShownValue();
            // Editable only in embedded mode or with cheats on. The check below overrides this, so
            // the dropdown is never editable while a level selector is the current module.
            levelSetDropdown.interactable = this.menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene || Ekapeli.CheatsEnabled;

            GameModule gm = GameModule.FindModule();
            if (gm != null && gm is BaseLevelSelector) {
                levelSetDropdown.interactable = false;
            }
        }

        if (contentLanguages == null) {
            immigrantLangSettings.SetActive(false);
        } else {
            immigrantLangSettings.SetActive(true);
            UpdateImmigrantLanguageSelection(CurrentPlayer.ImmigrantContentLanguage);
            immigrantLangDropdown.RefreshShownValue();
            GameModule gm = GameModule.FindModule();
            // Locked while a level selector is the current module, because a change rebuilds its
            // level list.
            immigrantLangDropdown.interactable = !(gm != null && gm is BaseLevelSelector);
        }

        // Each button shows for the game's matching PIN type. A player who already has a pass code
        // also gets the button for that code's type. For example, a HousePassCode game with a
        // player holding a Default PIN shows both buttons.
        this.pinButton.SetActive(QuateVia.game.GameSettings.playerCreation.PinSettingType == PINType.Default);
        this.setHousePassCodeButton.SetActive(QuateVia.game.GameSettings.playerCreation.PinSettingType == PINType.HousePassCode);
        if (!string.IsNullOrEmpty(CurrentPlayer.passCode)) {
            PINType pinType = PINBaseMenu.GetPINTypeForPassCode(CurrentPlayer.passCode);
            if (pinType == PINType.Default && !this.pinButton.activeSelf) {
                this.pinButton.SetActive(true);
            } else if (pinType == PINType.HousePassCode && !this.setHousePassCodeButton.activeSelf) {
                this.setHousePassCodeButton.SetActive(true);
            }
        }

        isInitialized = true;
    }

    internal override void OnShowMenu()
    {
        base.OnShowMenu();

        // Re-initialized on every show, so the controls reflect progress changes made since the
        // last visit.
        Initialize(CurrentPlayer);
    }


    internal override void OnLeavingMenus() {
        base.OnLeavingMenus();

        CurrentPlayer = null;
        this.ManagerRef = null;
    }

    /// <summary>
    /// Unknown values log an error and give a null sprite, so the option appears without an icon.
    /// </summary>
    Sprite GetSpriteForReadingLevel(ReadingLevelSetting readingLevelSetting) {
        switch (readingLevelSetting) {
            case ReadingLevelSetting.Automatic:
                return readingLevelSpriteAuto;
            case ReadingLevelSetting.Fluency:
                return readingLevelSpriteFluency;
            case ReadingLevelSetting.Letters:
                return readingLevelSpriteLetters;
            case ReadingLevelSetting.Words:
                return readingLevelSpriteWords;
            case ReadingLevelSetting.AuditoryDuration:
                return readingLevelSpriteAuditoryDuration;
        }
        Debug.LogError("Unknown reading level setting: " + readingLevelSetting);
        return null;
    }
    /// <summary>
    /// Unknown values log an error and return red placeholder text instead of throwing.
    /// </summary>
    static string GetTextForReadingLevel(ReadingLevelSetting readingLevelSetting) {
        switch (readingLevelSetting) {
            case ReadingLevelSetting.Automatic:
                return Language.Get("settings_ReadingLevelAutomatic");
            case ReadingLevelSetting.Fluency:
                return Language.Get("settings_ReadingLevelFluency");
            case ReadingLevelSetting.Letters:
                return Language.Get("settings_ReadingLevelLetters");
            case ReadingLevelSetting.Words:
                return Language.Get("settings_ReadingLevelWords");
            case ReadingLevelSetting.AuditoryDuration:
                return Language.Get("settings_ReadingLevelAuditoryDuration");
        }
        Debug.LogError("Unknown reading level setting: " + readingLevelSetting);
        return "<color=red>UNKNOWN</color>";
    }

    
    /// <summary>
    /// Maps a case value to the fixed indices set up in Awake. NONE and any unlisted value select
    /// the automatic entry.
    /// </summary>
    private void UpdateLetterCaseSelection(adaptation.ItemCase letterCaseSetting) {
        switch (letterCaseSetting) {
            case adaptation.ItemCase.NONE:
            case adaptation.ItemCase.AUTO:
            default:
                lettercaseDropdown.value = 0;
                break;
            case adaptation.ItemCase.LOWER:
                lettercaseDropdown.value = 1;
                break;
            case adaptation.ItemCase.UPPER:
                lettercaseDropdown.value = 2;
                break;
        }
    }
    /// <summary>
    /// Scans the whole array. If the setting isn't listed, the dropdown keeps its previous value;
    /// if it is listed twice, the last index wins.
    /// </summary>
    private void UpdateReadingLevelSelection(ReadingLevelSetting setting) {
        for (int i = 0; i < QuateVia.game.GameSettings.generalSettings.ReadingLevelSettingsAvailable.Length; i++) {
            if (QuateVia.game.GameSettings.generalSettings.ReadingLevelSettingsAvailable[i] == setting) {
                readingLevelDropdown.value = i;
            }
        }
    }

    /// <summary>
    /// An empty code selects the "none" entry. Codes match case-insensitively; a match at
    /// languages[2] sets value 3. With no match the previous value stays.
    /// </summary>
    private void UpdateImmigrantLanguageSelection(string currentLang) {
        if (string.IsNullOrEmpty(currentLang)) {
            immigrantLangDropdown.value = 0;
            return;
        }
        for (int i = 0; i < contentLanguages.languages.Length; i++) {
            ContentLanguage lang = contentLanguages.languages[i];
            if (lang.languageCode.EqualsIgnoreCase(currentLang)) {
                immigrantLangDropdown.value = i+1; // first item is "None" (so off by one)
            }
        }
    }
    /// <summary>
    /// Matches the stored name case-insensitively against each set's levelsFile name, with no
    /// offset. An empty name selects the first set, index 0.
    /// </summary>
    private void UpdateLevelSetSelection(string currentSet) {
        if (string.IsNullOrEmpty(currentSet)) {
            levelSetDropdown.value = 0;
            return;
        }
        for (int i = 0; i < this.levelSets.levelSets.Length; i++) {
            LevelSet levelSet = levelSets.levelSets[i];
            if (levelSet.levelsFile.name.EqualsIgnoreCase(currentSet)) {
                levelSetDropdown.value = i; 
            }
        }
    }


    /// <summary>
    /// Index 0 and any unexpected value store AUTO, 1 stores LOWER and 2 stores UPPER, matching the
    /// option order set up in Awake.
    /// </summary>
    public void SwitchLetterCase(int value) {
        if (!isInitialized || CurrentPlayer == null) return;

        adaptation.ItemCase setting = CurrentPlayer.progress.GetLetterCase();
        switch (value) {
            case 0:
            default:
                setting = adaptation.ItemCase.AUTO;
                break;
            case 1:
                setting = adaptation.ItemCase.LOWER;
                break;
            case 2:
                setting = adaptation.ItemCase.UPPER;
                break;
        }
        CurrentPlayer.progress.SetSetting(ProgressID.letterCase, setting);
    }

    /// <summary>
    /// An index outside ReadingLevelSettingsAvailable logs an error and stores Automatic. An active
    /// level selector then rebuilds its upcoming levels so the new level applies.
    /// </summary>
    public void SwitchReadingLevel(int value) {
        if (!isInitialized || CurrentPlayer == null) return;

        ReadingLevelSetting setting = ReadingLevelSetting.Automatic;
        try {
            setting = QuateVia.game.GameSettings.generalSettings.ReadingLevelSettingsAvailable[value];
        } catch (System.Exception e) {
            Debug.LogError("Something wrong with reading level; game settings and dropdown list not in sync? " + e);
            setting = ReadingLevelSetting.Automatic;
        }
        CurrentPlayer.progress.SetSetting(ProgressID.readingLevelSetting, setting);
        GameModule gm = GameModule.FindModule();
        if (gm != null && gm is BaseLevelSelector) {
            ((BaseLevelSelector) gm).RecreateNextPlayLevels();
        }
    }

    /// <summary>
    /// Stores the levelsFile name of the chosen set, so dropdown index 1 stores
    /// levelSets[1].levelsFile.name. A negative index or a failed lookup stores null.
    /// </summary>
    public void SwitchLevelSet(int value) {
        if (!isInitialized || CurrentPlayer == null) return;

        string setName = null;
        if (value >= 0) {
            try {
                setName = levelSets.levelSets[value].levelsFile.name;
            } catch (Exception e) {
                Debug.LogError("Could not set level set: " + setName + ", " + e);
            }
        }
        CurrentPlayer.progress.SetSetting(ProgressID.LevelSetName, setName);
    }
    
    /// <summary>
    /// Value 0, the "none" entry, leaves isoCode null. Value 3 takes languages[2].languageCode. A
    /// failed lookup also leaves null.
    /// </summary>
    public void SwitchImmigrantContentLanguage(int value) {
        if (!isInitialized || CurrentPlayer == null) return;

        string isoCode = null;
        if (value > 0) { // we are off by one as the first item is "None"
            try {
                isoCode = contentLanguages.languages[value-1].languageCode;
            } catch (Exception e) {
                Debug.LogError("Couldn't set immigrant content language: " + isoCode +", " + e);
            }
        }
        
        if (this.menuMode == PlayerSettingsMenuMode.NormalMenu) {
            // when you do this in normal game, rebuild the level list
            CurrentPlayer.progress.SetSetting(ProgressID.LevelSelectorShouldResetLevels, true);
            CurrentPlayer.ImmigrantContentLanguage = isoCode; // set in-memory value, too
            CurrentPlayer.progressOverview.SetString("immigrantContentLang", isoCode); // set to file
            CurrentPlayer.SaveLocalData();
            if (ManagerRef != null) {
                // Lets the owning manager react to the change for this player.
                ManagerRef.ImmigrantLanguageChanged(CurrentPlayer);
            }
        } else {
            // when you do this in webapp, don't reset learning path, and don't verify server password, just set the value
            CurrentPlayer.ImmigrantContentLanguage = isoCode;
        }
    }

    /// <summary>
    /// Not guarded by isInitialized, so assigning isOn in Initialize can also land here and store
    /// the same value again.
    /// </summary>
    public void SyllableSettingToggled(bool value) {
        CurrentPlayer.progress.SetSetting(ProgressID.syllablesEnabledSetting, value);
    }

    /// <summary>
    /// Set in Initialize and compared in OnHideMenu. It stays false when the adventure map toggle
    /// was not shown.
    /// </summary>
    bool adventureMapSettingWas = false;
    public void AdventureMapSettingToggled(bool value)
    {
        CurrentPlayer.progress.SetSetting(ProgressID.adventureMapEnabledSetting, value);
    }

    public void ShowGuideArrowsSettingToggled(bool value)
    {
        CurrentPlayer.progress.SetSetting(ProgressID.showAdventureMapGuideArrowsSetting, value);

        // The setting is stored even when no guidance system exists; a live one is updated
        // immediately.
        if (MapGuidanceSystem.HasInstance)
        {
            MapGuidanceSystem.Instance.OnGuideArrowsToggled(value);
        }
    }

    /// <summary>
    /// The house pass code and the player PIN share one setter and differ only in the PIN type,
    /// which selects the menu prefab.
    /// </summary>
    public void SetHousePassCode()
    {
        SetPassCode(PerformSetPlayerPIN, PINType.HousePassCode);
    }

    public void SetPlayerPIN() {
        SetPassCode(PerformSetPlayerPIN, PINType.Default);
    }

    /// <summary>
    /// The password check is skipped for local users, in embedded mode, or when the active player
    /// already has a pass code. Otherwise the setter runs only after a correct password; any other
    /// result does nothing.
    /// </summary>
    private void SetPassCode(Action<Player, PINType> passCodeSetter, PINType pinType) {
        if (CurrentPlayer == null) {
            return;
        }
        if (UserHandler.Instance.CurrentUser.isLocal || this.menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene || (PlayerHandler.CurrentPlayer != null && !string.IsNullOrEmpty(PlayerHandler.CurrentPlayer.passCode))) {
            passCodeSetter(CurrentPlayer, pinType);
        } else {
            PasswordChecker.PasswordCheck((pwResult) => {
                if (pwResult == PasswordChecker.PasswordResult.CorrectPassword) {
                    passCodeSetter(CurrentPlayer, pinType);
                }
            });
        }
    }
	
    private void PerformSetPlayerPIN(Player player, PINType pinType)
    {
        // Kept both to skip an unchanged code and to restore the code if the server rejects it.
        string previousCode = player.passCode;

        string prefabName = PINBaseMenu.GetMenuPrefabForPINType(pinType);
        MenuManager.Instance.SwitchMenu(prefabName, (go) =>
        {
            PINBaseMenu pinMenu = go.GetComponent<PINBaseMenu>();
            pinMenu.Init(CurrentPlayer.createdTimeStamp.Ticks, Language.Get("choosePIN"));
            pinMenu.dialogPurpose = PINBaseMenu.DialogPurpose.SetPassCode;
            pinMenu.PassCodeToVerify = player.passCode;
            pinMenu.codeAppliedListener = (code) =>
            {
                // A null code changes nothing.
                if (code != null)
                {
                    if (code == previousCode)
                    {
                        if (Game.IsDebugBuild)
                        {
                            Debug.Log("Pass code was the same, skipping update..");
                        }
                        return;
                    }
                    // An empty code clears the pass code to null instead of storing an empty
                    // string.
                    if (code.Length > 0)
                    {
                        player.passCode = code;
                    }
                    else
                    {
                        player.passCode = null;
                    }
                    if (this.menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene)
                    {
                        print("Pass code was updated.");
                    }
                    else
                    {
                        // The code is saved locally before the server call. On failure the error
                        // dialog shows and previousCode is restored and saved again.
                        PlayerHandler.SavePlayerToDisk(player);
                        if (!UserHandler.Instance.CurrentUser.isLocal)
                        {
                            ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);

                            GameServer.Instance.QueueNetworkCall(() =>
                            {
                                GameServer.Instance.SetPlayerPIN(UserHandler.Instance.CurrentUser, player.playerID, player.passCode, (result =>
                                {
                                    if (result != GraphoStatusCode.SUCCESS)
                                    {
                                        MenuManager.Instance.ShowErrorDialog(Language.Get("setPINErrorTitle"),
                                                                             Language.Get("setPINError"),
                                                                             null);
                                        player.passCode = previousCode;
                                        PlayerHandler.SavePlayerToDisk(player);
                                    }
                                    else
                                    {
                                        UnityEngine.Debug.Log("Player pin changed on the server!");
                                    }

                                    // Closed on both success and failure, so the progress dialog
                                    // opened above never stays on screen after the call.
                                    ProgressDialogUI.CloseProgressDialog();
                                }));
                            }, 10);
                        }
                    }
                }
            };
        });
    }
    
}
}
