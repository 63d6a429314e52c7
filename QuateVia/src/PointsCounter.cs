using QuateVia.game;
using QuateVia.player;
using TMPro;
using UnityEngine;

/// <summary>
/// The player's map points (ProgressID.score): Increase adds to the saved score and the counter
/// on screen, when there is one, shows it (only in games that collect points).
/// </summary>
public class PointsCounter : MonoBehaviour
{
    public TMP_Text pointsText;

    private static PointsCounter _instance;

    /// <summary>
    /// The current player's points.
    /// </summary>
    public static int Points
    {
        get
        {
            var player = PlayerHandler.CurrentPlayer;
            return player != null ? player.progress.GetSetting(ProgressID.score, 0) : 0;
        }
    }

    /// <summary>
    /// Adds the points to the current player's score.
    /// </summary>
    public static void Increase(int amount)
    {
        var player = PlayerHandler.CurrentPlayer;
        if (player == null || amount == 0) { return; }
        player.progress.SetSetting(ProgressID.score, Points + amount, DataChangeImportance.Normal);
        if (_instance != null)
        {
            _instance.Refresh();
        }
    }

    private void Awake()
    {
        _instance = this;
        gameObject.SetActive(GameSettings.adventureMapSettings.collectPoints);
        Refresh();
    }

    private void OnDestroy()
    {
        if (_instance == this) { _instance = null; }
    }

    private void Refresh()
    {
        if (pointsText != null)
        {
            pointsText.text = Points.ToString();
        }
    }
}
