using QuateVia.player;
using TMPro;
using UnityEngine;

/// <summary>
/// The coin count on screen. It shows the player's coins; while coins fly in (CollectibleRewards)
/// it shows the count they have reached, and with CanAnimate it counts up to the real count.
/// </summary>
public class CoinCounterNew : MonoBehaviour
{
    public TMP_Text coinText;
    [Tooltip("Coins per second when counting up.")]
    public float countSpeed = 20f;

    private float shownCoins = -1f;
    private int? heldCount;

    /// <summary>
    /// When true the shown count runs up to the player's count; when false it jumps there.
    /// </summary>
    public bool CanAnimate { get; set; }

    /// <summary>
    /// The number shown now.
    /// </summary>
    public int ShownCoins
    {
        get { return Mathf.RoundToInt(Mathf.Max(0f, shownCoins)); }
    }

    /// <summary>
    /// Shows the given count until Release (while collectibles carry coins in).
    /// </summary>
    public void Hold(int count)
    {
        heldCount = count;
        SetShown(count);
    }

    /// <summary>
    /// Adds to the held count (a collectible arrived).
    /// </summary>
    public void AddToHeld(int amount)
    {
        heldCount = (heldCount ?? ShownCoins) + amount;
        SetShown(heldCount.Value);
    }

    public void Release()
    {
        heldCount = null;
    }

    private int PlayerCoins
    {
        get
        {
            var player = PlayerHandler.CurrentPlayer;
            return player != null ? player.progress.CoinCount : 0;
        }
    }

    private void Update()
    {
        if (heldCount.HasValue) { return; }
        int target = PlayerCoins;
        if (!CanAnimate || shownCoins < 0f)
        {
            SetShown(target);
        }
        else if (!Mathf.Approximately(shownCoins, target))
        {
            SetShown(Mathf.MoveTowards(shownCoins, target, countSpeed * Time.deltaTime));
        }
    }

    private void SetShown(float value)
    {
        shownCoins = value;
        if (coinText != null)
        {
            coinText.text = ShownCoins.ToString();
        }
    }
}
