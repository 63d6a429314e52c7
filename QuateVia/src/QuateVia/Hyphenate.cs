using System.Collections.Generic;
using System.Text;

namespace QuateVia
{
    /// <summary>
    /// Finnish syllable division for reading help: "kissanpentu" becomes "kis·san·pen·tu". A new
    /// syllable starts at a consonant followed by a vowel (when a vowel comes before it in the
    /// word), and between two vowels that are neither a long vowel nor a diphthong ("ra·di·o");
    /// ie, uo and yö are diphthongs only in a word's first syllable, and a third vowel after a
    /// long vowel or a diphthong starts a new syllable ("ai·e").
    /// </summary>
    public static class Hyphenate
    {
        private const string VOWELS = "aeiouyäöå";
        private static readonly HashSet<string> DIPHTHONGS = new HashSet<string>
        {
            "ai", "ei", "oi", "ui", "yi", "äi", "öi", "au", "eu", "iu", "ou", "ey", "iy", "äy", "öy"
        };
        private static readonly HashSet<string> FIRST_SYLLABLE_DIPHTHONGS = new HashSet<string> { "ie", "uo", "yö" };

        /// <summary>
        /// Puts the hyphen between the syllables of every word. Rich text tags ("&lt;b&gt;",
        /// "&lt;color=red&gt;") are copied as they are and do not break a word.
        /// </summary>
        public static string AddHyphensIgnoreTags(string text, string hyphen)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // The letters of the current word and their places in the text; tags are skipped.
            var word = new StringBuilder();
            var places = new List<int>();
            var breaks = new List<int>();
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] == '<')
                {
                    int end = text.IndexOf('>', i);
                    if (end > i)
                    {
                        i = end;
                        continue;
                    }
                }
                if (i < text.Length && char.IsLetter(text[i]))
                {
                    word.Append(char.ToLowerInvariant(text[i]));
                    places.Add(i);
                    continue;
                }
                foreach (int letter in FindSyllableStarts(word.ToString()))
                {
                    breaks.Add(places[letter]);
                }
                word.Length = 0;
                places.Clear();
            }
            var result = new StringBuilder(text);
            for (int b = breaks.Count - 1; b >= 0; b--)
            {
                result.Insert(breaks[b], hyphen);
            }
            return result.ToString();
        }

        /// <summary>
        /// The indices of the letters that start the second and later syllables of a lowercase
        /// word.
        /// </summary>
        private static List<int> FindSyllableStarts(string w)
        {
            var starts = new List<int>();
            bool vowelSeen = false;
            int syllableVowels = 0;
            for (int i = 0; i < w.Length; i++)
            {
                bool vowel = IsVowel(w[i]);
                bool start = false;
                if (!vowel)
                {
                    start = vowelSeen && i + 1 < w.Length && IsVowel(w[i + 1]);
                }
                else if (i > 0 && IsVowel(w[i - 1]))
                {
                    string pair = w.Substring(i - 1, 2);
                    bool joined = pair[0] == pair[1] || DIPHTHONGS.Contains(pair)
                        || (starts.Count == 0 && FIRST_SYLLABLE_DIPHTHONGS.Contains(pair));
                    start = !joined || syllableVowels >= 2;
                }
                if (start)
                {
                    starts.Add(i);
                    syllableVowels = 0;
                }
                if (vowel)
                {
                    vowelSeen = true;
                    syllableVowels++;
                }
            }
            return starts;
        }

        private static bool IsVowel(char c)
        {
            return VOWELS.IndexOf(c) >= 0;
        }
    }
}
