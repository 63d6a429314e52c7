using System.Collections.Generic;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card of the player manager's list: a player (name, thumbnail, content language and the
/// value of the sort field), or a player group (name and number of active players). The toggle
/// selects the card for the manager's actions; a click on a player card opens its expanded card,
/// a click on a group card shows that group's players.
/// </summary>
public class PlayerManagerElement : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private TMP_Text nameText;
    [SerializeField]
    private TMP_Text infoText;
    [SerializeField]
    private TMP_Text languageText;
    [SerializeField]
    private RawImage thumbnail;

    private PlayerManager manager;

    public QuateVia.player.Player playerRef { get; private set; }
    public PlayerGroup groupRef { get; private set; }

    /// <summary>
    /// ID of the card's player; 0 for a group card.
    /// </summary>
    public long playerID
    {
        get { return playerRef != null ? playerRef.playerID : 0; }
    }

    public Toggle selectionToggle
    {
        get { return toggle; }
    }

    public TMP_Text contentLanguageText
    {
        get { return languageText; }
    }

    /// <summary>
    /// The name shown (tests and robots read it).
    /// </summary>
    public TMP_Text NameText
    {
        get { return nameText; }
    }

    /// <summary>
    /// The value of the sort field, or the group's player count.
    /// </summary>
    public TMP_Text InfoText
    {
        get { return infoText; }
    }

    public CanvasGroup CanvasGroup
    {
        get { return gameObject.AddOrGetComponent<CanvasGroup>(); }
    }

    /// <summary>
    /// Shows a player.
    /// </summary>
    public void Init(QuateVia.player.Player player, PlayerManager manager)
    {
        playerRef = player;
        groupRef = null;
        this.manager = manager;
        NameText.text = player.playerName;
        InfoText.text = string.Empty;
        contentLanguageText.text = player.ImmigrantContentLanguage ?? string.Empty;
        thumbnail.texture = manager.GetCachedThumbnail(player);
        Hook();
    }

    /// <summary>
    /// Shows a group, with the number of its players that are not archived.
    /// </summary>
    public void Init(PlayerGroup group, PlayerManager manager, PlayerGroup archivedGroup)
    {
        playerRef = null;
        groupRef = group;
        this.manager = manager;
        int activePlayers = 0;
        foreach (long id in group.playerIDs)
        {
            if (archivedGroup == null || !archivedGroup.ContainsPlayerID(id))
            {
                activePlayers++;
            }
        }
        NameText.text = group.groupName;
        InfoText.text = string.Format(Language.Get("sharing_unitPlayers"), activePlayers);
        contentLanguageText.text = string.Empty;
        Hook();
    }

    private void Hook()
    {
        selectionToggle.SetIsOnWithoutNotify(false);
        selectionToggle.onValueChanged.RemoveAllListeners();
        selectionToggle.onValueChanged.AddListener(OnSelectionChanged);
    }

    /// <summary>
    /// Shows the value of the sort field on a player card, after the field's name.
    /// </summary>
    public void UpdateDynamicField(PlayerManagerSort.SortField field, string fieldText)
    {
        if (playerRef == null)
        {
            return;
        }
        if (field == PlayerManagerSort.SortField.Name)
        {
            InfoText.text = string.Empty;
            return;
        }
        InfoText.text = fieldText + ": " + PlayerManagerComparison.FormatValue(playerRef, field);
    }

    /// <summary>
    /// The card was clicked: a player card opens its expanded card; a group card makes its group
    /// the current one and shows its players.
    /// </summary>
    public void OnCardClicked()
    {
        if (manager == null)
        {
            return;
        }
        if (groupRef == null)
        {
            manager.ExpandCard(this);
            return;
        }
        User user = UserHandler.Instance.CurrentUser;
        PlayerGroup group = user.LoadPlayerGroup(groupRef.groupID);
        if (group == null)
        {
            return;
        }
        user.CurrentGroup = group;
        UserHandler.Instance.SaveToFile();
        if (manager.playerGroupList != null)
        {
            manager.playerGroupList.PopulateList();
        }
        manager.SwitchToPlayersTab(true);
    }

    /// <summary>
    /// The manager is in selection mode while any card is selected.
    /// </summary>
    private void OnSelectionChanged(bool selected)
    {
        if (manager != null)
        {
            manager.CurrentMode = manager.CountSelectedPlayers() > 0 ? PlayerManager.PlayerManagerMode.Selection : PlayerManager.PlayerManagerMode.Normal;
        }
    }
}
