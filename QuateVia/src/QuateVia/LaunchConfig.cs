using System;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// The launch settings of one edition (game ID): its name, language, info URL and servers.
    /// They are read with JsonUtility from the LaunchConfig resource (LaunchConfig.json shipped
    /// with the game): its "default" entry, overridden field by field by the edition's entry in
    /// "games" (the one naming its gameID); a field that an entry leaves out keeps the value
    /// before it. An empty server URL means no such server, so the game runs locally. The
    /// environment variable QUATEVIA_SERVER_URL, when set, points every server at that URL.
    /// </summary>
    public class LaunchConfig
    {
        public const string RESOURCE_NAME = "LaunchConfig";
        public const string SERVER_URL_VARIABLE = "QUATEVIA_SERVER_URL";

        /// <summary>The LaunchConfig resource as JsonUtility reads it.</summary>
        [Serializable]
        private class ConfigFile
        {
            public Entry @default;
            public Entry[] games;
        }

        /// <summary>One entry of the resource; a field that it leaves out is null.</summary>
        [Serializable]
        private class Entry
        {
            public string gameID;
            public string GameName;
            public string Locale;
            public string infoURL;
            public string AuthServer;
            public string GameServer;
            public string LogServer;
        }

        private static ConfigFile configFile;

        /// <summary>
        /// The configuration of the edition being played (GameSettings.LoadSettings sets it).
        /// </summary>
        public static LaunchConfig Instance { get; set; }

        public readonly GameID gameID;

        public string GameName { get; private set; }
        public LanguageCode Locale { get; private set; }
        public string infoURL { get; private set; }

        public ServerSettings AuthServerSettings { get; private set; }
        public ServerSettings GameServerSettings { get; private set; }
        public ServerSettings LogServerSettings { get; private set; }

        public LaunchConfig(GameID gameID)
        {
            this.gameID = gameID;
            GameName = gameID.ToString();
            Locale = LanguageCode.fi;

            ConfigFile file = ReadConfig();
            string authURL = null, gameURL = null, logURL = null;
            if (file != null)
            {
                Apply(file.@default, ref authURL, ref gameURL, ref logURL);
                for (int i = 0; file.games != null && i < file.games.Length; i++)
                {
                    if (file.games[i] != null && file.games[i].gameID == gameID.ToString())
                    {
                        Apply(file.games[i], ref authURL, ref gameURL, ref logURL);
                    }
                }
            }

            string serverURL = Environment.GetEnvironmentVariable(SERVER_URL_VARIABLE);
            if (!string.IsNullOrEmpty(serverURL))
            {
                authURL = gameURL = logURL = serverURL;
            }
            AuthServerSettings = MakeServer("Auth", authURL);
            GameServerSettings = MakeServer("Game", gameURL);
            LogServerSettings = MakeServer("Log", logURL);
        }

        private void Apply(Entry entry, ref string authURL, ref string gameURL, ref string logURL)
        {
            if (entry == null)
            {
                return;
            }
            GameName = ReadString(entry.GameName, GameName);
            infoURL = ReadString(entry.infoURL, infoURL);
            authURL = ReadString(entry.AuthServer, authURL);
            gameURL = ReadString(entry.GameServer, gameURL);
            logURL = ReadString(entry.LogServer, logURL);

            LanguageCode code;
            if (!string.IsNullOrEmpty(entry.Locale))
            {
                if (Enum.TryParse(entry.Locale, true, out code))
                {
                    Locale = code;
                }
                else
                {
                    Debug.LogWarning("Unknown locale '" + entry.Locale + "' in launch config of " + gameID);
                }
            }
        }

        /// <summary>The current value when the entry leaves the field out, else its text (null when empty).</summary>
        private static string ReadString(string value, string current)
        {
            if (value == null)
            {
                return current;
            }
            return value.Length == 0 ? null : value;
        }

        private static ServerSettings MakeServer(string name, string url)
        {
            return string.IsNullOrEmpty(url) ? null : new ServerSettings(name + " server", url);
        }

        private static ConfigFile ReadConfig()
        {
            if (configFile == null)
            {
                TextAsset asset = Resources.Load<TextAsset>(RESOURCE_NAME);
                if (asset == null || string.IsNullOrEmpty(asset.text))
                {
                    Debug.LogError("Launch config resource '" + RESOURCE_NAME + "' not found; using defaults");
                    return null;
                }
                try
                {
                    configFile = JsonUtility.FromJson<ConfigFile>(asset.text);
                }
                catch (ArgumentException e)
                {
                    Debug.LogError("Launch config resource is not valid JSON: " + e.Message);
                    return null;
                }
            }
            return configFile;
        }
    }
}
