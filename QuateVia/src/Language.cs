using System.Collections.Generic;
using Localization;
using UnityEngine;

/// <summary>
/// The game's translated texts. Texts are looked up by key in a sheet ("Servers", "Quests",
/// "GraphoUnity", or the default sheet when none is named) in the current language. A key
/// without a text in that language takes the English text, then the Finnish one; a key with
/// no text at all gives an empty string (and a warning once), so a caller can test for a
/// missing text with string.IsNullOrEmpty.
/// </summary>
public static class Language
{
    public const string DefaultSheet = "Default";

    private static readonly LanguageCode[] fallbackLanguages = { LanguageCode.en, LanguageCode.fi };
    private static readonly Dictionary<string, LanguageSheet> sheets = new Dictionary<string, LanguageSheet>();
    private static readonly HashSet<string> reportedMissing = new HashSet<string>();

    private static LanguageCode currentLanguage = LanguageCode.fi;

    public static void SwitchLanguage(LanguageCode language)
    {
        currentLanguage = language;
    }

    public static string Get(string key)
    {
        return Get(key, DefaultSheet);
    }

    public static string Get(string key, string sheetName)
    {
        if (string.IsNullOrEmpty(sheetName))
        {
            sheetName = DefaultSheet;
        }
        lock (sheets)
        {
            LanguageSheet sheet;
            if (!sheets.TryGetValue(sheetName, out sheet))
            {
                sheet = LanguageSheet.Load(sheetName);
                sheets[sheetName] = sheet;
            }
            string text = sheet.Get(key, currentLanguage.ToString());
            for (int i = 0; text == null && i < fallbackLanguages.Length; i++)
            {
                text = sheet.Get(key, fallbackLanguages[i].ToString());
            }
            if (text == null)
            {
                if (reportedMissing.Add(sheetName + "/" + key))
                {
                    Debug.LogWarning("No text for key '" + key + "' in sheet " + sheetName);
                }
                return string.Empty;
            }
            return text;
        }
    }
}
