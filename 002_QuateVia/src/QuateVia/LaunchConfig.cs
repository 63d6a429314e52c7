using System;
using System.Text.Json;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// The launch settings of one edition (game ID): its name, language, info URL and servers.
    /// They are read from the LaunchConfig resource (LaunchConfig.json shipped with the game): its
    /// "default" entry, overridden field by field by the edition's entry under "games". An empty
    /// server URL means no such server, so the game runs locally. The environment variable
    /// QUATEVIA_SERVER_URL, when set, points every server at that URL.
    /// </summary>
    public class LaunchConfig
    {
        public const string RESOURCE_NAME = "LaunchConfig";
        public const string SERVER_URL_VARIABLE = "QUATEVIA_SERVER_URL";

        private static JsonDocument configDocument;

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

            JsonElement root = ReadConfig();
            string authURL = null, gameURL = null, logURL = null;
            if (root.ValueKind == JsonValueKind.Object)
            {
                JsonElement entry;
                if (root.TryGetProperty("default", out entry))
                {
                    Apply(entry, ref authURL, ref gameURL, ref logURL);
                }
                JsonElement games;
                if (root.TryGetProperty("games", out games) && games.ValueKind == JsonValueKind.Object
                    && games.TryGetProperty(gameID.ToString(), out entry))
                {
                    Apply(entry, ref authURL, ref gameURL, ref logURL);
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

        private void Apply(JsonElement entry, ref string authURL, ref string gameURL, ref string logURL)
        {
            if (entry.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            GameName = ReadString(entry, "GameName", GameName);
            infoURL = ReadString(entry, "infoURL", infoURL);
            authURL = ReadString(entry, "AuthServer", authURL);
            gameURL = ReadString(entry, "GameServer", gameURL);
            logURL = ReadString(entry, "LogServer", logURL);

            string locale = ReadString(entry, "Locale", null);
            LanguageCode code;
            if (locale != null)
            {
                if (Enum.TryParse(locale, true, out code))
                {
                    Locale = code;
                }
                else
                {
                    Debug.LogWarning("Unknown locale '" + locale + "' in launch config of " + gameID);
                }
            }
        }

        private static string ReadString(JsonElement entry, string name, string current)
        {
            JsonElement value;
            if (!entry.TryGetProperty(name, out value))
            {
                return current;
            }
            string text = value.ValueKind == JsonValueKind.String ? value.GetString() : null;
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static ServerSettings MakeServer(string name, string url)
        {
            return string.IsNullOrEmpty(url) ? null : new ServerSettings(name + " server", url);
        }

        private static JsonElement ReadConfig()
        {
            if (configDocument == null)
            {
                TextAsset asset = Resources.Load<TextAsset>(RESOURCE_NAME);
                if (asset == null || string.IsNullOrEmpty(asset.text))
                {
                    Debug.LogError("Launch config resource '" + RESOURCE_NAME + "' not found; using defaults");
                    return default(JsonElement);
                }
                try
                {
                    configDocument = JsonDocument.Parse(asset.text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
                }
                catch (JsonException e)
                {
                    Debug.LogError("Launch config resource is not valid JSON: " + e.Message);
                    return default(JsonElement);
                }
            }
            return configDocument.RootElement;
        }
    }
}
