using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.levels;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.game.Reward;
using Localization;
using Assets.shared.Script.user;

namespace QuateVia.player {
/// <summary>
/// Handler called with the player that was deleted, so listeners can drop any state keyed to that
/// player.
/// </summary>
public delegate void PlayerDeletedListener(Player player);

public partial class Player
{
    /// <summary>
    /// Longest player name accepted.
    /// </summary>
    public const int MAX_NAME_LENGTH = 30;

    /// <summary>
    /// The name with control characters removed, runs of white space made one space, and the
    /// ends trimmed.
    /// </summary>
    public static string CleanPlayerName(string name)
    {
        if (name == null)
        {
            return string.Empty;
        }
        System.Text.StringBuilder cleaned = new System.Text.StringBuilder(name.Length);
        bool lastWasSpace = false;
        foreach (char c in name)
        {
            if (char.IsWhiteSpace(c))
            {
                if (!lastWasSpace && cleaned.Length > 0)
                {
                    cleaned.Append(' ');
                }
                lastWasSpace = true;
            }
            else if (!char.IsControl(c))
            {
                cleaned.Append(c);
                lastWasSpace = false;
            }
        }
        return cleaned.ToString().TrimEnd();
    }

    /// <summary>
    /// True for a name that is not empty once cleaned and fits MAX_NAME_LENGTH.
    /// </summary>
    public static bool IsPlayerNameOK(string name)
    {
        string cleaned = CleanPlayerName(name);
        return cleaned.Length > 0 && cleaned.Length <= MAX_NAME_LENGTH;
    }
}
}
