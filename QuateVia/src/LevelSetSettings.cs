/*
 * Inspector-editable descriptions of a content language and of a level set. Each has an icon and a
 * user-visible name; a language also has a code and a description, and a level set has its levels
 * file.
 */
using System;
using UnityEngine;

[Serializable]
public struct ContentLanguage {
    public Sprite languageIcon;
    [Space]
    [Tooltip("Two letter ISO language code, e.g. 'ru'")]
    public string languageCode;
    [Tooltip("User visible language name, e.g. 'Russian'")]
    public string languageName;
    [Multiline]
    public string languageDescription;
}

[Serializable]
public struct LevelSet {
    [Tooltip("Levels file in resources")]
    public TextAsset levelsFile;
    [Tooltip("User visible level set name, e.g. 'Levels for ages 6-8'")]
    public string levelsName;
    [Space]
    public Sprite setIcon;
}
