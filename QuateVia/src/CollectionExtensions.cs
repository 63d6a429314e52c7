using System;
using System.Collections.Generic;

/// <summary>
/// List and collection helpers used across the game.
/// </summary>
public static class CollectionExtensions
{
    private static readonly Random sharedRandom = new Random();

    /// <summary>
    /// Puts the elements in a random order (Fisher-Yates). A given Random makes the order
    /// repeatable; without one a shared generator is used.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, Random random = null)
    {
        if (random == null)
        {
            random = sharedRandom;
        }
        lock (random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }

    /// <summary>
    /// How many elements match the condition.
    /// </summary>
    public static int CountHowMany<T>(this IEnumerable<T> items, Func<T, bool> condition)
    {
        int count = 0;
        foreach (T item in items)
        {
            if (condition(item))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The items as text, joined with the separator.
    /// </summary>
    public static string ListToString<T>(this IEnumerable<T> items, string separator)
    {
        return items == null ? "null" : string.Join(separator, items);
    }

    /// <summary>
    /// Writes the items, joined with the separator, to the log.
    /// </summary>
    public static void PrintList<T>(this IEnumerable<T> items, string separator)
    {
        UnityEngine.Debug.Log(ListToString(items, separator));
    }

    /// <summary>
    /// A hash of the items in their order: lists with equal items give equal hashes (within one
    /// run of the game); a null list gives 0.
    /// </summary>
    public static int GetHashForContents<T>(this IList<T> items)
    {
        if (items == null)
        {
            return 0;
        }
        int hash = 17;
        foreach (T item in items)
        {
            hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
        }
        return hash;
    }
}
