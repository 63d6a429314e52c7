/*
 * Runs the adventure-map screen: it loads map scenes additively on top of the persistent scene,
 * persists adventure and map state, and moves between maps, levels and other modules behind a zoom
 * overlay. Awake registers the singleton, hooks inventory, pause, escape and cheat events, and
 * calls Load, which restores AdventureState and starts LoadMapScene. Every transition follows the
 * same path: ZoomAndInvoke disables inputs and tweens the overlay shut, then its callback saves
 * and either starts a level, activates a module or runs MapSceneChangeRoutine. That routine
 * unloads the current map scene and reloads through LoadMapScene, which zooms back out. The zoom
 * tween ID, the pending zoom callback and the current scene name are shared by these steps, and a
 * nonzero tween ID blocks further map changes.
 */
using QuateVia.adventuremap.serialization;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.pets;
using QuateVia.sound;
using QuateVia.ui.menus;
using Quatevia.debug;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace QuateVia.adventuremap {
    public class AdventureMapLevelSelector : BaseLevelSelector, ILevelSelectorInput {

        /// <summary>
        /// Checked by IsCardBlacklisted with a linear scan, so the order of the IDs doesn't matter.
        /// </summary>
        public static readonly int[] BLACKLISTED_CARD_IDS = new int[6] {
            1993067076,
            -1482748469,
            -818617209,
            -448323733,
            963091700,
            900802926
        };

        [Header("Adventure Map Level Selector")]

        public MapScenes mapScenes;

        public QuestAssets questAssets;

        /// <summary>
        /// Name of the map scene loaded additively right now; set by LoadMapScene after the async
        /// load and used to unload it, to find its root objects and to choose the next or a random
        /// map.
        /// </summary>
        string currentSceneName;

        /// <summary>
        /// AdventureMap instance of the loaded map scene; it stays null until the first
        /// LoadMapScene finishes, and EnableInputs, Save and InventoryOpenedOrClosed check for
        /// that.
        /// </summary>
        AdventureMap currentMap;

        [SerializeField]
        bool zoomCameraDistance;

        [Header("Click effect")]
        [SerializeField]
        Color walkableEffectColor = Color.green;

        [SerializeField]
        Color partiallyWalkableEffectColor = Color.yellow;

        [SerializeField]
        Color nonWalkableEffectColor = Color.red;

        [SerializeField]
        ParticleSystem clickEffectEmitter;

        [SerializeField]
        ParticleSystem unpassableClickEffectEmitter;

        [Header("Radial level menu")]
        public RadialLevelMenu radialLevelMenu;

        [Header("Inventory & Card Usage")]
        [SerializeField]
        InventoryHandler inventory;

        public InventoryActivator inventoryActivator;

        // Map card thingies & inventory use
        [SerializeField]
        MapCard spinningMapCard;

        [SerializeField]
        AudioClip cardUseAudio;
        public GameObject chooseShopDialog;
        public ShopInventory singleShopInventory;
        public GameObject shopkeeperCallerPrefab;

        [Header("UI stuff")]
        [SerializeField]
        Camera guiCamera;

        [SerializeField]
        AudioListener audioListener;

        [SerializeField]
        GameObject loadingCamera;

        [SerializeField]
        GameObject buttonsHolder;

        [SerializeField]
        GameObject menuButton;

        [SerializeField]
        GameObject revertAvatarScaleButton;

        [SerializeField]
        ZoomFill zoomFill;
        /// <summary>
        /// GoKitLite ID of the running zoom tween, or 0 when none runs; completion handlers and
        /// CancelZoom reset it, and IsZoomInProgress and OnEscapePressed read it.
        /// </summary>
        int zoomTweenID;

        [SerializeField]
        AudioClip zoomSound;
        /// <summary>
        /// Handle to the last zoom sound so a new zoom or a cancel can stop it before it ends.
        /// </summary>
        PlayingSound zoomPlayingSound;

        [SerializeField]
        GameObject loadingIcon;

        [Header("Coin counter")]
        [SerializeField]
        CoinCounterNew coinCounter;

        public CollectibleRewards collectibleRewards;

        [Header("Debugging stuff")]
        [SerializeField]
        GameObject debugButtons;

        /// <summary>
        /// Static so other code can read it without the instance; Awake resets it to false for each
        /// new selector, and only SetAvatarWarping changes it.
        /// </summary>
        public static bool AvatarWarping { get; private set; }

        /// <summary>
        /// True from the moment a map change is requested (before its zoom-in) until the new map
        /// scene has been initialized; Awake clears any value left over from an earlier selector.
        /// </summary>
        public static bool MapSceneIsChanging { get; private set; }

        // The singleton instance of this
        static AdventureMapLevelSelector _instance;
        // A simple public getter with null checks
        public static AdventureMapLevelSelector Instance {
            get {
                // Returns null before Awake and after OnDestroy, so callers that may run then
                // should check HasInstance first.
                return _instance;
            }
        }

        public static bool HasInstance {
            get {
                return _instance != null;
            }
        }

        /// <summary>
        /// Action to run when the current zoom-in tween completes; ZoomOutFrom and CancelZoom clear
        /// it, so a cancelled zoom never runs its scene change or level start.
        /// </summary>
        DefaultDelegate zoomCallback;
        /// <summary>
        /// Set per zoom by ZoomAndInvoke; only when true may the escape key cancel the running
        /// zoom.
        /// </summary>
        private bool allowZoomCancel;
        private int terrainLayer;
        /// <summary>
        /// Seconds of fixed-update time since the last successful Save or Load; OnDestroy uses it
        /// to warn when more than 2 seconds of play were left unsaved.
        /// </summary>
        private float gameTimeSinceLastSave;
        private bool _enableInputs = true;

        /// <summary>
        /// Turns map interaction on or off as a group: the menu button's open and escape handlers,
        /// the map camera's PhysicsRaycaster (which delivers clicks on map objects) and the
        /// interactable flag of the button panel's CanvasGroup.
        /// </summary>
        public bool EnableInputs {
            get {
                return _enableInputs;
            }
            set {
                _enableInputs = value;
                menuButton.GetComponent<OpenMenu>().enabled = value;
                menuButton.GetComponent<ClickOnEsc>().enabled = value;
                // The raycaster is left alone while no map is loaded, so before the first map
                // exists only the menu and button parts change.
                if (currentMap != null && currentMap.MapCamera != null) {
                    PhysicsRaycaster mapRaycaster = currentMap.MapCamera.GetComponent<PhysicsRaycaster>();
                    if (mapRaycaster != null) {
                        mapRaycaster.enabled = value;
                    }
                }
                buttonsHolder.GetComponent<CanvasGroup>().interactable = value;
            }
        }

        public static bool IsPlayingAdventureMap() {
            // The map counts as in play when the global level-selector setting picks it or the
            // current player's progress has the map-enabled flag; either is enough.
            if (GameSettings.levelSelection.levelSelector == LevelSelectorType.ADVENTURE_MAP)
                return true;
            if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress.
                GetSetting(ProgressID.adventureMapEnabledSetting, false))
                return true;
            return false;
        }

        protected internal override bool AllowLevelsCheat() {
            // Level cheats are refused while a conversation is active, and allowed at any other
            // time.
            if (ConversationSystem.HasInstance && ConversationSystem.Instance.enabled) {
                // In a conversation, don't allow cheats!
                return false;
            }

            return true;
        }

        public void ToggleFPS() {
            // Does nothing if no DebugCommands component exists under the persistent object.
            DebugCommands debugCommands = Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands>();
            if (debugCommands != null) {
                debugCommands.ToggleFPSMeter();
            }
        }

        private void Awake() {
            // Singleton assignment and the static flag resets come first, so code run later in
            // Awake (including Load) sees this selector and clean flags.
            _instance = this;
            AvatarWarping = false;
            AvatarAnimationAudio.GiantMode = false;
            MapSceneIsChanging = false;

            Game.Instance.PauseEvent += OnPause;

            // Converts the layer index into a single-bit mask for the terrain raycast in
            // VisualizeClick.
            terrainLayer = 1 << LayerMask.NameToLayer("Terrain");

            if (mapScenes != null) {
                var sceneList = mapScenes.AllSceneAssets;
                if (sceneList != null && sceneList.Count > 0) {
                    StringBuilder logMsg = new StringBuilder();
                    logMsg.Append("<color=cyan>Available map scenes:</color> ");
                    foreach (var scene in sceneList) {
                        logMsg.Append((string)scene);
                        logMsg.Append(", ");
                    }
                    Debug.Log(logMsg);
                }
            }

            // Inventory hooks are added before Load, so a map card used from the queue while
            // loading is already routed here.
            inventory.CardChangedListeners += HandleCardChanged;
            inventory.CardActivatedListeners += HandleCardActivated;

            inventoryActivator.InventoryOpenedListeners += () => {
                InventoryOpenedOrClosed(true);
            };

            inventoryActivator.InventoryClosedListeners += () => {
                InventoryOpenedOrClosed(false);
            };

            // Rest zoom to 0..
            zoomFill.Zoom = 0f;
            zoomFill.gameObject.SetActive(true);
            zoomFill.Wrapper.gameObject.SetActive(true);

            coinCounter.CanAnimate = false;

            loadingIcon.SetActive(true);

            // currentSceneName is still empty here, so Load takes its restore-from-save branch.
            Load();

            if (debugButtons != null) {
                debugButtons.SetActive(Ekapeli.CheatsEnabled);
                Ekapeli.cheatsToggledListener += OnCheatsToggled;
            }

            // OnEscapePressed returns true only when it consumed the press by cancelling a zoom.
            GInput.OnEscapePressedEvent += OnEscapePressed;
        }

        protected override void Start() {
            base.Start();

            // Menu and conversation events are hooked in Start instead of Awake, after base.Start;
            // OnDestroy removes them again.
            MenuManager.Instance.OnEnteringMenusListener += OnEnterMenus;

            if (ConversationSystem.HasInstance) {
                ConversationSystem.Instance.conversationStartCallback += OnConversationStarted;
                ConversationSystem.Instance.conversationEndCallback += OnConversationEnded;
            }
        }

        private void HandleCardActivated(Card card) {
            // Only map cards are handled here: the inventory is closed first so the card animation
            // plays over the map, then the card is used at once.
            if (card.Category == CardCategory.MAP) {
                // Close inventory
                inventoryActivator.CloseInventory();
                // Use map card
                StartCoroutine(UseCard(card, 0f));
            }
        }

        private void HandleCardChanged(Card card) {
            // Selecting is enabled only for a card that exists, passes CanUse and is in the MAP or
            // INVENTORY category; a null card or any other category turns it off.
            bool enableSelecting = false;
            if (card != null && card.CanUse()) {
                enableSelecting = card.Category == CardCategory.MAP ||
                    card.Category == CardCategory.INVENTORY;
            }
            inventory.selectedCard.EnableSelecting = enableSelecting;
        }

        /// <summary>
        /// Plays the card animation and then restores inputs: a copy of the card is shown in the
        /// spinning card holder, inputs stay off while PlayCard runs, and the copy is destroyed
        /// afterwards while the card passed in is left alone.
        /// </summary>
        IEnumerator UseCard(Card card, float delay = 0.0f) {
            if (Game.IsDebugBuild) {
                Debug.Log("Card \"" + card.name + "\" is to be used");
            }

            if (delay > 0f) {
                yield return new WaitForSeconds(delay);
            }

            spinningMapCard.gameObject.SetActive(true);

            // A clone is shown so the animation can move and destroy it without touching the card
            // object passed in.
            spinningMapCard.Card = Instantiate(card);
            spinningMapCard.Card.transform.SetParent(spinningMapCard.transform, false);

            if (cardUseAudio != null) {
                SoundEngine.Instance.Play(cardUseAudio);
            }

            EnableInputs = false;

            yield return StartCoroutine(spinningMapCard.PlayCard());

            if (spinningMapCard.Card != null) {
                Destroy(spinningMapCard.Card.gameObject);
                spinningMapCard.Card = null;
            }

            BaseMapCardBehaviour mapCard = card.CardBehaviour as BaseMapCardBehaviour;
            // Map card behaviours with keepInputsDisabled leave inputs off so their own effect can
            // finish and turn them back on; any other behaviour gets inputs back at once.
            if (mapCard != null) {
                if (!mapCard.keepInputsDisabled) {
                    EnableInputs = true;
                }
            }
            else {
                EnableInputs = true;
            }

            AvatarButtonManager.UpdateButtonsAvailability();
        }

        public void UseShopCard(Card shopCard) {
            Debug.Log("Using shop card " + shopCard);
            // With the appearing-shopkeeper system the single shop inventory is set and the game
            // saves and zooms toward the avatar into the page layout module without allowing
            // cancel; other systems show the shop choice dialog.
            if (GameSettings.shopSettings.shopSystem == ShopSettings.ShopSystemType.AppearingShopkeeper) {
                ShopScreen.shopInventory = singleShopInventory;
                SaveAndChangeScene(SceneName.PageLayout, false, true, AvatarNavigator.Instance.transform.position);
            }
            else {
                chooseShopDialog.SetActive(true);
            }
        }

        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart) {

            if (Game.IsDebugBuild) {
                ErrorLog.LogInfo("OnAvatarScale: " + scaleMul + ", body part: " + bodyPart);
            }

            // Giant mode turns on only for the whole avatar grown on every axis. Example: Avatar
            // with (2,2,2) gives true; Avatar with (2,1,2) or a single body part with (2,2,2)
            // gives false.
            AvatarAnimationAudio.GiantMode =
                bodyPart == AvatarBodyPart.Avatar &&
                scaleMul.x > 1f &&
                scaleMul.y > 1f &&
                scaleMul.z > 1f;

            // The revert button shows a sprite matching the body part and scale, so the player can
            // undo the change.
            if (revertAvatarScaleButton != null) {
                revertAvatarScaleButton.GetComponent<RevertAvatarScale>().
                    SelectScalerSprite(bodyPart, scaleMul);
                revertAvatarScaleButton.SetActive(true);
            }

            // Always true, for every body part and scale.
            return true;
        }

        public override void OnAvatarScaleFinished() {
            if (Game.IsDebugBuild) {
                ErrorLog.LogInfo("OnAvatarScaleFinished");
            }

            AvatarAnimationAudio.GiantMode = false;

            if (revertAvatarScaleButton != null) {
                revertAvatarScaleButton.SetActive(false);
            }
        }

        public static bool IsCardBlacklisted(int cardID) {
            // Linear scan over the six IDs; any ID not in the array returns false.
            foreach (int card in BLACKLISTED_CARD_IDS) {
                if(cardID == card) {
                    return true;
                }
            }
            return false;
        }

        void OnCheatsToggled(bool cheatsOn) {
            if(debugButtons != null) {
                debugButtons.SetActive(cheatsOn);
            }
        }

        void OnConversationStarted(GameObject participant) {
            if (buttonsHolder != null) {
                buttonsHolder.SetActive(false);
            }
        }

        void OnConversationEnded() {
            if (buttonsHolder != null) {
                buttonsHolder.SetActive(true);
            }
        }

        bool OnEscapePressed() {
            // Escape is consumed only while a zoom runs that was started with cancel allowed;
            // cancelling drops the pending callback, so the scene change or level start never
            // happens, and inputs come back.
            if (zoomTweenID != 0 && allowZoomCancel) {
                if (Game.IsDebugBuild) {
                    print("<color=orange>CANCEL MAP ZOOM</color>");
                }
                CancelZoom();
                EnableInputs = true;
                return true;
            }
            return false;
        }

        void OnEnterMenus(GameObject lastMenu) {

        }

        // -------------------------------------------------------------
        // Called when this mono is destroyed
        // -------------------------------------------------------------
        private void OnDestroy() {

            // Warns when more than 2 seconds of play passed since the last save, unless the whole
            // game is exiting.
            if (!Game.Exited && gameTimeSinceLastSave > 2f) {
                Debug.LogError("Adventure state not saved when leaving level selector! Consider using Save() or SaveAndChangeScene()");
            }

            // Stopping the zoom here keeps its completion callback from running on a destroyed
            // selector; GoKitLite tweens are then stopped altogether if GoKitLite still exists.
            CancelZoom();

            if (GoKitLite.HasInstance) {
                GoKitLite.instance.stopAllTweens();
            }

            // Unpauses so the next module doesn't start paused.
            Game.SetPaused(false);

            if (ConversationSystem.HasInstance) {
                ConversationSystem.Instance.conversationStartCallback -= OnConversationStarted;
                ConversationSystem.Instance.conversationEndCallback -= OnConversationEnded;
            }

            // Null the instance
            _instance = null;

            // Frees AdventureState memory once the singleton is gone; Save should have run before
            // this point.
            AdventureState.FreeInstanceMemory();

            if (Game.Instance != null) {
                Game.Instance.PauseEvent -= OnPause;
            }

            GInput.OnEscapePressedEvent -= OnEscapePressed;

            MenuManager.Instance.OnEnteringMenusListener -= OnEnterMenus;

            Ekapeli.cheatsToggledListener -= OnCheatsToggled;
        }

        private void OnPause(bool pauseValue, PauseCause cause) {
            // Saves only when the game pauses; resuming does nothing.
            if (pauseValue) {// Paused, save state
                Save();
            }
        }

        public override bool ExitModule() {
            // Saves before the base class leaves the module, so map progress survives the exit.
            Save();
            return base.ExitModule();
        }

        /// <summary>
        /// With zoomTransition the save and the module switch wait until the zoom-in finishes and
        /// may be cancelled by escape if allowCancel is true; without it both happen at once.
        /// zoomTarget defaults to the world origin.
        /// </summary>
        public void SaveAndChangeScene(SceneName scene, bool allowCancel, bool zoomTransition = false, Vector3 zoomTarget = default(Vector3)) {

            if (zoomTransition) {
                ZoomAndInvoke(zoomTarget, () => {
                    // Save and change scene
                    Save();
                    Game.Instance.ActivateModule(scene);
                }, allowCancel);
            }
            else {
                Save();
                Game.Instance.ActivateModule(scene);
            }
        }

        public void StartLevelNode(GameLevel level, MapLevelNode levelNode) {

            // Checked before zooming, so a null level fails at once and not later inside the tween
            // callback.
            if (level == null) {
                throw new ArgumentNullException("level");
            }

            // Zooms toward the node with cancel allowed; WillStartLevel records the level and node
            // before Save so the saved state already holds the pending level.
            ZoomAndInvoke(levelNode.transform.position, () => {

                // Start level
                AdventureState.Instance.WillStartLevel(level, levelNode);
                Save();

                ErrorLog.LogWithoutConsole("Starting level " + level.FullName);
                // If the level doesn't start, an error dialog is shown and the level selector
                // restarts when it is closed.
                if (!GameHandler.Instance.StartLevel(level)) {
                    MenuManager.Instance.ShowErrorDialog("Error", "Failed to start level " + level.FullName,
                        StartLevelSelector);
                }
            }, true);
        }

        internal override void RecreateNextPlayLevels(bool forceRecreate = false) {
            // Don't recreate queue if there's a level in queue!
            if (!forceRecreate && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.MapHasQueuedLevel, false)) {
                return;
            }

            // Remove queued level flag
            if (forceRecreate) {
                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel);
            }

            // Recreate next play levels
            AdventureState.Instance.RecreateNextPlayLevels();
        }

        /// <summary>
        /// Moves forward one map: if history already has a next entry it is reused, otherwise
        /// ChooseNextMap picks the scene after the current one and appends it to history. Calls
        /// made while a zoom runs are ignored.
        /// </summary>
        public void GotoNextMap(Vector3 zoomTarget, AudioClip customSound = null) {

            if (IsZoomInProgress()) {
                return;
            }

            // Try to get a map from existing history
            bool mapFromHistory = AdventureState.Instance.TravelMapHistory(1);

            string newMap = null;
            if (mapFromHistory) {
                newMap = AdventureState.Instance.CurrentMap;
            }
            else {
                // Get a new map
                newMap = ChooseNextMap();
                AdventureState.Instance.AddMapToHistory(newMap);
            }

            // Set before the zoom starts, so the flag is already true while the zoom-in animation
            // runs; LoadMapScene clears it.
            MapSceneIsChanging = true;
            // Map changes can't be cancelled with escape, so the scene always changes once the
            // zoom completes.
            ZoomAndInvoke(zoomTarget, () => {
                // Change scene after zoom animation
                Save();
                ChangeMapScene(newMap);
            }, false, duration: 0.75f, customSound: customSound);
        }

        public void GotoPreviousMap(Vector3 zoomTarget, AudioClip customSound = null) {

            if (IsZoomInProgress()) {
                return;
            }

            // Can't move back? No map!
            bool hasMap = AdventureState.Instance.TravelMapHistory(-1);
            if (hasMap == true) {

                MapSceneIsChanging = true;
                ZoomAndInvoke(zoomTarget, () => {
                    // Change scene after zoom animation
                    Save();
                    ChangeMapScene(AdventureState.Instance.CurrentMap);
                }, false, duration: 0.75f, customSound: customSound);
            }
        }

        public void GotoMap(string mapName, Vector3 zoomTarget, AudioClip customSound = null) {

            if (IsZoomInProgress()) {
                return;
            }

            MapSceneIsChanging = true;
            ZoomAndInvoke(zoomTarget, () => {

                // The override is set only in the zoom callback, just before saving, so it is
                // stored together with the rest of the state.
                AdventureState.Instance.CurrentMapOverride = mapName;
                Save();

                ChangeMapScene(mapName);
            }, false, duration: 0.75f, customSound: customSound);

        }

        /// <summary>
        /// Saves AdventureState and then the current map's content; any exception is logged and
        /// swallowed, and the unsaved-time counter resets only when both saves succeed.
        /// </summary>
        public void Save() {

            try {
                AdventureState.Instance.SaveState();

                if (currentMap != null) {
                    currentMap.SaveContent();
                    ErrorLog.LogWithoutConsole("Map state saved");
                }

                gameTimeSinceLastSave = 0f;

            }
            catch (Exception e) {
                Debug.LogError("Failed to save state: " + e);
            }
        }

        public void Load() {

            // Counts as a save point for the unsaved-time warning in OnDestroy.
            gameTimeSinceLastSave = 0f;

            // A map already loaded is reloaded by swapping scenes; otherwise saved state is read
            // and its current map opened.
            if (!string.IsNullOrEmpty(currentSceneName)) {
                StartCoroutine(MapSceneChangeRoutine(currentSceneName));
            }
            else {
                AdventureState.LoadState();
                string mapName = AdventureState.Instance.CurrentMap;
                // An empty saved map name or one not in mapScenes resets adventure state and
                // starts on the first scene asset, which becomes the first history entry.
                if (string.IsNullOrEmpty(mapName) || !mapScenes.HasScene(mapName)) {
                    // New game or game from unknow location, let's reset
                    AdventureState.Instance.Init();
                    mapName = mapScenes.SceneAssets[0];
                    // Add first scene to history
                    AdventureState.Instance.AddMapToHistory(mapName);
                }

                StartCoroutine(LoadMapScene(mapName));
            }
        }

        public void ResetMap() {

            // Only a confirmed reset deletes the saved state and activates the adventure map
            // module again (second argument true), which rebuilds the map from a fresh state.
            MenuManager.Instance.ShowConfirmDialog("Reset map progress", "Are you sure you want to reset map progress (all maps, quests, etc.)?",
                (reset) => {

                    if (reset) {
                        AdventureState.Instance.DeleteState();
                        Game.Instance.ActivateModule(SceneName.AdventureMap, true);
                    }
                });

        }

        /// <summary>
        /// Returns the scene after the current one in mapScenes order, wrapping around. Example
        /// with [A, B, C]: current B gives C, current C gives (2+1)%3 = 0, so A, and an unknown
        /// current scene keeps index -1 and gives (−1+1)%3 = 0, so A.
        /// </summary>
        string ChooseNextMap() {
            List<string> scenes = new List<string>();
            int mapIdx = -1;
            int i = 0;
            foreach (var scene in mapScenes.SceneAssets) {
                string sceneName = scene;
                scenes.Add(sceneName);
                // The match ignores case, and only the first match counts.
                if (mapIdx < 0 && sceneName.EqualsIgnoreCase(currentSceneName)) {
                    mapIdx = i;
                }
                i++;
            }

            return scenes[(mapIdx + 1) % scenes.Count];
        }

        // -------------------------------------------------------------
        // Changes current map
        // -------------------------------------------------------------
        IEnumerator LoadMapScene(string mapSceneName) {

            // An already loaded scene is an error here and ends the coroutine without touching
            // inputs or cameras.
            if (SceneManager.GetSceneByName(mapSceneName).IsValidAndLoaded()) {
                Debug.LogError("Map scene " + mapSceneName + " is already loaded!");
                yield break;
            }

            // The selector's own listener is on only while the map scene loads and is turned off
            // again once the scene is valid.
            audioListener.gameObject.SetActive(true);

            EnableInputs = false;

            // Additive load keeps this selector's scene alive underneath the map scene.
            yield return SceneManager.LoadSceneAsync(mapSceneName, LoadSceneMode.Additive);
            currentSceneName = mapSceneName;

            // Find MAP SCENE (the one that was loaded with LoadSceneMode.ADDITIVE)
            var mapScene = SceneManager.GetSceneByName(mapSceneName);
            // When loading fails, a random other map is recorded in history and loaded by a
            // separate coroutine that this one doesn't wait for.
            if (!mapScene.IsValidAndLoaded()) {
                Debug.LogError("Map scene " + mapSceneName + " couldn't be loaded!");
                string alternativeMap = GetRandomMapName();
                AdventureState.Instance.AddMapToHistory(alternativeMap);
                StartCoroutine(LoadMapScene(alternativeMap));
                yield break;
            }

            // The main camera is disabled and the loading camera shown until the map's MainCamera
            // is found further down; the map scene becomes active so new objects are created in
            // it.
            audioListener.gameObject.SetActive(false);
            Camera.main.enabled = false;
            loadingCamera.SetActive(true);
            SceneManager.SetActiveScene(mapScene);
            EnableInputs = false;

            // Find the scene avatar (look from the map scene)
            if (!inventoryActivator.FindModuleAvatar()) {
                Debug.LogError("Didn't find avatar from the AdventureMap " + mapSceneName);
            }

            // Handle the map after avatar
            AdventureMap map = AdventureMap.Instance;
            currentMap = map;
            // The map's save name comes from AdventureState before LoadContent runs, so the map
            // reads the save for this map instance.
            currentMap.SaveName = AdventureState.Instance.CurrentMapInstance;

            bool mapWasLoaded = false;
            try {
                // An exception during loading leaves mapWasLoaded false, so the map is then
                // initialized as new.
                if (mapWasLoaded = map.LoadContent()) {
                    ErrorLog.LogWithoutConsole("Map state loaded");
                }
            }
            catch (Exception e) {
                Debug.LogError("Failed to load map state: " + e);
            }

            // The avatar is activated before InitializeMap, so new-map setup finds it active.
            AvatarNavigator.Instance.gameObject.SetActive(true);

            if (!mapWasLoaded) {
                // If no save was loaded, init new map
                map.InitializeMap();
            }

            // One frame passes after the map is loaded or initialized before the change counts as
            // finished and the pet and last level are handled.
            yield return null;

            MapSceneIsChanging = false;

            // Player's pet
            HandlePlayerPet();

            // Handle the last played level (after new maps are initialized)
            LastFinishedLevelInfo lastFinishedLevel = GameHandler.Instance.UseLastFinishedLevelInfo();
            Transform levelNodeTransform;
            // The last finished level is applied only after the map is ready, because
            // HandleLevelPlayed needs the map and returns the played node's transform.
            if (AdventureState.Instance.HandleLevelPlayed(lastFinishedLevel, map, out levelNodeTransform)) {

                PointsCounter.Increase(1000);

                if (GameSettings.shopSettings.shopSystem == ShopSettings.ShopSystemType.AppearingShopkeeper && levelNodeTransform != null) {
                    // Threshold is 6 under 50 passed games, 7 from 50 to 99 and 8 from 100 on; the
                    // shopkeeper caller appears when more than 5 games have passed and the count
                    // modulo the threshold is 3. Example: 9 gives 9%6 = 3, so it spawns; 57 gives
                    // 57%7 = 1, so it doesn't; 59 gives 3, so it does.
                    int gameCount = PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed();
                    int gameCountThreshold = 8;
                    if (gameCount < 100) {
                        gameCountThreshold = 7;
                    }
                    if (gameCount < 50) {
                        gameCountThreshold = 6;
                    }
                    if (gameCount > 5 && gameCount % gameCountThreshold == 3) {
                        GameObject shopCaller = Instantiate(shopkeeperCallerPrefab);
                        shopCaller.transform.position = levelNodeTransform.position;
                    }
                }

                // Coin rewards are shown, and the state saved, only when the last level was
                // handled here.
                UpdateCoinCounter(levelNodeTransform);

                Save();
            }

            // A scene timed scaler, if any, is pointed at the avatar from this map scene.
            TimedAvatarScaler avatarScaler = FindObjectOfType<TimedAvatarScaler>();
            if (avatarScaler != null) {
                avatarScaler.SetAvatar(AvatarNavigator.Instance.gameObject);
            }

            // Check for broken quests (quests without markers)
            AdventureState.Instance.QuestState.CheckForBrokenQuests();

            // Enable map camera
            GameObject mapCamera = GameObject.FindGameObjectWithTag("MainCamera");
            if (mapCamera == null) {
                Debug.LogError("Map scene should include camera tagged with MainCamera! " +
                    "(Use the 'Map Camera' prefab.)");
            }
            else {
                mapCamera.GetComponent<Camera>().enabled = true;
                loadingCamera.SetActive(false);
            }

            // notify the FollowTransform on the FollowCamera !!
            var cameraFollow = mapCamera != null ? mapCamera.GetComponent<FollowTransform>() : null;
            if (cameraFollow != null)
                cameraFollow.UpdatePosition();

            loadingIcon.SetActive(false);
            // Inputs come back before the zoom-out starts, so the player can act while the overlay
            // opens.
            EnableInputs = true;
            ZoomOutFrom(AvatarNavigator.Instance.transform.position);

            if (zoomCameraDistance && mapCamera != null) {
                // Bit of a hack. Override map camera orbit distance for a while..
                var mapCameraLogic = mapCamera.GetComponent<MapCamera>();
                if (mapCameraLogic != null) {
                    // The orbit distance override runs only when zoomCameraDistance is set in the
                    // inspector and the camera has MapCamera logic.
                    mapCameraLogic.OverrideOrbitDistance(70f);
                }
            }

            // Use a queued card after a sec (delay so that user has time to focus..)
            if (MapScreen.UseCardQueue != null) {
                // The queued card is cleared before use so a later map load doesn't use it again;
                // the 1 second delay lets the player see the map first.
                Card queueCard = MapScreen.UseCardQueue;
                MapScreen.UseCardQueue = null;
                yield return StartCoroutine(UseCard(queueCard, 1f));
            }
        }

        private void UpdateCoinCounter(Transform levelTransform) {
            // Spawns one reward per coin gained since the last shown count, flying from the level
            // node (or the avatar if no node) to the avatar. Example: 120 coins now and 100 last
            // time spawns 20 starting from 100; any nonzero difference, including a negative one,
            // is passed on.
            int newCoins = PlayerHandler.CurrentPlayer.progress.CoinCount - AdventureState.Instance.LastCoinCount;
            if (newCoins != 0) {
                Vector3 avatarPos = AvatarNavigator.Instance.transform.position;
                Vector3 levelNodePos = levelTransform != null ? levelTransform.position : avatarPos;
                collectibleRewards.SpawnCollectibles(AdventureState.Instance.LastCoinCount, newCoins, levelNodePos, avatarPos);
            }

            // The stored count is always brought up to date, so the same coins aren't shown twice.
            AdventureState.Instance.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        protected internal override void ProcessLevelCheat() {
            // Saves before jumping to the play page, so the cheat keeps map progress.
            Save();
            Game.Instance.ActivateModule(SceneName.PlayPage);
        }

        /// <summary>
        /// Picks any scene asset other than the current one, with equal odds.
        /// </summary>
        public string GetRandomMapName() {
            List<string> levels = new List<string>();
            foreach (var scene in mapScenes.SceneAssets) {
                levels.Add(scene);
            }

            if (!string.IsNullOrEmpty(currentSceneName)) {
                // Remove drops the first exact, case-sensitive match, unlike the case-insensitive
                // match in ChooseNextMap.
                levels.Remove(currentSceneName); // Don't prefer current map!
            }

            return levels[UnityEngine.Random.Range(0, levels.Count)];
        }

        public void ChangeMapScene(string sceneName) {
            // Change map scene (immediately unload current map scene)
            Debug.Log("<color=orange>Loading map scene</color> " + sceneName);
            // Runs as a coroutine, so this returns before the old scene is unloaded.
            StartCoroutine(MapSceneChangeRoutine(sceneName));
        }

        IEnumerator MapSceneChangeRoutine(string mapName) {
            // The loading camera takes over before unloading, so the view stays covered while no
            // map scene exists.
            Camera.main.enabled = false;
            loadingCamera.SetActive(true);

            // Queued level creation is cancelled before the old scene unloads.
            AdventureState.Instance.CancelQueuedLevelCreation();
            MapSceneIsChanging = true;
            // Looked up by name before currentSceneName changes, so this is the outgoing map
            // scene.
            var mapScene = SceneManager.GetSceneByName(currentSceneName);

            loadingIcon.SetActive(true);
            if (collectibleRewards != null) {
                collectibleRewards.ResetCollectibles();
            }

            // Unloading finishes before the new map loads, so two map scenes are never loaded
            // together on this path.
            yield return SceneManager.UnloadSceneAsync(mapScene);

            yield return LoadMapScene(mapName);
            MapSceneIsChanging = false;

            // A pending auto-exit runs only once the new map has finished loading.
            CheckQueuedAutoExit();
        }

        /// <summary>
        /// Closes the overlay on zoomTarget and runs callback when the tween ends: Zoom starts at 6
        /// and goes linearly to 0 over duration seconds. A zoom already running is stopped first
        /// and its callback replaced, so only the latest callback can run.
        /// </summary>
        void ZoomAndInvoke(Vector3 zoomTarget, DefaultDelegate callback, bool allowCancel, float duration = 0.75f, AudioClip customSound = null) {
            allowZoomCancel = allowCancel;
            zoomCallback = callback;

            // Stop zoom tween if one is happening
            if (zoomTweenID != 0) {
                GoKitLite.instance.stopTween(zoomTweenID);
            }

            AudioClip soundToPlay = zoomSound;
            if (customSound != null) {
                soundToPlay = customSound;
            }
            if (soundToPlay != null) {
                // A still-playing earlier zoom sound is stopped before the new one starts.
                if (zoomPlayingSound != null && zoomPlayingSound.isPlaying) {
                    zoomPlayingSound.Stop();
                    // Don't hide the overlay, we're going to fade back in...
                }

                // The default zoom clip gets 0.75 as its second argument and a custom clip gets 1.
                zoomPlayingSound =
                    SoundEngine.Instance.Play(soundToPlay, soundToPlay == zoomSound ? 0.75f : 1f);
            }

            // Disable map interactions
            EnableInputs = false;

            // Set zoom to 100%
            zoomFill.Zoom = 6f;
            zoomFill.gameObject.SetActive(true);
            zoomFill.Wrapper.gameObject.SetActive(true);

            // Maps the world target to the GUI camera: the map camera gives a viewport point and
            // the GUI camera turns it into a world position, keeping the wrapper's own depth.
            // Example: a target at the centre of the map view gives viewport (0.5, 0.5) and puts
            // the overlay centre in the middle of the GUI view.
            Vector3 levelNodeScreenPos = currentMap.MapCamera.WorldToViewportPoint(zoomTarget);
            Vector3 levelNodeScreenPosInGui = guiCamera.ViewportToWorldPoint(levelNodeScreenPos);
            zoomFill.Wrapper.position = new Vector3(levelNodeScreenPosInGui.x, levelNodeScreenPosInGui.y,
                zoomFill.Wrapper.position.z);

            FloatTweenProperty zoomProperty = new FloatTweenProperty(zoomFill, "Zoom", 0.0f, false);

            GoKitLite.Tween zoomTween = GoKitLite.instance.propertyTween(zoomProperty, duration).
                setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

            zoomTweenID = zoomTween.getId();

            // The callback runs before zoomTweenID is cleared, so IsZoomInProgress is still true
            // inside it and a map change started from it is ignored.
            zoomTween.setCompletionHandler((Transform tr) => {

                // Call zoom callback if any
                if (zoomCallback != null) {
                    zoomCallback();
                }

                zoomTweenID = 0;
                zoomCallback = null;
            });
        }

        /// <summary>
        /// Opens the overlay from zoomTarget by tweening Zoom from 0 up to 6; it can't be
        /// cancelled, carries no callback and hides the overlay when it ends.
        /// </summary>
        void ZoomOutFrom(Vector3 zoomTarget, float duration = 0.75f) {
            allowZoomCancel = false;
            zoomCallback = null;

            // Stop zoom tween if one is happening
            if (zoomTweenID != 0) {
                GoKitLite.instance.stopTween(zoomTweenID);
            }

            // Set zoom to 0%
            zoomFill.Zoom = 0f;
            zoomFill.gameObject.SetActive(true);
            zoomFill.Wrapper.gameObject.SetActive(true);

            Vector3 levelNodeScreenPos = currentMap.MapCamera.WorldToViewportPoint(zoomTarget);
            Vector3 levelNodeScreenPosInGui = guiCamera.ViewportToWorldPoint(levelNodeScreenPos);
            zoomFill.Wrapper.position = new Vector3(levelNodeScreenPosInGui.x,
                levelNodeScreenPosInGui.y, zoomFill.Wrapper.position.z);

            FloatTweenProperty zoomProperty = new FloatTweenProperty(zoomFill, "Zoom", 6.0f, false);

            GoKitLite.Tween zoomTween = GoKitLite.instance.propertyTween(zoomProperty, duration).
                setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

            zoomTweenID = zoomTween.getId();

            zoomTween.setCompletionHandler((Transform tr) => {

                zoomTweenID = 0;

                zoomFill.gameObject.SetActive(false);
                zoomFill.Wrapper.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// True from the start of any zoom until its completion handler or CancelZoom resets the
        /// ID.
        /// </summary>
        public bool IsZoomInProgress() {
            return zoomTweenID != 0;
        }

        void CancelZoom() {
            // The GoKitLite and wrapper checks matter because OnDestroy also calls this while the
            // scene may be tearing down.
            if (zoomTweenID != 0) {

                if (GoKitLite.HasInstance) {
                    GoKitLite.instance.stopTween(zoomTweenID);
                }
                zoomTweenID = 0;
                zoomCallback = null;

                if (zoomFill != null) {
                    if (zoomFill.HasWrapper) {
                        zoomFill.Wrapper.gameObject.SetActive(false);
                    }
                    zoomFill.gameObject.SetActive(false);
                }
            }

            // The zoom sound is stopped even when no tween was running.
            if (zoomPlayingSound != null && zoomPlayingSound.isPlaying) {
                zoomPlayingSound.Stop();
            }
        }

        public void VisualizeClick(Vector3 worldPos, NavMeshPathStatus pathStatus) {

            // PathComplete and any unlisted status use the normal emitter with the walkable
            // colour; PathPartial keeps that emitter with the partial colour; PathInvalid switches
            // to the unpassable emitter in the non-walkable colour.
            ParticleSystem effectToPlay = clickEffectEmitter;

            Color emitColor;
            switch (pathStatus) {
                case NavMeshPathStatus.PathComplete:
                default:
                    emitColor = walkableEffectColor;
                    break;

                case NavMeshPathStatus.PathPartial:
                    emitColor = partiallyWalkableEffectColor;
                    break;

                case NavMeshPathStatus.PathInvalid:
                    emitColor = nonWalkableEffectColor;
                    effectToPlay = unpassableClickEffectEmitter;
                    break;
            }

            if (effectToPlay != null) {

                Vector3 normal = Vector3.up;
                int terrainID;
                // Casts from 1 unit above the click; the position and normal it finds replace
                // worldPos and normal. The debug line is green when terrain was hit and red when
                // not.
                bool onLevelTerrain = PlaceOnTerrain.GetTerrainPlacement(
                        worldPos + new Vector3(0f, 1f, 0f), out worldPos, out normal, out terrainID, terrainLayer);
                if (onLevelTerrain) {
                    Debug.DrawLine(worldPos, worldPos + normal * 3f, Color.green, 1f);
                }
                else {
                    Debug.DrawLine(worldPos, worldPos + normal * 3f, Color.red, 1f);
                }

                // Emits exactly one particle half a unit off the surface along the normal, with no
                // velocity and the emitter's constant start size and lifetime.
                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

                // Off ground a bit
                emitParams.position = worldPos + normal * 0.5f;

                emitParams.velocity = Vector3.zero;

                emitParams.startSize = effectToPlay.main.startSize.constant;

                emitParams.startLifetime = effectToPlay.main.startLifetime.constant;

                emitParams.startColor = emitColor;

                effectToPlay.Emit(emitParams, 1);
            }
        }

        public void SetAvatarWarping(bool enabled) {
            AvatarWarping = enabled;
        }

        internal void ConsumeLevelQueue() {
            HandleLevelQueue();
        }

        void HandlePlayerPet() {
            // A pet ID of 0 means no pet: an existing pet is removed through DynamicMapObject and
            // nothing new spawns.
            int petCardID = PlayerPets.CurrentPlayerPetID;

            if (petCardID == 0 && PlayerPet.HasInstance) {
                DynamicMapObject.DestroyDynamic(PlayerPet.Instance.gameObject);
                return;
            }

            if (petCardID != 0) {
                // A pet is spawned only when none exists or the existing one has another card ID;
                // the same ID keeps the current pet.
                if (!PlayerPet.HasInstance || PlayerPet.Instance.PetCardID != petCardID) {
                    // Person has different pet card, change
                    if (PlayerPet.HasInstance) {
                        DynamicMapObject.DestroyDynamic(PlayerPet.Instance.gameObject);
                    }

                    var petAsset = PlayerPets.Instance.GetPetAsset(PlayerPets.CurrentPlayerPetAssetID);
                    if (petAsset != null && petAsset.mapPetPrefab != null) {
                        // Instantiate pet at avatar
                        GameObject petCopy = Instantiate(petAsset.mapPetPrefab);

                        // Set player pet card ID
                        petCopy.GetComponent<PlayerPet>().PetCardID = petCardID;

                        // Set dynamic prefab path
                        DynamicMapObject dynamicMapObj = petCopy.GetComponent<DynamicMapObject>();
                        if (dynamicMapObj != null) {
                            // The stored path is the pet folder plus the prefab name, so the path
                            // only matches when the prefab lives in that folder.
                            dynamicMapObj.prefabPath = "PetAssets/Prefabs/" + petAsset.mapPetPrefab.name;
                        }
                        else {
                            Debug.LogError("Map pet needs to have DynamicMapObject-component!");
                        }

                        Vector3 spawnPos = AvatarNavigator.Instance.transform.position;
                        // The spawn point is a random horizontal offset of up to 6 units from the
                        // avatar at the avatar's height, snapped to the nearest NavMesh point
                        // within 7 units in the Walkable area or area 4; if no point is found the
                        // unsnapped offset is used.
                        Vector3 spawnTarget = spawnPos + UnityEngine.Random.insideUnitSphere * 6f;
                        spawnTarget.y = spawnPos.y;

                        int agentMask = 1 << NavMesh.GetAreaFromName("Walkable") | 1 << 4;
                        NavMeshHit hitOut;
                        if (NavMesh.SamplePosition(spawnTarget, out hitOut, 7f, agentMask)) {
                            spawnTarget = hitOut.position;
                        }

                        petCopy.transform.position = spawnTarget;
                    }

                }
            }
        }

        /// <summary>
        /// Hides the map while the inventory is open: the map camera, avatar and sun light are
        /// turned off and every enabled renderer in the map scene is disabled and remembered, and
        /// closing turns back on only those remembered renderers.
        /// </summary>
        void InventoryOpenedOrClosed(bool open) {
            if (currentMap != null) {
                // Disable / enable camera (renderers in MapCamera render texture could otherwise be visible)
                currentMap.MapCamera.gameObject.SetActive(!open);

                // Disable / enable avatar (transparent avatar could be visible from maps otherwise)
                AvatarNavigator.Instance.gameObject.SetActive(!open);

                if (currentMap.sunLight != null) {
                    currentMap.sunLight.enabled = !open;
                }

                if (open) {
                    // Inventory opened

                    if (mapRendererList == null) {
                        mapRendererList = new List<Renderer>(256);
                    }
                    if (rendererTempList == null) {
                        rendererTempList = new List<Renderer>(128);
                    }

                    var roots = SceneManager.GetSceneByName(currentSceneName).GetRootGameObjects();
                    foreach (var go in roots) {
                        // Root objects with any hide flags are skipped.
                        if (go.hideFlags != HideFlags.None) {
                            continue;
                        }

                        rendererTempList.Clear();
                        go.GetComponentsInChildren(false, rendererTempList);

                        // Remove disabled or otherwise uninteresting renderers..
                        for (int i = rendererTempList.Count - 1; i >= 0; i--) {
                            if (!rendererTempList[i].enabled) {
                                rendererTempList.RemoveAt(i);
                            }
                        }

                        mapRendererList.AddRange(rendererTempList);
                    }

                    foreach (var renderer in mapRendererList) {
                        renderer.enabled = false;
                    }

                    if (Game.IsDebugBuild) {
                        MonoBehaviour.print(" --- FOUND " + mapRendererList.Count + " map renderers!");
                    }
                }
                else {
                    // Inventory closed, re-render map ..
                    foreach (var renderer in mapRendererList) {
                        // Renderers destroyed while the inventory was open are skipped.
                        if (renderer != null && renderer.gameObject != null) {
                            renderer.enabled = true;
                        }
                    }

                    mapRendererList.Clear();
                    rendererTempList.Clear();

                    // Re-add player pet in case it was destroyed from dynamic object list
                    HandlePlayerPet();
                }
            }
        }

        void FixedUpdate() {
            // Fixed delta time builds up between saves and feeds the unsaved-time check in
            // OnDestroy.
            gameTimeSinceLastSave += Time.fixedDeltaTime;
        }

        /// <summary>
        /// Renderers this class disabled when the inventory opened, kept until it closes; its size
        /// 256 is only an initial capacity.
        /// </summary>
        private List<Renderer> mapRendererList;
        /// <summary>
        /// Scratch buffer reused for each root object's renderer search so no new list is allocated
        /// each time.
        /// </summary>
        private List<Renderer> rendererTempList;

        /// <summary>
        /// Set by QueueExitAfterMapChange and consumed after the next map scene change completes.
        /// </summary>
        private bool queuedAutoExit;
        public void QueueExitAfterMapChange() {
            queuedAutoExit = true;
        }

        void CheckQueuedAutoExit() {
            if (queuedAutoExit) {
                Debug.Log("Auto-exiting player now..");
                // The flag is cleared after the exit call, so the exit runs once per request.
                Ekapeli.EkapeliInstance.ExitPlayer();
                queuedAutoExit = false;
            }
        }
    }
}
