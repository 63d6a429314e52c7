using System.Collections.Generic;
using QuateVia.avatar.customization;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playercreation {
    /// <summary>
    /// Base of the player creation form (the module of the player creation scene): the name,
    /// gender and research code of a new player, checked as they are typed, with the create button
    /// enabled only for an acceptable name. CreatePlayer hands the filled player on to the avatar
    /// customization scene (SceneName.PLAYER_CREATION), which registers it with the groups chosen
    /// in SelectedGroupsForNewPlayer. In AdjustImmigrantContentLanguage mode the form edits the
    /// content language of an existing player (newPlayer) instead, saves it and goes on to the
    /// level selector.
    /// </summary>
    public abstract class BasePlayerCreationForm : GameModule {
        /// <summary>
        /// The player being created, kept across the avatar customization scene (and restored
        /// into the form when coming back from there); the player to adjust in adjust mode.
        /// </summary>
        public static Player newPlayer;

        /// <summary>
        /// Groups (besides the default group) the new player is added to.
        /// </summary>
        public static List<long> SelectedGroupsForNewPlayer = new List<long>();

        /// <summary>
        /// Set when the form only asks the content language of the player in newPlayer.
        /// </summary>
        public static bool AdjustImmigrantContentLanguage;

        [Header("Player Creation Form")]
        public TMP_InputField playerNameField;
        public TMP_InputField researchCodeField;
        public GameObject researchCodeGroup;
        public Toggle boyToggle;
        public Toggle girlToggle;
        public Toggle excludeFromAnalysisToggle;
        public Button createButton;
        public GameObject exitButton;

        /// <summary>
        /// The player the form fills.
        /// </summary>
        protected Player playerData;

        /// <summary>
        /// Whether the name typed is acceptable (not empty once cleaned, not too long).
        /// </summary>
        protected bool nameOK;

        /// <summary>
        /// The player the form fills (for the robots and tests).
        /// </summary>
        public Player PlayerData {
            get { return playerData; }
        }

        protected virtual void Awake() {
            playerNameField.characterLimit = Player.MAX_NAME_LENGTH;
            playerNameField.onValueChanged.AddListener(PlayerNameChanged);
            researchCodeField.onValueChanged.AddListener(delegate { UpdateCreateButton(); });
            researchCodeGroup.SetActive(QuateVia.game.GameSettings.playerCreation.askPlayerResearchCode);

            // Coming back from the avatar customization (or adjusting a player) the player is
            // kept; otherwise a new local player is started.
            if (newPlayer != null) {
                playerData = newPlayer;
            } else {
                playerData = new Player(PlayerHandler.GetUniqueTempPlayerID());
                if (SelectedGroupsForNewPlayer == null) {
                    SelectedGroupsForNewPlayer = new List<long>();
                }
                SelectedGroupsForNewPlayer.Clear();
            }
        }

        /// <summary>
        /// The form is filled from the player once the subclass has set itself up.
        /// </summary>
        protected virtual void Start() {
            InitializeForm(playerData);
        }

        /// <summary>
        /// Shows the player's data in the form.
        /// </summary>
        protected virtual void InitializeForm(Player player) {
            playerNameField.text = player.playerName ?? string.Empty;
            boyToggle.isOn = player.gender == Gender.boy;
            girlToggle.isOn = player.gender == Gender.girl;
            excludeFromAnalysisToggle.isOn = player.excludedFromAnalysis;
            PlayerNameChanged(playerNameField.text);
        }

        /// <summary>
        /// Checks the name as it is typed and updates the create button.
        /// </summary>
        public void PlayerNameChanged(string text) {
            nameOK = Player.IsPlayerNameOK(text);
            UpdateCreateButton();
        }

        /// <summary>
        /// Enables the create button when the form may go on.
        /// </summary>
        public virtual void UpdateCreateButton() {
            createButton.interactable = nameOK && (!researchCodeGroup.activeSelf || researchCodeField.text.Length > 0);
        }

        /// <summary>
        /// The create button: by default creates the player at once; forms of several steps go
        /// through their steps first.
        /// </summary>
        public virtual void CreatePlayerButtonClicked() {
            CreatePlayer();
        }

        /// <summary>
        /// Copies the form into playerData.
        /// </summary>
        protected abstract void UpdatePlayerData();

        /// <summary>
        /// Finishes the form. A new player (refused without an acceptable name) goes on to the
        /// avatar customization, which registers it; an adjusted player is saved and goes on to
        /// the level selector.
        /// </summary>
        protected void CreatePlayer() {
            if (AdjustImmigrantContentLanguage) {
                UpdatePlayerData();
                FinishAdjusting();
                return;
            }

            PlayerNameChanged(playerNameField.text);
            if (!nameOK) {
                Debug.LogWarning("Player name not accepted: '" + playerNameField.text + "'");
                return;
            }

            UpdatePlayerData();
            playerData.playerName = Player.CleanPlayerName(playerData.playerName);
            newPlayer = playerData;
            DisableGUIButtons();
            PlayerAvatarCustomization.SetPreviousModule(Game.Instance.CurrentSceneName);
            Game.Instance.ActivateModule(SceneName.PLAYER_CREATION);
        }

        private void FinishAdjusting() {
            Player player = PlayerHandler.CurrentPlayer ?? newPlayer;
            AdjustImmigrantContentLanguage = false;
            newPlayer = null;
            if (player == null) {
                QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
                return;
            }
            if (player.progressOverview == null) {
                player.LoadLocalProgressOverview(false);
            }
            player.SaveLocalData();
            PlayerDataSaver.Instance.SaveToDisk();
            Debug.Log("Content language of " + player.playerName + " set to " + player.ImmigrantContentLanguage);
            if (!BaseLevelSelector.PrepareImmigrantContent(player)) {
                BaseLevelSelector.StartLevelSelector();
            }
        }

        /// <summary>
        /// Leaving the form drops the player being made (or adjusted) and goes back to the player
        /// selector.
        /// </summary>
        public override bool ExitModule() {
            newPlayer = null;
            AdjustImmigrantContentLanguage = false;
            SelectedGroupsForNewPlayer.Clear();
            return base.ExitModule();
        }
    }
}
