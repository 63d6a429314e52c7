using System;
using System.Collections.Generic;
using System.IO;

namespace Localization
{
    /// <summary>
    /// One sheet of translated texts, read from Resources/Localization/&lt;sheet&gt;.txt. The file is
    /// UTF-8 text separated by tabs: the first row names the columns ("key", then one language
    /// code per column, e.g. "key fi en sv"), every other row is a key and its texts. Lines
    /// starting with '#' and blank lines are skipped; in a text "\n" stands for a line break,
    /// "\t" for a tab and "\\" for a backslash. An empty cell means that language has no text.
    /// </summary>
    public class LanguageSheet
    {
        public const string RESOURCE_FOLDER = "Localization/";

        private readonly Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string[]> rows = new Dictionary<string, string[]>();

        public string Name { get; private set; }

        /// <summary>
        /// The sheet from the game's resources; a sheet without a file is empty.
        /// </summary>
        public static LanguageSheet Load(string name)
        {
            var asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(RESOURCE_FOLDER + name);
            if (asset == null || string.IsNullOrEmpty(asset.text))
            {
                UnityEngine.Debug.LogWarning("No localization sheet " + name);
                return new LanguageSheet(name, string.Empty);
            }
            return new LanguageSheet(name, asset.text);
        }

        public LanguageSheet(string name, string text)
        {
            Name = name;
            bool header = true;
            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    string[] cells = line.Split('\t');
                    if (header)
                    {
                        for (int i = 1; i < cells.Length; i++)
                        {
                            columns[cells[i].Trim()] = i;
                        }
                        header = false;
                    }
                    else
                    {
                        rows[cells[0].Trim()] = cells;
                    }
                }
            }
        }

        /// <summary>
        /// The key's text in the language, or null when the sheet has none.
        /// </summary>
        public string Get(string key, string languageCode)
        {
            string[] cells;
            int column;
            if (key == null || !rows.TryGetValue(key, out cells) || !columns.TryGetValue(languageCode, out column)
                || column >= cells.Length || cells[column].Length == 0)
            {
                return null;
            }
            return Unescape(cells[column]);
        }

        private static string Unescape(string cell)
        {
            if (cell.IndexOf('\\') < 0)
            {
                return cell;
            }
            var sb = new System.Text.StringBuilder(cell.Length);
            for (int i = 0; i < cell.Length; i++)
            {
                char c = cell[i];
                if (c == '\\' && i + 1 < cell.Length)
                {
                    char next = cell[++i];
                    sb.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
