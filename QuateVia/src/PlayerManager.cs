/*
 * Runs a screen that lists player cards or group cards under one layout parent and applies bulk
 * actions to whichever cards have their selection toggle on. ShowTabContents is the single path
 * for every tab switch and refresh: it rebuilds the list from the current user's current group,
 * the archived group or the user's group list, and then reapplies the sort stored in PlayerPrefs
 * under a per-user key. The chosen sort is written back before each user-driven rebuild and on
 * destroy. Archiving edits a static list of archived IDs and mirrors it into the archived group,
 * which is saved to file and, for non-local users, queued to the server. Selected cards are
 * gathered into elementsBeingProcessed, which the archive, group removal, rename and level queue
 * actions all refill and then read from their later callbacks.
 */
using QuateVia;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.user;
using QuateVia.ui.menus;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Game module for the player manager screen; ExitModule always returns true, so the module never
/// blocks leaving.
/// </summary>
public class PlayerManager : GameModule
{
    /// <summary>
    /// Selection makes the bulk action buttons interactable through UpdateButtonsState, and Normal
    /// disables them. The field starts as Selection, but Start sets Normal before anything is
    /// listed.
    /// </summary>
    public enum PlayerManagerMode
    {
        Normal,
        Selection
    }
    public enum PlayerManagerTab
    {
        PlayersTab,
        GroupsTab,
        ArchiveTab,
    }
    /// <summary>
    /// Chooses which players ListPlayers keeps. ALL is grouped with ARCHIVED when
    /// showingArchivedPlayers is set, but it skips neither the archived nor the active filter.
    /// </summary>
    enum PlayerType
    {
        ALL,
        ACTIVE,
        ARCHIVED,
    }
    /// <summary>
    /// The scene is loaded additively by this name and then looked up again by the same name, so
    /// the name must match the scene as it appears in the build.
    /// </summary>
    public const string EXPANDED_CARD_SCENE = "PlayerManagerExpandedCard";

    // Public
    [Header("Player Manager")]
    public GameObject playerCardPrefab;
    public GameObject groupCardPrefab;
    [SerializeField]
    private GameObject infoCardPrefab;
    public RectTransform PlayersList;
    /// <summary>
    /// Created lazily by UpdateArchivedPlayersInfoCard as the last child of PlayersList. It is
    /// reset to null before each list rebuild, because the rebuild destroys every child of
    /// PlayersList, this card included.
    /// </summary>
    [NonSerialized]
    private GameObject infoCard;

    public QuateVia.playerselector.PlayerGroupList playerGroupList;

    [Header("Optional Sorting Buttons")]
    [SerializeField]
    private GameObject correctPercentageSortButton;
    [SerializeField]
    private GameObject alertLevelSortButton;

    //Sidebar tabs
    [Header("Sidebar Tabs")]
    public GameObject[] playersTabObjects;
    public GameObject playersTabHighlight;
    public GameObject[] groupsTabObjects;
    public GameObject groupsTabHighlight;
    public GameObject[] archiveTabObjects;
    public GameObject archiveTabHighlight;
    public GameObject newPlayerGroupButton; // Specific case
    public GameObject removePlayerGroupButton; // Specific case
    public GameObject sharePlayerGroupButton; // Specific case
    #region Archived Players

    private const string archivedPlayersFileName = "ArchivedPlayers";
    /// <summary>
    /// Static, so the list is shared by every instance and survives scene reloads. Null means "not
    /// read yet": IsArchived reads it lazily, and ResetArchivedList forces a re-read. Entries are
    /// kept free of duplicates by every method that adds to the list.
    /// </summary>
    private static List<long> archivedPlayerIDs;
    /// <summary>
    /// Archived group loaded from the current user. SaveArchivedPlayers reloads it before
    /// reconciling it against archivedPlayerIDs, and ListPlayers takes the archive tab's players
    /// from it.
    /// </summary>
    private static PlayerGroup archivedPlayersGroup;
    /// <summary>
    /// Set by ListPlayers. ArchiveSelectedPlayers uses it to decide whether the selection is
    /// archived (with confirmation) or unarchived (without confirmation).
    /// </summary>
    private bool showingArchivedPlayers;

    #endregion Archived Players

    #region Sorting Rules

    /// <summary>
    /// Every PlayerManagerSort found in the scene at Start. A sorter whose sortValue is nonzero
    /// counts as the active one; Sort zeroes all the others.
    /// </summary>
    private PlayerManagerSort[] sortFields;
    public PlayerManagerSort firstSort;
    public ScrollRect scrollRect;

    #endregion Sorting Rules

    #region Upper Panels

    [Header("Upper Panels")]
    public GameObject sortingPanel;
    public GameObject actionPanel;

    public GameObject archiveViewActionPanel;
    public Transform archiveViewActionButtons;

    public GameObject groupActionPanel;

    public GameObject sortingButton;
    public GameObject selectAllButton;
    public GameObject archiveButton;
    public GameObject unarchiveButton;
    public GameObject sharePlayersButton;
    public GameObject groupSelectorButton;
    public GameObject renameGroupButton;
    public GameObject renamePlayerButton;
    public GameObject levelQueueButton;

    #endregion Upper Panels

    [Header("Background")]
    public Camera mainCamera;
    public Color playersBackColor;
    public Color archivedPlayersBackColor;
    public Color groupsBackColor;
    [SerializeField]
    private CanvasGroup mainCanvasGroup;
    [SerializeField]
    float mainCanvasFade = 0.7f;

    [Space]
    [SerializeField]
    private GameObject progressIndicator;
    private GameObject expandedCardScreen = null;
    private PlayerManagerExpandedElement expandedCard = null;

    // Non-public
    private List<PlayerManagerElement> playerElements = new List<PlayerManagerElement>();
    /// <summary>
    /// True from the moment archiving or unarchiving starts until ArchiveAnimationRoutine finishes.
    /// While it is set, ArchiveSelectedPlayers returns at once, so a second batch cannot overwrite
    /// elementsBeingProcessed while the fade-out still reads it.
    /// </summary>
    private bool currentlyArchiving;
    /// <summary>
    /// Shared batch of selected cards. It is refilled by GetSelectedElements for archiving, group
    /// removal, group sharing, renaming and level queue editing, and later callbacks read it, so
    /// starting another action replaces the batch they see.
    /// </summary>
    private List<PlayerManagerElement> elementsBeingProcessed = new List<PlayerManagerElement>();
    /// <summary>
    /// Counts group removal callbacks against elementsBeingProcessed.Count to detect when the whole
    /// batch has answered.
    /// </summary>
    private int elementsProcessed;
    /// <summary>
    /// Counts failed removals in the current batch; any nonzero value makes the final callback show
    /// an error dialog.
    /// </summary>
    private int elementsProcessedWithErrors;

    /// <summary>
    /// GoKitLite id of the running dim or restore tween; 0 means no tween is running. Each tween's
    /// completion handler resets it to 0.
    /// </summary>
    private int backgroundDimTweenID = 0;
    private PlayerManagerMode currentMode = PlayerManagerMode.Selection;
    private PlayerManagerTab currentTab = PlayerManagerTab.PlayersTab;

    /// <summary>
    /// Keyed by player ID. It also stores null results, so a missing thumbnail is looked up only
    /// once per manager instance.
    /// </summary>
    private Dictionary<long, Texture> thumbnailCache = new Dictionary<long, Texture>();

    // Const
    private const string SETTING_KEY_SORTING_ORDER = "playerManagerSorting";
    private const string SETTING_KEY_SORTING_DIR = "playerManagerSortingDir";


    /// <summary>
    /// Every assignment closes the sorting panel and re-evaluates which bulk action buttons are
    /// interactable.
    /// </summary>
    public PlayerManagerMode CurrentMode
    {
        get
        {
            return currentMode;
        }
        set
        {
            currentMode = value;
            sortingPanel.SetActive(false);
            UpdateButtonsState();
        }
    }
    /// <summary>
    /// The setter only moves the sidebar highlight; the list itself is rebuilt by ShowTabContents,
    /// which sets this first.
    /// </summary>
    public PlayerManagerTab CurrentTab { 
        get
        {
            return currentTab;
        }
        set
        {
            currentTab = value;
            playersTabHighlight.SetActive(value == PlayerManagerTab.PlayersTab);
            groupsTabHighlight.SetActive(value == PlayerManagerTab.GroupsTab);
            archiveTabHighlight.SetActive(value == PlayerManagerTab.ArchiveTab);
        } 
    }

    /// <summary>
    /// Returns true if the player is archived.
    /// NOTE: not the same as not being in the current group.
    /// </summary>
    public static bool IsArchived(long playerID)
    {
        // Lazy first read, so IsArchived works from other screens before any PlayerManager has
        // started.
        if (archivedPlayerIDs == null)
        {
            ReadArchivedPlayers();
        }

        return archivedPlayerIDs.Contains(playerID);
    }

    /// <summary>
    /// Loads the expanded card scene additively and takes the first root object with a Canvas as
    /// the expanded card screen. If no such object is found, expandedCardScreen or expandedCard
    /// stays null, and ExpandCard then ignores every call.
    /// </summary>
    private IEnumerator LoadExpandedCardScene()
    {
        //Load up the expanded card scene
        yield return SceneManager.LoadSceneAsync(PlayerManager.EXPANDED_CARD_SCENE, LoadSceneMode.Additive);
        var cardScene = SceneManager.GetSceneByName(PlayerManager.EXPANDED_CARD_SCENE);
        GameObject[] objects = cardScene.GetRootGameObjects();
        foreach (GameObject obj in objects)
        {
            Canvas canvasCondidate = obj.GetComponent<Canvas>();
            if (canvasCondidate != null)
            {
                // Assign the canvas to receive input only in OUR GUI camera (or it'll be grabbed by the game player)
                canvasCondidate.worldCamera = Game.GetGUICamera();
                // Only the first canvas root is used; any later root canvases in that scene are
                // ignored.
                expandedCardScreen = obj;
                break;
            }
        }
            
        if (expandedCardScreen == null)
        {
            Debug.LogError("Didn't find our expanded card canvas!");
            yield break;
        }

        expandedCard = expandedCardScreen.GetComponentInChildren<PlayerManagerExpandedElement>(true);
        if (expandedCard == null)
        {
            Debug.LogError("Didn't find the expanded card instance!");
            yield break;
        }

        // Both objects start hidden; ExpandCard shows the screen, and the stats routine shows the
        // card once data is ready.
        expandedCardScreen.SetActive(false);
        expandedCard.gameObject.SetActive(false);

        //Destroy the pre-baked player card on the expanded element (we don't need it)
        if (expandedCard.dummyPlayerCard != null)
        {
            // The expanded element receives its content through SetupExpandedCard from a real list
            // card, so the baked placeholder card is destroyed and its reference cleared.
            GameObject.Destroy(expandedCard.dummyPlayerCard.gameObject);
            expandedCard.dummyPlayerCard = null;
        }
    }

    private void Awake()
    {
        // The scene loads asynchronously, so Start and early ExpandCard calls can run before the
        // expanded card exists; ExpandCard logs and returns in that case.
        StartCoroutine(LoadExpandedCardScene());
        // Any player deletion rebuilds the current tab; the handler is removed in OnDestroy so a
        // destroyed manager stays unreferenced by the static event.
        QuateVia.player.PlayerHandler.PlayerDeletedEvent += OnPlayerDeleted;
    }

    private void Start()
    {
        // Resets time scale in case a previous screen paused the game, except while the test robot
        // is running.
        if(!Ekapeli.EkapeliInstance.testRobotActive)
        {
            Time.timeScale = 1.0f;
        }

        // Each optional sort button appears only when a stats provider exists and reports support
        // for that kind of sorting.
        correctPercentageSortButton.SetActive
        (
            GameSettings.PlayerStatsProvider != null
            &&
            GameSettings.PlayerStatsProvider.showCorrectPercentageSorting
        );
        alertLevelSortButton.SetActive
        (
            GameSettings.PlayerStatsProvider != null
            && 
            GameSettings.PlayerStatsProvider.SupportsAlerts()
        );

        // Find out what fields the user can sort by
        sortFields = FindObjectsOfType<PlayerManagerSort>();

        // Runs after the sorters are collected and before listing, so the selection buttons start
        // disabled and the sorting panel closed.
        CurrentMode = PlayerManagerMode.Normal;

        // Must come before SwitchToPlayersTab: ListPlayers and UpdateArchivedPlayersInfoCard read
        // archivedPlayerIDs and archivedPlayersGroup.
        ReadArchivedPlayers();

        progressIndicator.SetActive(false);

        // Passing null hides the expanded card and removes the escape handler; if the card scene
        // is still loading, the call only logs.
        ExpandCard(null);

        // Passing false skips SaveSortingOrder, so the sorters' initial values are not written
        // over the stored preference before ChooseSortingField has loaded it.
        SwitchToPlayersTab(false);

        // Local users have no group features: the group buttons and every groups tab object are
        // hidden.
        if (UserHandler.Instance.CurrentUser.isLocal)
        {
            SetGroupButtonsVisibility(false);

            foreach (GameObject go in groupsTabObjects)
            {
                go.SetActive(false);
            }
        }

        if(renamePlayerButton != null)
        {
            renamePlayerButton.SetActive(GameSettings.playerCreation.allowRenamingPlayers);
        }

        if(levelQueueButton != null)
        {
            levelQueueButton.SetActive(GameSettings.uiSettings.userEditableLevelQueue);
        }

        // Set up the button in the archived view separately, we don't ever destroy the original
        GameObject copy = Instantiate(selectAllButton);
        // Copies of the select-all and sorting buttons are placed in the archive view's button
        // row. Both are inserted at index 0, so the sorting copy ends up first and the select-all
        // copy second. The originals stay in actionPanel.
        copy.transform.SetParent(archiveViewActionButtons, false);
        copy.transform.SetSiblingIndex(0);
        copy = Instantiate(sortingButton);
        copy.transform.SetParent(archiveViewActionButtons, false);
        copy.transform.SetSiblingIndex(0);
    }

    /// <summary>
    /// Saves the sort choice, stops a running dim tween and unsubscribes from player deletion. The
    /// tween is stopped only if GoKitLite still has an instance, since it may already be gone
    /// during scene teardown.
    /// </summary>
    private void OnDestroy()
    {
        // Sorting saving
        SaveSortingOrder();

        if (backgroundDimTweenID > 0 && GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(backgroundDimTweenID, false);
            backgroundDimTweenID = 0;
        }

        QuateVia.player.PlayerHandler.PlayerDeletedEvent -= OnPlayerDeleted;
    }

    /// <summary>
    /// Updates the state of all the selection mode buttons, call when the player
    /// selects someone etc.
    /// </summary>
    private void UpdateButtonsState()
    {
        // Buttons are interactable only in Selection mode. The rename buttons additionally need
        // exactly one selected card; that count is read at the moment of the mode change, because
        // within this class the method runs from the CurrentMode setter.
        bool enable = (CurrentMode == PlayerManagerMode.Selection);

        archiveButton.GetComponent<Button>().interactable = enable;
        unarchiveButton.GetComponent<Button>().interactable = enable;
        groupSelectorButton.GetComponent<Button>().interactable = enable;
        if (sharePlayersButton != null)
            sharePlayersButton.GetComponent<Button>().interactable = enable;
        if (removePlayerGroupButton != null)
            removePlayerGroupButton.GetComponent<Button>().interactable = enable;
        if (sharePlayerGroupButton != null)
            sharePlayerGroupButton.GetComponent<Button>().interactable = enable;
        if (renameGroupButton != null)
            renameGroupButton.GetComponent<Button>().interactable = enable && CountSelectedPlayers() == 1;
        if (renamePlayerButton != null)
            renamePlayerButton.GetComponent<Button>().interactable = enable && CountSelectedPlayers() == 1;
        if (levelQueueButton != null)
            levelQueueButton.GetComponent<Button>().interactable = enable;
    }

    /// <summary>
    /// If paplayer is enabled (online player) player can create and manage private
    /// player groups
    /// </summary>
    private void SetGroupButtonsVisibility(bool active)
    {
        // Each button is optional in the scene, so each one is null-checked before it is shown or
        // hidden.
        if (groupSelectorButton != null)
            groupSelectorButton.SetActive(active);
        if (newPlayerGroupButton != null)
            newPlayerGroupButton.SetActive(active);
        if (removePlayerGroupButton != null)
            removePlayerGroupButton.SetActive(active);
        if (sharePlayerGroupButton != null)
            sharePlayerGroupButton.SetActive(active);
        if (sharePlayersButton != null)
            sharePlayersButton.SetActive(active);
        if (renameGroupButton != null)
            renameGroupButton.SetActive(active);
    }

    /// <summary>
    /// Switch to the Players tab
    /// </summary>
    public void SwitchToPlayersTab(bool userInitiated)
    {
        // The sort choice is saved only for user-initiated switches; Start calls this with false
        // before any preference has been loaded.
        if (userInitiated)
            SaveSortingOrder();
        
        actionPanel.SetActive(true);
        groupActionPanel.SetActive(false);

        ShowTabContents(PlayerManagerTab.PlayersTab);
    }

    /// <summary>
    /// Switch to the Archive tab
    /// </summary>
    public void SwitchToArchiveTab()
    {
        // Saved first because ShowTabContents ends in ChooseSortingField, which reads the
        // preference back from PlayerPrefs.
        SaveSortingOrder();
      
        actionPanel.SetActive(true);
        groupActionPanel.SetActive(false);

        ShowTabContents(PlayerManagerTab.ArchiveTab);
    }

    /// <summary>
    /// Switch to Groups tab
    /// </summary>
    public void SwitchToGroupsTab()
    {
        SaveSortingOrder();

        // The groups tab hides both player action panels, since ListGroups, unlike ListPlayers,
        // never toggles archiveViewActionPanel.
        actionPanel.SetActive(false);
        archiveViewActionPanel.SetActive(false);
        groupActionPanel.SetActive(true);

        ShowTabContents(PlayerManagerTab.GroupsTab);
    }

    /// <summary>
    /// Common path for every tab switch and refresh: it sets the tab, rebuilds the list, colours
    /// the camera background, sets the group buttons' visibility and reapplies the saved sort. The
    /// groups tab is left unsorted because ChooseSortingField returns early for it.
    /// </summary>
    private void ShowTabContents(PlayerManagerTab tab)
    {
        CurrentTab = tab;

        switch (CurrentTab)
        {
            case PlayerManagerTab.PlayersTab:
                ListPlayers(PlayerType.ACTIVE);
                mainCamera.backgroundColor = playersBackColor;
                // On the players tab, group buttons appear for online users only; the archive tab
                // always hides them.
                SetGroupButtonsVisibility(!UserHandler.Instance.CurrentUser.isLocal);
                break;

            case PlayerManagerTab.ArchiveTab:
                ListPlayers(PlayerType.ARCHIVED);
                mainCamera.backgroundColor = archivedPlayersBackColor;
                SetGroupButtonsVisibility(false);
                break;

            case PlayerManagerTab.GroupsTab:
                ListGroups();
                mainCamera.backgroundColor = groupsBackColor;
                SetGroupButtonsVisibility(!UserHandler.Instance.CurrentUser.isLocal);
                break;
        }

        ChooseSortingField();
    }

    /// <summary>
    /// Escape handler registered only while the expanded card is open. It returns true only after
    /// closing a visible expanded card and returns false otherwise.
    /// </summary>
    private bool OnEscPressed()
    {
        if ( expandedCard != null &&
             expandedCardScreen != null
             && expandedCardScreen.activeInHierarchy
             && expandedCard.gameObject.activeInHierarchy)
        {
            expandedCard.CloseExpandedCard();
            return true;
        }

        return false;
    }
    /// <summary>
    /// Show the card in the expanded view, using an animation
    /// </summary>
    public void ExpandCard(PlayerManagerElement card)
    {
        // Ignore during loading
        if (progressIndicator.activeSelf)
        {
            // The progress indicator doubles as a lock: while stats for one card load, every
            // further expand request, including a close with null, is ignored.
            return;
        }

        if(expandedCard == null || expandedCardScreen == null)
        {
            Debug.Log("The expanded card is not yet loaded, ignoring..");
            return;
        }

        // Null closes the view and removes the escape handler that the stats routine added when
        // the card opened.
        if (card == null)
        {
            // Disable escape
            GInput.OnEscapePressedEvent -= OnEscPressed;

            expandedCardScreen.SetActive(false);
            expandedCard.gameObject.SetActive(false);
            return;
        }

        // The screen is shown at once with the card hidden, and the indicator stays on until
        // UpdatePlayerStatsRoutine has set up the card.
        progressIndicator.SetActive(true);

        expandedCardScreen.SetActive(true);
        expandedCard.gameObject.SetActive(false);

        StartCoroutine(UpdatePlayerStatsRoutine(card, card.playerRef));
    }

    /// <summary>
    /// Opens the expanded card for the given list card. With no player or no stats provider it
    /// opens the card in the same frame. Otherwise it waits one frame, asks the provider to refresh
    /// stats if needed, and opens the card in the callback, re-initialising the list card first so
    /// both show the refreshed data.
    /// </summary>
    private IEnumerator UpdatePlayerStatsRoutine(PlayerManagerElement card, QuateVia.player.Player player)
    {
        if (player == null || GameSettings.PlayerStatsProvider == null)
        {
            // Path A - immigrant or no player stats provider, no stats updated
            GInput.OnEscapePressedEvent += OnEscPressed;
            // The escape handler is added just before showing the card so that escape closes it;
            // ExpandCard(null) removes the handler again.
            expandedCard.gameObject.SetActive(true);
            expandedCard.SetupExpandedCard(this, card);
            expandedCard.AnimateIn(card.transform.position);
            progressIndicator.SetActive(false);
            yield break;
        }


        // Path B - stats update is enabled
        yield return null;


        // Check if the player stats are up-to-date //
        bool forceUpdate = false;

        // With forceUpdate false, the provider decides whether a refresh is needed. A failed
        // refresh is only logged, and the card still opens with the data the player already has.
        GameSettings.PlayerStatsProvider.UpdatePlayerStatsIfRequired(player,
            delegate (bool success)
            {
                if (!success)
                {
                    Debug.LogError("Failed to update stats for player " + player.playerName + " / " + player.playerID + "!");
                }

                // Early exit
                if(expandedCard == null || gameObject.activeSelf == false)
                {
                    // The callback can arrive after the manager was disabled or the card scene
                    // unloaded; in that case nothing is touched.
                    return;
                }

                // Again, sometimes questions might answer late and corrupt the flow (beaware)
                card.Init(player, this);

                GInput.OnEscapePressedEvent += OnEscPressed;
                expandedCard.gameObject.SetActive(true);
                expandedCard.SetupExpandedCard(this, card);
                expandedCard.AnimateIn(card.transform.position);

                progressIndicator.SetActive(false);
            },
            forceUpdate);
    }

    /// <summary>
    /// Fades the main canvas towards mainCanvasFade over one second with cubic ease-out. Any
    /// running dim or restore tween is stopped first, and alpha is clamped into the range from
    /// mainCanvasFade to 1 so the tween starts from a value inside that range. For example, with a
    /// fade of 0.7 and a current alpha of 0.4, alpha jumps to 0.7 and the tween then has nothing
    /// left to move.
    /// </summary>
    public void DimBackground()
    {
        if (backgroundDimTweenID > 0 && GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(backgroundDimTweenID, false);
        }

        mainCanvasGroup.alpha = Mathf.Clamp(mainCanvasGroup.alpha, mainCanvasFade, 1.0f);
        FloatTweenProperty tweenProp = new FloatTweenProperty(mainCanvasGroup, "alpha", mainCanvasFade, false);
        GoKitLite.Tween tween = GoKitLite.instance.propertyTween(tweenProp, 1.0f)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);

        tween.setCompletionHandler(delegate (Transform trans)
        {
            backgroundDimTweenID = 0;
        });
        backgroundDimTweenID = tween.getId();
    }

    /// <summary>
    /// Mirror of DimBackground that eases alpha back to 1. The same clamp means a restore always
    /// starts no lower than mainCanvasFade.
    /// </summary>
    public void RestoreBackground()
    {
        if (backgroundDimTweenID > 0 && GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(backgroundDimTweenID, false);
        }

        mainCanvasGroup.alpha = Mathf.Clamp(mainCanvasGroup.alpha, mainCanvasFade, 1.0f);
        FloatTweenProperty tweenProp = new FloatTweenProperty(mainCanvasGroup, "alpha", 1.0f, false);
        GoKitLite.Tween tween = GoKitLite.instance.propertyTween(tweenProp, 1.0f)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
        tween.setCompletionHandler(delegate (Transform trans)
        {
            backgroundDimTweenID = 0;
        });
        backgroundDimTweenID = tween.getId();
    }

    /// <summary>
    /// Rebuilds the player card list. It sets the archive or unarchive button and the action panels
    /// for the type, destroys all current children of PlayersList, then creates a card for each
    /// player of the chosen source that passes the archived filter. For the active view, the
    /// archived-count info card is added at the end.
    /// </summary>
    private void ListPlayers(PlayerType playerType)
    {
        // ARCHIVED and ALL both mark the view as archived, so ArchiveSelectedPlayers then
        // unarchives the selection.
        showingArchivedPlayers = playerType == PlayerType.ALL || playerType == PlayerType.ARCHIVED;
        archiveButton.SetActive(playerType == PlayerType.ACTIVE);
        unarchiveButton.SetActive(playerType == PlayerType.ARCHIVED);

        CurrentMode = PlayerManagerMode.Normal;

        // The old info card is about to be destroyed with the other children, so the reference is
        // dropped here and recreated by UpdateArchivedPlayersInfoCard.
        infoCard = null;

        playerElements.Clear();

        // Check for ui options
        archiveViewActionPanel.SetActive(playerType == PlayerType.ARCHIVED);
        actionPanel.SetActive(playerType != PlayerType.ARCHIVED);

        for (int i = PlayersList.childCount - 1; i >= 0; i--)
        {
            // Iterates from the last child down so that indices stay valid as children are
            // removed.
            GameObject.DestroyImmediate(PlayersList.GetChild(i).gameObject); // not Destroy, play mode might be killed after this!
        }

        IEnumerable<QuateVia.player.Player> players;
        // The archive view takes its players from the archived group. GetPlayer can return null
        // for an ID it cannot resolve, and such IDs are skipped, so the card count can be lower
        // than the number of IDs in the group.
        if (playerType == PlayerType.ARCHIVED)
        {

            List<QuateVia.player.Player> listOfArchived = new List<QuateVia.player.Player>();

            for (int i = 0; i < archivedPlayersGroup.playerIDs.Count; i++)
            {
                var ply = archivedPlayersGroup.GetPlayer(archivedPlayersGroup.playerIDs[i]);
                if (ply != null)
                {
                    listOfArchived.Add(ply);
                }

            }
            players = listOfArchived;
        }
        else
        {
            // Players and ALL views list the current group's players; archived ones are filtered
            // out below for the ACTIVE view.
            players = UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers;
        }
        foreach (var player in players)
        {
            if (player == null) continue;

            // The membership test uses the static ID list rather than the group, so archiving or
            // unarchiving in this session is reflected without reloading the group.
            bool isArchived = archivedPlayerIDs.Contains(player.playerID);

            // Check for wrong type
            if ((playerType == PlayerType.ACTIVE && isArchived) ||
                 (playerType == PlayerType.ARCHIVED && !isArchived))
            {
                // Example: in the ACTIVE view, a current group with players 1, 2 and 3, where 2 is
                // archived, yields cards for 1 and 3 only.
                continue;
            }

            if (player != null)
            {
                // Load the local progress overview to reduce need for server queries if group features needed later
                if (player.progressOverview == null)
                {
                    // Loads only when no overview is present yet, so a rebuild does not reload
                    // overviews already in memory.
                    player.LoadLocalProgressOverview(true);
                }

                GameObject playerCardCopy = Instantiate(playerCardPrefab);

                PlayerManagerElement playerElement = playerCardCopy.GetComponent<PlayerManagerElement>();
                playerElement.Init(player, this);

                // Cards are appended in the source's order; ChooseSortingField reorders them
                // afterwards.
                playerCardCopy.transform.SetParent(PlayersList, false);

                playerElements.Add(playerElement);
            }
        }

        // Only the active view shows the info card with the count of the current group's players
        // that are archived.
        if(playerType == PlayerType.ACTIVE)
        {
            UpdateArchivedPlayersInfoCard();
        }
    }

    /// <summary>
    /// Rebuilds the list with one card per user group, sorted by name and skipping the default and
    /// archived groups. Each group card is given the archived group, so that card can take archived
    /// players into account.
    /// </summary>
    private void ListGroups()
    {
        CurrentMode = PlayerManagerMode.Normal;
        sortingPanel.SetActive(false);
        infoCard = null;
        playerElements.Clear();

        for (int i = PlayersList.childCount - 1; i >= 0; i--)
        {
            GameObject.DestroyImmediate(PlayersList.GetChild(i).gameObject); // not Destroy, play mode might be killed after this!
        }

        List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
        // Orders by name with string.CompareTo, which compares using the current culture.
        groups.Sort(delegate (PlayerGroup a, PlayerGroup b) { return a.groupName.CompareTo(b.groupName); });
        foreach (var group in groups)
        {
            if (group.isDefaultOrArchived)
            {
                continue;
            }

            GameObject playerCardCopy = Instantiate(groupCardPrefab);

            PlayerManagerElement playerElement = playerCardCopy.GetComponent<PlayerManagerElement>();
            playerElement.Init(group, this, archivedPlayersGroup);

            playerCardCopy.transform.SetParent(PlayersList, false);

            playerElements.Add(playerElement);
        }
    }

    /// <summary>
    /// How many elements are selected?
    /// </summary>
    /// <returns></returns>
    public int CountSelectedPlayers()
    {
        // Counts group cards as well as player cards, so the group actions reuse it; on an empty
        // list it returns 0.
        int count = 0;
        for (int i = 0; i < playerElements.Count; i++)
        {
            if (playerElements[i].selectionToggle.isOn)
                count++;
        }

        return count;
    }

    /// <summary>
    /// Clears the target list and fills it with the selected cards in their current list order, so
    /// index 0 is the topmost selected card.
    /// </summary>
    private void GetSelectedElements(ref List<PlayerManagerElement> selection)
    {
        selection.Clear();

        for (int i = 0; i < playerElements.Count; i++)
        {
            if (playerElements[i].selectionToggle.isOn)
                selection.Add(playerElements[i]);
        }
    }

    /// <summary>
    /// Acts as a toggle: if any card is unselected, every card is selected, and if all are already
    /// selected, every card is cleared. For example, with 3 cards and 1 selected, all 3 become
    /// selected; with all 3 selected, all are cleared. An empty list changes nothing.
    /// </summary>
    public void SelectAllPlayers()
    {
        int count = CountSelectedPlayers();

        bool state;

        // Do not use >, because count may contain 2 if single group view is enabled, but playerElements contains 1 item
        if (count < playerElements.Count && count >= 0)
            state = true;
        else
            state = false;

        for (int i = 0; i < playerElements.Count; i++)
        {
            playerElements[i].selectionToggle.isOn = state;
        }
    }

    public void ToggleSortingPanel()
    {
        sortingPanel.SetActive(!sortingPanel.activeSelf);
    }

    /// <summary>
    /// Clears every selection toggle before returning to Normal mode, which also disables the bulk
    /// buttons.
    /// </summary>
    public void ExitSelectionMode()
    {
        for (int i = 0; i < playerElements.Count; i++)
        {
            playerElements[i].selectionToggle.isOn = false;
        }

        CurrentMode = PlayerManagerMode.Normal;
    }

    /// <summary>
    /// Player IDs are collected inside the menu callback, so they reflect the selection at the
    /// moment the dialog opens. The dialog is told to hide the default group and is handed this
    /// manager.
    /// </summary>
    public void OpenPlayerGroupAssignmentDialog()
    {
        int selectedCount = CountSelectedPlayers();

        if (selectedCount > 0)
        {
            MenuManager.Instance.SwitchMenu("PlayerGroupAssignDialog",
                delegate (GameObject dialog) {

                    List<long> selectedPlayerIDs = new List<long>(selectedCount);
                    for (int i = 0; i < playerElements.Count; i++)
                    {
                        if (playerElements[i].selectionToggle.isOn)
                            selectedPlayerIDs.Add(playerElements[i].playerID);
                    }

                    PlayerGroupAssignDialog groupDialog = dialog.GetComponent<PlayerGroupAssignDialog>();
                    groupDialog.SelectedPlayers = selectedPlayerIDs;
                    groupDialog.ShowDefaultGroup = false;
                    groupDialog.Manager = this;
                    groupDialog.DialogPurpose = PlayerGroupAssignDialog.GroupDialogType.PlayerGroupAssignment;
                });
        }
    }


    /// <summary>
    /// Same ID collection as the group assignment dialog, but the share dialog is opened in
    /// player-sharing mode.
    /// </summary>
    public void OpenPlayerSharingDialog()
    {
        int selectedCount = CountSelectedPlayers();

        if (selectedCount > 0)
        {
            MenuManager.Instance.SwitchMenu("ShareDialog",
                delegate (GameObject dialog) {

                    List<long> selectedPlayerIDs = new List<long>(selectedCount);
                    for (int i = 0; i < playerElements.Count; i++)
                    {
                        if (playerElements[i].selectionToggle.isOn)
                            selectedPlayerIDs.Add(playerElements[i].playerID);
                    }
                    SharePlayersDialog groupDialog = dialog.GetComponent<SharePlayersDialog>();
                    groupDialog.SelectedIDs = selectedPlayerIDs;
                    groupDialog.DialogPurpose = SharePlayersDialog.ShareDialogType.SharePlayers;
                });
        }
    }

    /// <summary>
    /// Group sharing reads groupRef from each selected card, so it relies on the groups tab being
    /// shown. The IDs are collected before the menu switch and captured by the callback.
    /// </summary>
    public void OpenGroupSharingDialog()
    {
        int selectedCount = CountSelectedPlayers();

        if (selectedCount > 0)
        {
            GetSelectedElements(ref elementsBeingProcessed);

            List<long> selection = new List<long>(elementsBeingProcessed.Count);
            foreach (var element in elementsBeingProcessed)
            {
                selection.Add(element.groupRef.groupID);
            }

            MenuManager.Instance.SwitchMenu("ShareDialog",
                delegate (GameObject dialog) {
                    SharePlayersDialog groupDialog = dialog.GetComponent<SharePlayersDialog>();
                    groupDialog.SelectedIDs = selection;
                    groupDialog.DialogPurpose = SharePlayersDialog.ShareDialogType.SharePlayerGroups;
                });
        }
    }

    /// <summary>
    /// Group removal needs the user to confirm; cancelling leaves the selection untouched.
    /// </summary>
    public void ConfirmDeleteGroups()
    {
        int selectedCount = CountSelectedPlayers();

        if (selectedCount > 0)
        {
            MenuManager.Instance.ShowConfirmDialog(Language.Get("playerGroups_removeGroup"), Language.Get("playerGroups_confirmRemoveGroup"),
                delegate (bool result)
                {
                    if (result)
                    {
                        PerformDeleteGroups();
                    }
                }
            );
        }
    }

    /// <summary>
    /// Opens a progress dialog, resets the counters, and queues one server removal per selected
    /// card that has a group. RemoveGroupsCallback closes the dialog once the callback count
    /// reaches the batch size.
    /// </summary>
    private void PerformDeleteGroups()
    {
        ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressUpdatingGroups"), true, false);

        elementsProcessed = 0;
        elementsProcessedWithErrors = 0;
        GetSelectedElements(ref elementsBeingProcessed);

        for (int i = 0; i < elementsBeingProcessed.Count; i++)
        {
            PlayerManagerElement card = elementsBeingProcessed[i];
            
            if (card.groupRef != null)
            {
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.RemovePlayerGroup(card.groupRef, new GameServer.RemovePlayerGroupCallback(RemoveGroupsCallback));
                }, 10d);
            }
        }
    }

    /// <summary>
    /// Called once per queued removal, in any order. When the count reaches the batch size, it
    /// closes the progress dialog, reloads the current group and falls back to the default group if
    /// that group is gone, rebuilds the tab and the group selector, and reports errors. For
    /// example, with 3 groups removed and one failure, the third callback ends the batch with
    /// elementsProcessedWithErrors at 1 and shows the error dialog.
    /// </summary>
    private void RemoveGroupsCallback(GraphoStatusCode result, PlayerGroup removedGroup)
    {
        elementsProcessed++;

        if (result != GraphoStatusCode.GRAPHO_SUCCESS)
        {
            Debug.LogError("Failed to remove player group " + removedGroup.groupName + "," + removedGroup.groupID + " on the server: " + result);
            elementsProcessedWithErrors++;
        }
        else
        {
            Debug.Log(" - Removed group " + removedGroup.groupName + ", " + elementsProcessed + "/" + elementsBeingProcessed.Count);
        }

        if (elementsProcessed >= elementsBeingProcessed.Count)
        {
            ProgressDialogUI.CloseProgressDialog();
            Debug.Log("All selected groups removed, errors: " + elementsProcessedWithErrors);

            // Select the failover group
            var group =  UserHandler.Instance.CurrentUser.LoadPlayerGroup(
             UserHandler.Instance.CurrentUser.CurrentGroup.groupID);
            if(group == null)
                group = UserHandler.Instance.CurrentUser.LoadDefaultGroup();

            UserHandler.Instance.CurrentUser.CurrentGroup = group;
            // Rebuilds the current tab through the same path the group selector uses, saving the
            // sort choice first.
            OnPlayerGroupChanged(group.groupID);

            // Reload other elements that visualise the groups
            playerGroupList.PopulateList();

            if (elementsProcessedWithErrors > 0)
            {
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups"), null);
            }

            // Emptied only after the last callback, because the completion check compares against
            // this list's count.
            elementsBeingProcessed.Clear();
        }
    }

    /// <summary>
    /// Called by the player group selector, so that the player cards can be updated
    /// </summary>
    public void OnPlayerGroupChanged(long groupID)
    {
        // Saves the sort choice before rebuilding, since the rebuild reapplies whatever is stored
        // in PlayerPrefs.
        if (Game.IsDebugBuild)
        {
            Debug.Log("PlayerManager: Switching to player group " + groupID);
        }
        SaveSortingOrder();
        ShowTabContents(CurrentTab);
    }

    /// <summary>
    /// Deletions can happen elsewhere, so the current tab is rebuilt from the group data rather
    /// than by removing a single card.
    /// </summary>
    private void OnPlayerDeleted(QuateVia.player.Player player)
    {
        if (Game.IsDebugBuild && player != null)
        {
            Debug.Log("PlayerManager: Player was deleted, refreshing: " + player.playerName);
        }
        SaveSortingOrder();
        ShowTabContents(CurrentTab);
    }

    /// <summary>
    /// Replaces the static list with a fresh, duplicate-free copy of the archived group's IDs. If
    /// the group holds no IDs, it tries the older per-user text file and, when that file yields
    /// IDs, writes them into the group. If the user has no archived group, the list stays empty and
    /// the group reference is null.
    /// </summary>
    private static void ReadArchivedPlayers()
    {
        // Fetch the archived players group from filesystem / server
        archivedPlayerIDs = new List<long>();
        archivedPlayersGroup = UserHandler.Instance.CurrentUser.LoadArchivedGroup();

        if (archivedPlayersGroup != null)
        {
            // Add all the archived player IDs, but only once
            foreach (var player in archivedPlayersGroup.playerIDs)
            {
                if (!archivedPlayerIDs.Contains(player))
                    archivedPlayerIDs.Add(player);
            } 

            // If no player IDs were found from the new format containing name + ID, check if the file
            // still has the legacy file that only contained IDs.
            if (archivedPlayerIDs.Count <= 0)
            {
                // Runs only when the group itself holds no IDs, so a non-empty group always takes
                // precedence over the text file.
                ReadArchivedPlayersOld();

                // Save to the new file
                if (archivedPlayerIDs.Count > 0)
                    SaveArchivedPlayers();
            }
        }
    }

    /// <summary>
    /// Reads the older archive format: a per-user text file with one player ID per line. Lines that
    /// do not parse as a long are skipped, and IDs already in the list are not added again.
    /// </summary>
    private static void ReadArchivedPlayersOld()
    {
        try
        {
            var file = QuateVia.files.DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID, archivedPlayersFileName);

            if (file.Exists)
            {
                string[] lines = QuateVia.files.FileOperations.ReadTextLines(file, true);
                foreach (string line in lines)
                {
                    long id;
                    if (long.TryParse(line, out id))
                    {
                        if (!archivedPlayerIDs.Contains(id))
                            archivedPlayerIDs.Add(id);
                    }
                }
            }
        }
        catch (System.IO.IsolatedStorage.IsolatedStorageException ex)
        {
            // Storage and IO failures are logged by message only and leave the list as read so
            // far. FileNotFoundException has to be caught before IOException, which it derives
            // from.
            Debug.Log(ex.Message);
            return;
        }
        catch (System.IO.FileNotFoundException ex)
        {
            Debug.Log(ex.Message);
            return;
        }
        catch (System.IO.IOException ex)
        {
            Debug.Log(ex.Message);
            return;
        }
        catch (Exception ex)
        {
            // Any other failure is logged with its full exception, and reading stops without
            // rethrowing.
            Debug.LogException(ex);
            return;
        }
    }

    /// <summary>
    /// Reconciles the freshly loaded archived group with archivedPlayerIDs in both directions and
    /// writes only when something changed. For example, a group with IDs 1 and 2 and a list of 2
    /// and 3 loses 1 and gains 3. Local users save to file only; others also queue a server update,
    /// whose failure is only logged.
    /// </summary>
    private static void SaveArchivedPlayers()
    {
        archivedPlayersGroup = UserHandler.Instance.CurrentUser.LoadArchivedGroup();

        bool needsSync = false;

        // Remove archived players that are not in our archive anymore, by iterating in reverse
        if (archivedPlayersGroup.playerIDs.Count > 0)
        {
            // Iterates backwards so that removing an ID does not shift the entries still to be
            // checked.
            for (int i = archivedPlayersGroup.playerIDs.Count - 1; i >= 0; i--)
            {
                var id = archivedPlayersGroup.playerIDs[i];
                if (!archivedPlayerIDs.Contains(id))
                {
                    archivedPlayersGroup.RemovePlayer(id);
                    needsSync = true;
                }
            }
        }

        foreach (var item in archivedPlayerIDs)
        {
            if (!archivedPlayersGroup.ContainsPlayerID(item))
            {
                archivedPlayersGroup.playerIDs.Add(item);
                needsSync = true;
            }
        }

        if (needsSync)
        {
            if (UserHandler.Instance.CurrentUser.isLocal)
            {
                archivedPlayersGroup.SaveToFile();
            }
            else
            {
                // The file is written for online users too, so the local copy matches before the
                // server call runs.
                archivedPlayersGroup.SaveToFile();
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.UpdatePlayerGroup(archivedPlayersGroup,
                         delegate (GraphoStatusCode result, PlayerGroup group)
                         {
                             if (result != GraphoStatusCode.GRAPHO_SUCCESS)
                             {
                                 Debug.LogError("Failed to update archived players group on the server: " + result);
                             }
                         });
                }, 10d);
            }
        }
    }

    /// <summary>
    /// Single entry point for the archive button in both views. It returns while an earlier batch
    /// is still animating or when nothing is selected. Archiving goes through a confirmation
    /// dialog; unarchiving happens at once.
    /// </summary>
    public void ArchiveSelectedPlayers()
    {
        if (currentlyArchiving) return;
        GetSelectedElements(ref elementsBeingProcessed);

        // Do nothing if none selected
        if (elementsBeingProcessed.Count <= 0)
            return;

        // Archive or unarchive?
        if (!showingArchivedPlayers)
        {
            MenuManager.Instance.ShowConfirmDialog(Language.Get("playerManager_confirmPlayerDeleteTitle"), Language.Get("playerManager_confirmPlayerDeleteQuestion"),
                delegate (bool result)
                {
                    if (result)
                    {
                        ArchivePlayers();
                        // The mode is reset only on confirmation; cancelling keeps the selection
                        // and the Selection mode.
                        CurrentMode = PlayerManagerMode.Normal;
                    }
                    else
                    {
                        // No operation done
                    }
                }
            );
        }
        else
        {
            UnArchivePlayers();
            CurrentMode = PlayerManagerMode.Normal;
        }
    }

    /// <summary>
    /// Removes the selected IDs from the static list, persists them, and fades the cards out of the
    /// archive view. The archived-count card is not refreshed here, because the archive view has
    /// none.
    /// </summary>
    private void UnArchivePlayers()
    {
        currentlyArchiving = true;

        for (int i = 0; i < elementsBeingProcessed.Count; i++)
        {
            archivedPlayerIDs.Remove(elementsBeingProcessed[i].playerID);
        }

        SaveArchivedPlayers();
        StartCoroutine(ArchiveAnimationRoutine(false));
    }

    /// <summary>
    /// Adds each selected player's ID once, persists the list, and fades the cards out of the
    /// active view, then refreshes the archived-count card.
    /// </summary>
    private void ArchivePlayers()
    {
        currentlyArchiving = true;

        for (int i = 0; i < elementsBeingProcessed.Count; i++)
        {
            PlayerManagerElement element = elementsBeingProcessed[i];

            // Move this player to archived
            if (!archivedPlayerIDs.Contains(element.playerID))
                archivedPlayerIDs.Add(element.playerID);
        }

        SaveArchivedPlayers();
        StartCoroutine(ArchiveAnimationRoutine(true));
    }

    /// <summary>
    /// Disables input on the batch, fades each card's alpha by 4 per second for 0.25 seconds (so
    /// from 1 to about 0), then destroys the cards, removes them from playerElements and clears the
    /// batch. Clearing currentlyArchiving only at the end keeps a new batch from replacing the list
    /// mid-fade.
    /// </summary>
    public IEnumerator ArchiveAnimationRoutine(bool refreshArchivedCount)
    {
        for (int i = 0; i < elementsBeingProcessed.Count; i++)
        {
            elementsBeingProcessed[i].GetComponent<Button>().enabled = false;
            elementsBeingProcessed[i].GetComponent<Button>().interactable = false;
            elementsBeingProcessed[i].selectionToggle.interactable = false;
        }

        float time = 0.0f;

        /// Animate away
        while (time < 0.25f)
        {

            for (int i = 0; i < elementsBeingProcessed.Count; i++)
            {
                CanvasGroup cg = elementsBeingProcessed[i].CanvasGroup;
                if (cg.alpha > 0)
                    cg.alpha -= 4.0f * Time.deltaTime;
            }
            time += Time.deltaTime;

            yield return null;
        }

        for (int i = 0; i < elementsBeingProcessed.Count; i++)
        {
            PlayerManagerElement elem = elementsBeingProcessed[i];

            if (elem != null)
            {
                GameObject.Destroy(elem.gameObject);
            }

            // Removes the element from playerElements even if its object is already gone, so the
            // selection count does not include it.
            playerElements.Remove(elem);
        }

        elementsBeingProcessed.Clear();

        currentlyArchiving = false;

        // Change the archive view icon if user added new archived
        if (refreshArchivedCount)
        {
            UpdateArchivedPlayersInfoCard();
        }
    }

    /// <summary>
    /// Required by the migrations and settings check state for archived players
    /// </summary>
    internal static void ResetArchivedList()
    {
        // Only IsArchived reads the list lazily; the other methods use the field directly, so
        // after a reset something must call IsArchived or ReadArchivedPlayers before they run.
        archivedPlayerIDs = null;
    }

    /// <summary>
    /// Entry point for a sort button: every other sorter is zeroed so that only one counts as
    /// active for SaveSortingOrder. The chosen direction is applied, the cards are reordered, and
    /// the scroll view jumps to the top.
    /// </summary>
    internal void Sort(PlayerManagerSort sorter, int sortDirection, string sortFieldText)
    {
        // Force reset all other sorting buttons state
        for (int i = 0; i < sortFields.Length; i++)
        {
            // Dont screw with current
            if (sortFields[i] == sorter)
                continue;

            sortFields[i].SetSortValue(0);
        }
        sorter.SetSortValue(sortDirection);

        Sort(sorter.sortField, sorter.sortValue, sortFieldText);

        // Set position to top, you can't be viewing the bottom of the list
        // if it gets sorted
        scrollRect.verticalNormalizedPosition = 1;
        // StopMovement halts any remaining scroll inertia so the jump to the top holds.
        scrollRect.StopMovement();
    }

    /// <summary>
    /// Makes settings per user. For example, SETTING_KEY_SORTING_ORDER for user ID 42 becomes
    /// "playerManagerSorting_42".
    /// </summary>
    public static string GetUserSettingsKey(string setting)
    {
        return string.Format("{0}_{1}", setting, UserHandler.Instance.CurrentUser.UserID);
    }

    /// <summary>
    /// Refreshes every card's dynamic field for the chosen sort, then reorders the children of
    /// PlayersList by detaching them all, sorting them with PlayerManagerComparison and reattaching
    /// them in order. The info card takes part in the sort as a plain child and is then moved back
    /// to the end.
    /// </summary>
    void Sort(PlayerManagerSort.SortField fieldType, int direction, string sortFieldText)
    {
        // Update dynamic fields if the sorting requires it. Always need to call, data might be old and refresh alert status etc.
        for (int i = playerElements.Count - 1; i >= 0; i--)
        {
            // Runs even for lists of one card, so the displayed field and data such as alert
            // status are current before any early return.
            playerElements[i].UpdateDynamicField(fieldType, sortFieldText);
        }

        // No need to sort if there is 1 or less elements in the list
        if (playerElements.Count < 2)
            return;

        List<Transform> elements = new List<Transform>();
        for (int i = PlayersList.childCount - 1; i >= 0; i--)
        {
            elements.Add(PlayersList.GetChild(i));
            // Detaching every child first means that reattaching in sorted order gives the final
            // sibling order directly.
            PlayersList.GetChild(i).SetParent(null, false);
        }

        elements.Sort(new PlayerManagerComparison(fieldType, direction));

        for (int i = 0; i < elements.Count; i++)
        {
            elements[i].SetParent(PlayersList, false);
        }

        if (infoCard != null)
        {
            // Keeps the archived-count card below all player cards whatever the sort order.
            infoCard.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Restores the stored sort for the current user. It looks up the stored field, falling back to
    /// firstSort's field, and uses the matching sorter or firstSort if none matches. The direction
    /// comes from PlayerPrefs, or from that sorter's default direction, and is then applied. The
    /// groups tab is never sorted.
    /// </summary>
    void ChooseSortingField()
    {
        // No sorting in the group list
        if (CurrentTab == PlayerManagerTab.GroupsTab)
            return;

        // Switch to the saved setting or use the default set in the editor
        PlayerManagerSort targetSorter = firstSort;
        PlayerManagerSort.SortField field = (PlayerManagerSort.SortField)PlayerPrefs.GetInt(GetUserSettingsKey(SETTING_KEY_SORTING_ORDER), (int)firstSort.sortField);
        foreach (var sorter in sortFields)
        {
            if (sorter.sortField == field)
            {
                targetSorter = sorter;
                break;
            }
        }

        int dir = PlayerPrefs.GetInt(GetUserSettingsKey(SETTING_KEY_SORTING_DIR), targetSorter.defaultSortDirection);
        // Set before Sort so that the sorter's state matches the direction it is sorted with.
        targetSorter.sortValue = dir;
        Sort(targetSorter, dir, targetSorter.buttonText.text);
    }
    /// <summary>
    /// Stores the first sorter with a nonzero sortValue, or firstSort with its own value when none
    /// is active. The PlayerPrefs keys are the ones ChooseSortingField reads back.
    /// </summary>
    void SaveSortingOrder()
    {
        // Overload from first key
        PlayerManagerSort targetSorter = firstSort;
        foreach (var sorter in sortFields)
        {
            if (sorter.sortValue != 0)
            {
                targetSorter = sorter;
                break;
            }
        }

        PlayerPrefs.SetInt(GetUserSettingsKey(SETTING_KEY_SORTING_ORDER), (int)targetSorter.sortField);
        PlayerPrefs.SetInt(GetUserSettingsKey(SETTING_KEY_SORTING_DIR), targetSorter.sortValue);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Update the UI text of the immigrant language setting
    /// </summary>
    public void ImmigrantLanguageChanged(QuateVia.player.Player player)
    {
        // Only applies when the change is for the player whose card is open; any other player is
        // logged as an error and ignored.
        if (player != expandedCard.playerRef)
        {
            Debug.LogError("Expanded card player doesn't match our player settings player!");
            return;
        }

        string newText = player.ImmigrantContentLanguage;

        // Update the expanded card
        expandedCard.contentLanguageText.text = newText;

        // Update the list version of the card to match the expanded..
        for (int i = 0; i < playerElements.Count; i++)
        {
            // Player cards are matched by reference, and only the first matching list card is
            // updated.
            if (playerElements[i].playerRef == player)
            {
                // Since we have the version of the card, just update the text and exit
                playerElements[i].contentLanguageText.text = newText;
                break;
            }
        }
    }

    /// <summary>
    /// Opens the group dialog in creation mode. After a change, the group selector is repopulated,
    /// and the list is rebuilt only if the groups tab is showing.
    /// </summary>
    public void CreateNewPlayerGroup()
    {
        MenuManager.Instance.SwitchMenu("NewPlayerGroupDialog",
            delegate (GameObject menu)
            {
                CreatePlayerGroup cpg = menu.GetComponent<CreatePlayerGroup>();
                cpg.dialogPurpose = CreatePlayerGroup.DialogPurpose.CreateNewGroup;
                cpg.OnGroupUpdated = delegate
                {
                    playerGroupList.PopulateList();
                    if (CurrentTab == PlayerManagerTab.GroupsTab)
                    {
                        ShowTabContents(CurrentTab);
                    }
                };
            });
    }

    /// <summary>
    /// Works only with exactly one selected card. The group is read from elementsBeingProcessed
    /// inside the menu callback, so it uses whatever that batch holds when the dialog opens.
    /// </summary>
    public void RenamePlayerGroup()
    {
        int selectedCount = CountSelectedPlayers();
        if (selectedCount == 1)
        {
            GetSelectedElements(ref elementsBeingProcessed);

            MenuManager.Instance.SwitchMenu("NewPlayerGroupDialog",
                delegate (GameObject menu)
                {
                    CreatePlayerGroup cpg = menu.GetComponent<CreatePlayerGroup>();
                    cpg.dialogPurpose = CreatePlayerGroup.DialogPurpose.RenameGroup;
                    cpg.GroupToRename = elementsBeingProcessed[0].groupRef;
                    cpg.OnGroupUpdated = delegate
                    {
                        playerGroupList.PopulateList();
                        if (CurrentTab == PlayerManagerTab.GroupsTab)
                        {
                            ShowTabContents(CurrentTab);
                        }
                    };
                });
        }
    }

    /// <summary>
    /// Renames the single selected player, and only when the game settings allow renaming. Input
    /// that is cancelled or equal to the current name ignoring case is dropped. Otherwise the name
    /// is cleaned and validated, and the server rename runs behind a progress dialog; success
    /// rebuilds the tab.
    /// </summary>
    public void RenamePlayer()
    {
        if (GameSettings.playerCreation.allowRenamingPlayers)
        {
            if (CountSelectedPlayers() == 1)
            {
                GetSelectedElements(ref elementsBeingProcessed);

                var player = elementsBeingProcessed[0].playerRef;
                MenuManager.Instance.ShowTextFieldDialog(Language.Get("playerManager_renamePlayer")
                    , Language.Get("playerManager_renamePlayerPlaceholder")
                    , new TextFieldDialog.TextFieldDialogResult(
                delegate (bool canceled, string newName)
                {
                    if (canceled || newName.EqualsIgnoreCase(player.playerName))
                        return;

 
                // Validation runs on the cleaned name, so characters removed by cleaning cannot
                // make an invalid name pass.
                newName = QuateVia.player.Player.CleanPlayerName(newName);
                if (!QuateVia.player.Player.IsPlayerNameOK(newName))
                {
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerManager_renamePlayerError")
                        , Language.Get("playerManager_renamePlayerInvalidName"), null);
                    Debug.Log("Player name already in use or invalid: " + newName);
                    return;
                }

                ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);

                    QuateVia.player.PlayerHandler.RenamePlayer(player, newName,
                        new GameServer.RenamePlayerCallback(
                            delegate (GraphoStatusCode result, QuateVia.player.Player renamedPlayer)
                        {
                            ProgressDialogUI.CloseProgressDialog();

                            string error = null;

                            if (result == GraphoStatusCode.GRAPHO_SUCCESS)
                            {
                                ShowTabContents(CurrentTab);
                            }
                            else if (result == GraphoStatusCode.GRAPHO_ERROR_NOT_IMPLEMENTED)
                            {
                                // A server without rename support gets a fixed message; any other
                                // failure shows the status code's name.
                                error = "Server doesn't support renaming";
                            }
                            else
                            {
                                error = result.ToString();
                            }

                            if(!string.IsNullOrEmpty(error))
                            {
                                MenuManager.Instance.ShowErrorDialog(Language.Get("playerManager_renamePlayerError")
                                    , Language.Get("playerManager_renamePlayerFailed") + error, null);
                            }

                        }));
                }), player.playerName);
            }
        }
    }

    /// <summary>
    /// Opens the level queue editor for the selected players, but only if they all share the same
    /// queue. Player data is made sure to be loaded first. Each queue is compared by content hash
    /// with the first player's, and the editor receives a copy of the first player's queue.
    /// </summary>
    public void EditPlayerLevelQueue()
    {
        if (GameSettings.uiSettings.userEditableLevelQueue)
        {
            GetSelectedElements(ref elementsBeingProcessed);

            int queueHash = 0;
            List<string> levelQueue = null;

            // Note: we don't do this for players from immigrant groups, but we enforce checking
            // that currently selected player has only 1 active group, so there can't be any immigrants here
            List<QuateVia.player.Player> players = new List<QuateVia.player.Player>(elementsBeingProcessed.Count);
            for (int i = 0; i < elementsBeingProcessed.Count; ++i)
            {
                var element = elementsBeingProcessed[i];
                var player = element.playerRef;

                players.Add(player);
            }

            EditLevelQueueMenu.EnsurePlayerDataIsLoaded(players, delegate (bool success)
            {
                if (!success)
                {
                    Debug.LogError("Could not load player data, cannot edit level queues!");
                    return;
                }

                for (int i = 0; i < players.Count; ++i)
                {
                    var player = players[i];

                    // Reads the levelQueue setting with null as the default, so a player with no
                    // setting contributes a null queue.
                    var settingLevelQueue = player.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);

                    // First find which level queue is the correct one, and make sure they are all the same
                    if (i == 0)
                    {
                        // The first player's queue is the reference; it is copied into a new list
                        // so edits in the menu work on that copy and not on the setting's own
                        // list.
                        queueHash = settingLevelQueue.GetHashForContents();
                        levelQueue = settingLevelQueue != null ?
                            new List<string>(settingLevelQueue) :
                            null;
                    }
                    else
                    {
                        // Any hash difference from the first player stops the action with an error
                        // dialog, so mixed selections cannot be edited together.
                        if (queueHash != settingLevelQueue.GetHashForContents())
                        {
                            Debug.Log("Level queues are not identical within selection, cannot edit level queue!");
                            MenuManager.Instance.ShowErrorDialog(
                                Language.Get("playerManager_editLevelQueueErrorTitle"),
                                Language.Get("playerManager_editLevelQueueError"), null);
                            return;
                        }
                    }
                }

                MenuManager.Instance.SwitchMenu("EditLevelQueueMenu",
                    delegate (GameObject menu)
                    {
                        EditLevelQueueMenu levelQueueMenu = menu.GetComponent<EditLevelQueueMenu>();

                        // The player list is rebuilt from elementsBeingProcessed at the time the
                        // menu opens, not taken from the players list checked above.
                        var selectedPlayers = new List<QuateVia.player.Player>(elementsBeingProcessed.Count);

                        foreach (var element in elementsBeingProcessed)
                        {
                            selectedPlayers.Add(element.playerRef);
                        }

                        levelQueueMenu.SelectedPlayers = selectedPlayers;
                        levelQueueMenu.LevelQueue = levelQueue;
                        levelQueueMenu.IsDirty = false;
                    });
            });
        }
    }
    public override bool ExitModule()
    {
        return true;
    }

    /// <summary>
    /// Returns the cached texture for the player's ID, loading it on the first request. Null
    /// results are cached too, so a player without a thumbnail is not looked up again.
    /// </summary>
    internal Texture GetCachedThumbnail(QuateVia.player.Player player)
    {
        Texture textureOut = null;
        if(thumbnailCache.TryGetValue(player.playerID, out textureOut))
        {
            return textureOut;
        }
        else
        {
            textureOut = player.LoadThumbnail();

            // Use null textures to mean they were previously not found, so we wont make multiple lookups for null cases
            thumbnailCache.Add(player.playerID, textureOut);

            return textureOut;
        }
    }

    /// <summary>
    /// Shows or hides the card that counts archived players of the current group. It counts the
    /// current group's players whose IDs are in the archived group, loading that group if it is not
    /// yet held. The card is reused or created at the end of PlayersList and hidden when the count
    /// is 0. For example, a group of 5 players with 2 archived gets a card whose text is " + "
    /// followed by the localized message for 2.
    /// </summary>
    private void UpdateArchivedPlayersInfoCard()
    {
        if(archivedPlayersGroup == null)
        {
            archivedPlayersGroup = UserHandler.Instance.CurrentUser.LoadArchivedGroup();
        }

        // Update the archived player card with the correct number, we need to add archived players that are in the current group
        // But ignore player IDs that are not in the current group (archived section player may or not be archived, we don't care)
        var players = UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers;

        int playersInCurrentGroup = 0;

        foreach (var player in players)
        {
            // Counting uses the archived group rather than archivedPlayerIDs, so it reflects the
            // group as it was last loaded or saved.
            if (archivedPlayersGroup.ContainsPlayerID(player.playerID))
                playersInCurrentGroup++;
        }

        // When there are at least one archived player in the current group, show a card
        if (playersInCurrentGroup > 0)
        {
            if (infoCard != null)
            {
                // Need to reset the message text
                infoCard.GetComponentInChildren<TMP_Text>().text = " + " + string.Format(Language.Get("playerGroups_archivedPlayersInGroup"), playersInCurrentGroup);
                infoCard.SetActive(true);
            }
            else
            {
                infoCard = GameObject.Instantiate(infoCardPrefab);
                infoCard.GetComponentInChildren<TMP_Text>().text = " + " + string.Format(Language.Get("playerGroups_archivedPlayersInGroup"), playersInCurrentGroup);
                // Parented last so that the card sits below the player cards; Sort moves it back
                // to the end after reordering.
                infoCard.transform.SetParent(PlayersList, false);
            }
        }
        // ..when not, hide it
        else
        {
            if (infoCard != null)
            {
                // The card is hidden rather than destroyed, so a later count above 0 reuses the
                // same object.
                infoCard.SetActive(false);
            }
        }
    }
}
