using System;
using System.Text;

/// <summary>
/// String helpers used across the game.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Ordinal comparison that ignores case; two nulls are equal.
    /// </summary>
    public static bool EqualsIgnoreCase(this string text, string other)
    {
        return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whether the builder's text begins with the given text, without building a string.
    /// </summary>
    public static bool StartsWith(StringBuilder builder, string prefix)
    {
        if (builder.Length < prefix.Length)
        {
            return false;
        }
        for (int i = 0; i < prefix.Length; i++)
        {
            if (builder[i] != prefix[i])
            {
                return false;
            }
        }
        return true;
    }
}
