/// <summary>
/// Random numbers from Unity's generator, so a seeded run repeats.
/// </summary>
public static class RandRange
{
    /// <summary>
    /// A random integer from min (included) to max (excluded), e.g. an index below a list's Count.
    /// </summary>
    public static int RandInt(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }
}
