/*
 * Shows one player in detail after a list card is clicked. SetupExpandedCard takes the player from
 * that card, fills in the name, language, thumbnail and stat rows, and dims the manager's
 * background. AnimateIn then grows the card out from the list card's position. OpenPlayerSettings
 * switches to the settings menu for the same player. CloseExpandedCard saves the player data,
 * restores the background and calls the manager's ExpandCard with null. The manager stored at
 * setup is what both closing and opening settings rely on.
 */
using System;
using System.Collections.Generic;
using Prime31.GoKitLite;
using QuateVia.player;
using QuateVia.player.stats;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player manager's expanded card of one player (in the additive scene
/// PlayerManager.EXPANDED_CARD_SCENE): the player's name, content language and stats rows, with
/// a button to the player's settings. Closing it saves what the settings changed.
/// </summary>
public class PlayerManagerExpandedElement : MonoBehaviour
{
    /// <summary>
    /// One row of the card's stats.
    /// </summary>
    [Serializable]
    public class CustomStatRow
    {
        public string label;
        public string value;
        public string tooltip;

        public CustomStatRow(string label, string value, string tooltip = null)
        {
            this.label = label;
            this.value = value;
            this.tooltip = tooltip;
        }
    }

    /// <summary>
    /// A card baked into the scene for editing; the manager destroys it.
    /// </summary>
    public PlayerManagerElement dummyPlayerCard;

    [SerializeField]
    private TMP_Text nameText;
    [SerializeField]
    private TMP_Text languageText;
    [SerializeField]
    private RawImage thumbnail;
    [SerializeField]
    private RectTransform statRowsHolder;
    [SerializeField]
    private CustomStatRowBehaviour statRowPrefab;
    [SerializeField]
    private Button settingsButton;
    [SerializeField]
    private Button closeButton;

    private PlayerManager manager;
    /// <summary>
    /// statRows holds the row data and statRowObjects the spawned rows, so the next fill can
    /// destroy the old rows before building new ones.
    /// </summary>
    private readonly List<CustomStatRow> statRows = new List<CustomStatRow>();
    private readonly List<GameObject> statRowObjects = new List<GameObject>();

    public QuateVia.player.Player playerRef { get; private set; }

    public TMP_Text contentLanguageText
    {
        get { return languageText; }
    }

    public TMP_Text NameText
    {
        get { return nameText; }
    }

    /// <summary>
    /// Fills the card from the player of the list card.
    /// </summary>
    public void SetupExpandedCard(PlayerManager manager, PlayerManagerElement card)
    {
        this.manager = manager;
        playerRef = card.playerRef;
        NameText.text = playerRef.playerName;
        contentLanguageText.text = playerRef.ImmigrantContentLanguage ?? string.Empty;
        thumbnail.texture = manager.GetCachedThumbnail(playerRef);
        // The settings button appears only when PlayerSettingsMenu reports settings for this
        // player.
        settingsButton.gameObject.SetActive(PlayerSettingsMenu.HaveSettingsForPlayer(playerRef));
        FillStatRows();
        manager.DimBackground();
    }

    private void FillStatRows()
    {
        // Clears the rows of an earlier setup, so opening the card again does not stack a second
        // set.
        foreach (GameObject row in statRowObjects)
        {
            Destroy(row);
        }
        statRowObjects.Clear();
        statRows.Clear();

        // Labels are the enum member names, such as "CreatedDate", not localized text. Values come
        // from the same FormatValue the list cards use for their sort field.
        statRows.Add(new CustomStatRow(PlayerManagerSort.SortField.CreatedDate.ToString(), PlayerManagerComparison.FormatValue(playerRef, PlayerManagerSort.SortField.CreatedDate)));
        statRows.Add(new CustomStatRow(PlayerManagerSort.SortField.LastPlayed.ToString(), PlayerManagerComparison.FormatValue(playerRef, PlayerManagerSort.SortField.LastPlayed)));
        statRows.Add(new CustomStatRow(PlayerManagerSort.SortField.PlayTime.ToString(), PlayerManagerComparison.FormatValue(playerRef, PlayerManagerSort.SortField.PlayTime)));
        // The correct-percentage row needs a stats provider, and the alert row also needs the
        // provider to support alerts, so a card has three, four or five rows.
        if (QuateVia.game.GameSettings.PlayerStatsProvider != null)
        {
            statRows.Add(new CustomStatRow(PlayerManagerSort.SortField.CorrectPercentage.ToString(), PlayerManagerComparison.FormatValue(playerRef, PlayerManagerSort.SortField.CorrectPercentage)));
            if (QuateVia.game.GameSettings.PlayerStatsProvider.SupportsAlerts())
            {
                statRows.Add(new CustomStatRow(PlayerManagerSort.SortField.AlertLevel.ToString(), PlayerManagerComparison.FormatValue(playerRef, PlayerManagerSort.SortField.AlertLevel)));
            }
        }

        // Without a prefab the row data is still built but nothing is shown.
        if (statRowPrefab == null)
        {
            return;
        }
        foreach (CustomStatRow row in statRows)
        {
            CustomStatRowBehaviour rowObject = Instantiate(statRowPrefab, statRowsHolder);
            // Each clone is switched on, so an inactive prefab still yields visible rows.
            rowObject.gameObject.SetActive(true);
            rowObject.PopulateWithData(row);
            rowObject.SetTooltip(row.tooltip);
            statRowObjects.Add(rowObject.gameObject);
        }
    }

    /// <summary>
    /// Grows the card out from the list card's place.
    /// </summary>
    public void AnimateIn(Vector3 fromPosition)
    {
        // The target is the card's laid-out position, read before the card is moved. Over 0.25 s
        // it travels from fromPosition to that target and scales from 0.2 to 1, both with cubic
        // ease-out.
        Vector3 target = transform.position;
        transform.position = fromPosition;
        transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        GoKitLite.instance.positionTo(transform, 0.25f, target, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
        GoKitLite.instance.scaleTo(transform, 0.25f, Vector3.one, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
    }

    /// <summary>
    /// Opens the player's settings on top of the card.
    /// </summary>
    public void OpenPlayerSettings()
    {
        if (playerRef == null)
        {
            return;
        }
        // Copied into locals so the callback uses this click's player and manager even if the card
        // is closed, and playerRef cleared, before the menu loads.
        QuateVia.player.Player player = playerRef;
        PlayerManager owner = manager;
        MenuManager.Instance.SwitchMenu("PlayerSettingsMenu", delegate (GameObject menu)
        {
            PlayerSettingsMenu settings = menu.GetComponent<PlayerSettingsMenu>();
            settings.CurrentPlayer = player;
            settings.ManagerRef = owner;
        });
    }

    /// <summary>
    /// Closes the card, saving the changes made to the player.
    /// </summary>
    public void CloseExpandedCard()
    {
        // Saves only when a player was shown. Clearing playerRef afterwards means a second close
        // does not save again.
        if (playerRef != null)
        {
            PlayerDataSaver.Instance.SaveToDisk();
        }
        playerRef = null;
        if (manager != null)
        {
            manager.RestoreBackground();
            manager.ExpandCard(null);
        }
        else
        {
            // With no manager the card only hides itself.
            gameObject.SetActive(false);
        }
    }
}
