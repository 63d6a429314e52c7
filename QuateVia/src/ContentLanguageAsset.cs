using UnityEngine;

/// <summary>
/// The content languages that immigrant players can choose for their level content, loaded from
/// the resources as "ContentLanguages" (ContentLanguages.json: an object with a "languages"
/// list of languageCode, languageName and languageDescription).
/// </summary>
public class ContentLanguageAsset : ScriptableObject
{
    public ContentLanguage[] languages;
}
