namespace QuateVia.adaptation
{
    /// <summary>
    /// Letter case of item texts. The screaming names (NONE, AUTO, LOWER, UPPER) are the player
    /// setting values; the other names are aliases that older callers use for the same cases.
    /// </summary>
    public enum ItemCase
    {
        /// <summary>Texts are shown as written.</summary>
        NONE = 0,
        /// <summary>The game picks the case from the player's reading level.</summary>
        AUTO = 1,
        LOWER = 2,
        UPPER = 3,
        /// <summary>Lower case with syllable hyphenation.</summary>
        LowerSyllabified = 4,
        /// <summary>The player may switch between lower and upper case.</summary>
        Both = 5,
        /// <summary>The secondary text as written.</summary>
        SecondaryNormal = 6,
        Normal = NONE,
        Lower = LOWER,
        LowerCase = LOWER,
        Lowercase = LOWER,
        Upper = UPPER,
        Uppercase = UPPER
    }

    /// <summary>
    /// Applies an item case to a text.
    /// </summary>
    public static class ItemCaseExtensions
    {
        public static string Apply(this ItemCase itemCase, string text)
        {
            if (text == null)
            {
                return null;
            }
            switch (itemCase)
            {
                case ItemCase.LOWER:
                case ItemCase.LowerSyllabified:
                    return text.ToLowerInvariant();
                case ItemCase.UPPER:
                    return text.ToUpperInvariant();
                default:
                    return text;
            }
        }
    }
}
