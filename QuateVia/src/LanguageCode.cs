/// <summary>
/// The languages of the game's texts, named by their two-letter ISO 639-1 codes (the name is
/// what the servers are sent and what heads a language column in the localization files).
/// </summary>
public enum LanguageCode
{
    fi,
    sv,
    en,
    de
}
