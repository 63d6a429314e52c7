using QuateVia.game;
using QuateVia.player;

/// <summary>
/// Enforces the session's limit on time spent outside levels (shop, colours, free roaming): when
/// the limit is used up, the player is told so and the activity is refused.
/// </summary>
public static class LimitExtraActivitiesHandler
{
    /// <summary>
    /// True (after telling the player) when extra activities are not allowed now.
    /// </summary>
    public static bool HandleRestriction()
    {
        if (GameSettings.researchSettings.limitExtraActivitySeconds <= 0f)
        {
            return false;
        }
        var times = PlayerHandler.CurrentPlayerSessionTimes;
        if (times == null || times.extrasAvailable)
        {
            return false;
        }
        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.ShowMessageDialog(null, Language.Get("extraActivitiesUsed"));
        }
        return true;
    }
}
