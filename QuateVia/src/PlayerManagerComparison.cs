/*
 * Orders player-list card transforms for sorting. Compare takes each card's player from its
 * PlayerManagerElement and compares their GetValue results for the chosen field, scaled by the
 * direction. Ties fall back to a case-insensitive name, then to player ID. FormatValue reuses
 * GetValue, so a card's shown text matches the value it was sorted by.
 */
using System;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.player.stats;
using UnityEngine;

/// <summary>
/// Orders the player manager's cards (their transforms) by a field of their players, in the
/// given direction (1 ascending, -1 descending); equal values are ordered by name. Children that
/// are not player cards go last.
/// </summary>
public class PlayerManagerComparison : IComparer<Transform>
{
    private readonly PlayerManagerSort.SortField field;
    private readonly int direction;

    public PlayerManagerComparison(PlayerManagerSort.SortField field, int direction)
    {
        this.field = field;
        // Any negative direction becomes -1 and anything else becomes 1, so a direction of 0 sorts
        // ascending.
        this.direction = direction < 0 ? -1 : 1;
    }

    public int Compare(Transform a, Transform b)
    {
        Player playerA = GetPlayer(a);
        Player playerB = GetPlayer(b);
        if (playerA == null || playerB == null)
        {
            // Cards without a player go last whatever the direction. For example, if only a has no
            // player, the result is 1 - 0 = 1. If both lack one, the result is 0.
            return (playerA == null ? 1 : 0) - (playerB == null ? 1 : 0);
        }
        // Both values come from the same field, so CompareTo compares like types.
        int result = GetValue(playerA, field).CompareTo(GetValue(playerB, field)) * direction;
        if (result == 0 && field != PlayerManagerSort.SortField.Name)
        {
            result = string.Compare(playerA.playerName, playerB.playerName, StringComparison.OrdinalIgnoreCase);
        }
        // The ID settles cards whose values and names are equal, giving them a fixed order.
        return result != 0 ? result : playerA.playerID.CompareTo(playerB.playerID);
    }

    private static Player GetPlayer(Transform card)
    {
        PlayerManagerElement element = card != null ? card.GetComponent<PlayerManagerElement>() : null;
        return element != null ? element.playerRef : null;
    }

    /// <summary>
    /// The player's value of the field, comparable with another player's.
    /// </summary>
    public static IComparable GetValue(Player player, PlayerManagerSort.SortField field)
    {
        switch (field)
        {
            case PlayerManagerSort.SortField.CreatedDate:
                return player.createdTimeStamp;
            case PlayerManagerSort.SortField.LastPlayed:
                // A missing overview gives DateTime.MinValue, which sorts earliest and is shown as
                // "-".
                return player.progressOverview != null ? player.progressOverview.lastPlayedTimeStamp : DateTime.MinValue;
            case PlayerManagerSort.SortField.PlayTime:
                // The long literal matters because FormatValue unboxes this value with a (long)
                // cast.
                return player.progressOverview != null ? player.progressOverview.totalPlayTime : 0L;
            case PlayerManagerSort.SortField.CorrectPercentage:
                return BasePlayerStatsProvider.GetCorrectFraction(player);
            case PlayerManagerSort.SortField.AlertLevel:
                return player.alerts != null ? (int)player.alerts.HighestLevel : 0;
            default:
                return (player.playerName ?? string.Empty).ToUpperInvariant();
        }
    }

    /// <summary>
    /// The player's value of the field as shown on its card.
    /// </summary>
    public static string FormatValue(Player player, PlayerManagerSort.SortField field)
    {
        IComparable value = GetValue(player, field);
        switch (field)
        {
            case PlayerManagerSort.SortField.CreatedDate:
            case PlayerManagerSort.SortField.LastPlayed:
                DateTime time = (DateTime)value;
                return time > DateTime.MinValue ? time.ToLocalTime().ToString("d") : "-";
            case PlayerManagerSort.SortField.PlayTime:
                TimeSpan playTime = TimeSpan.FromSeconds((long)value);
                // Hours are not wrapped at a day. For example, 3725 seconds shows as "1:02" and
                // 90000 seconds as "25:00".
                return string.Format("{0}:{1:00}", (int)playTime.TotalHours, playTime.Minutes);
            case PlayerManagerSort.SortField.CorrectPercentage:
                // A fraction of 0.456 becomes 45.6 and is shown as "46 %".
                return Mathf.RoundToInt((float)value * 100f) + " %";
            case PlayerManagerSort.SortField.AlertLevel:
                return player.alerts != null ? player.alerts.HighestLevel.ToString() : "-";
            default:
                return player.playerName;
        }
    }
}
