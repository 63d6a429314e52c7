using System.Collections.Generic;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One entry of an adaptation's content dimension: a target text, the distractors written
    /// with it, its place in the dimension (0 is the easiest) and its content type.
    /// </summary>
    public class ContentData
    {
        public string content;
        public List<string> distractors = new List<string>();
        public int index;
        public ContentType type;

        public ContentData(string content, int index, ContentType type)
        {
            this.content = content;
            this.index = index;
            this.type = type;
        }

        /// <summary>
        /// The entry of a content line "target | distractor distractor ...", or null for an
        /// empty or comment line.
        /// </summary>
        public static ContentData Parse(string line, int index)
        {
            string s = line.Trim();
            if (s.Length == 0 || s.StartsWith("//") || s.StartsWith(";"))
            {
                return null;
            }
            int bar = s.IndexOf('|');
            string target = (bar >= 0 ? s.Substring(0, bar) : s).Trim();
            ContentData data = new ContentData(target, index, GuessType(target));
            if (bar >= 0)
            {
                data.distractors.AddRange(s.Substring(bar + 1).Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            return data;
        }

        /// <summary>
        /// The content type of a text: one letter, a syllable (hyphen-free, at most three
        /// letters), a word, or a sentence (with a space).
        /// </summary>
        public static ContentType GuessType(string text)
        {
            if (text.Contains(" "))
            {
                return ContentType.Sentences;
            }
            if (text.Length <= 1)
            {
                return ContentType.Letters;
            }
            return text.Length <= 3 ? ContentType.Syllables : ContentType.Words;
        }

        public override string ToString()
        {
            return content;
        }
    }
}
