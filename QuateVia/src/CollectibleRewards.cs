using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coins won in a level flying from the level node to the avatar after returning to the map:
/// the coin counter holds the old count and goes up as each coin arrives.
/// </summary>
public class CollectibleRewards : MonoBehaviour
{
    public GameObject coinPrefab;
    public CoinCounterNew coinCounter;
    [Tooltip("At most this many coins fly; each carries its share of the amount.")]
    public int maxCoins = 20;
    public float flightTime = 1f;
    public float spawnInterval = 0.08f;

    private class FlyingCoin
    {
        public GameObject coin;
        public Vector3 from;
        public Vector3 to;
        public float start;
        public int value;
    }

    private readonly List<FlyingCoin> coins = new List<FlyingCoin>();
    private float time;

    /// <summary>
    /// Sends the amount (won since startCount) from one point to the other.
    /// </summary>
    public void SpawnCollectibles(int startCount, int amount, Vector3 from, Vector3 to)
    {
        if (amount <= 0) { return; }
        if (coinCounter != null) { coinCounter.Hold(startCount); }

        int count = Mathf.Min(amount, maxCoins);
        int share = amount / count, extra = amount % count;
        for (int i = 0; i < count; i++)
        {
            var flying = new FlyingCoin
            {
                from = from,
                to = to,
                start = time + i * spawnInterval,
                value = share + (i < extra ? 1 : 0)
            };
            if (coinPrefab != null)
            {
                flying.coin = Instantiate(coinPrefab, from, Quaternion.identity);
                flying.coin.SetActive(false);
            }
            coins.Add(flying);
        }
    }

    /// <summary>
    /// Drops every flying coin and lets the counter show the real count.
    /// </summary>
    public void ResetCollectibles()
    {
        foreach (var flying in coins)
        {
            if (flying.coin != null) { Destroy(flying.coin); }
        }
        coins.Clear();
        if (coinCounter != null) { coinCounter.Release(); }
    }

    private void Update()
    {
        time += Time.deltaTime;
        for (int i = coins.Count - 1; i >= 0; i--)
        {
            FlyingCoin flying = coins[i];
            float share = (time - flying.start) / flightTime;
            if (share < 0f) { continue; }
            if (flying.coin != null)
            {
                flying.coin.SetActive(true);
                Vector3 position = Vector3.Lerp(flying.from, flying.to, share);
                position.y += Mathf.Sin(Mathf.Clamp01(share) * Mathf.PI) * 3f;
                flying.coin.transform.position = position;
            }
            if (share >= 1f)
            {
                if (flying.coin != null) { Destroy(flying.coin); }
                if (coinCounter != null) { coinCounter.AddToHeld(flying.value); }
                coins.RemoveAt(i);
                if (coins.Count == 0 && coinCounter != null) { coinCounter.Release(); }
            }
        }
    }
}
