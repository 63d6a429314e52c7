using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using UnityEngine;

/// <summary>
/// Progress the player makes in a kind of levels (a level's moduleSettings.progressType, 0 and
/// up): the share of the levels of that kind the current player has passed. Its icons (the
/// "ProgressIcons/&lt;type&gt;" sprites) show it on the map; a full kind grows a bird's feather.
/// </summary>
public static class ProgressFeedback
{
    public const string ICON_PATH = "ProgressIcons/";

    /// <summary>The share (0 to 1) of the levels of the progress type the current player has passed.</summary>
    public static float ProgressPercent(int progressType)
    {
        int total = 0;
        int passed = 0;
        Dictionary<string, ProtoPlayedLevel> played = PlayedLevels();
        foreach (GameLevel level in LevelsOfType(progressType))
        {
            total++;
            ProtoPlayedLevel result;
            if (played.TryGetValue(level.FullName, out result) && result.timesPassedOrSkipped > 0)
            {
                passed++;
            }
        }
        return total > 0 ? (float)passed / total : 0f;
    }

    /// <summary>Whether passing the level adds to its kind's progress: it has a kind and is not passed yet.</summary>
    public static bool CanGetProgress(GameLevel level)
    {
        if (level == null || level.moduleSettings.progressType < 0)
        {
            return false;
        }
        ProtoPlayedLevel result;
        return !PlayedLevels().TryGetValue(level.FullName, out result) || result.timesPassedOrSkipped == 0;
    }

    /// <summary>The icon of the level's kind of progress, or null.</summary>
    public static Sprite GetProgressIcon(GameLevel level)
    {
        return level != null ? Resources.Load<Sprite>(ICON_PATH + level.moduleSettings.progressType) : null;
    }

    private static IEnumerable<GameLevel> LevelsOfType(int progressType)
    {
        if (GameLevels.Instance == null)
        {
            yield break;
        }
        foreach (GameLevel level in GameLevels.Instance.AllLevels)
        {
            if (level.moduleSettings.progressType == progressType)
            {
                yield return level;
            }
        }
    }

    private static Dictionary<string, ProtoPlayedLevel> PlayedLevels()
    {
        Player player = PlayerHandler.CurrentPlayer;
        ProtoPlayedLevels data = player != null && player.progress != null ? player.progress.playedLevels.ToProto() : null;
        return data != null && data.levels != null ? data.levels : new Dictionary<string, ProtoPlayedLevel>();
    }
}
