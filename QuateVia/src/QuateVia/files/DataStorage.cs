using System.IO;
using UnityEngine;

namespace QuateVia.files
{
    /// <summary>
    /// Where the game keeps its files, all under Application.persistentDataPath:
    /// players/&lt;playerID&gt;/ holds a player's own files and players/&lt;playerID&gt;/&lt;gameID&gt;/ the files
    /// of this game (avatar, logs, cursors); users/&lt;userID&gt;/&lt;gameID&gt;/ holds a user's files of this
    /// game; common/ the files shared by all; cache/ temporary files. Only the game folders are
    /// made when asked for; the others are returned as they are, so callers can check Exists.
    /// </summary>
    public class DataStorage
    {
        public static DataStorage Instance { get; private set; }

        private readonly string rootPath;
        private readonly string gameFolder;

        private DataStorage(string rootPath, string gameFolder)
        {
            this.rootPath = rootPath;
            this.gameFolder = gameFolder;
        }

        /// <summary>
        /// Makes the storage of the configured game; the game id names its game folders.
        /// </summary>
        public static DataStorage CreateInstance(LaunchConfig config)
        {
            Instance = new DataStorage(Application.persistentDataPath, config.gameID.ToString());
            return Instance;
        }

        /// <summary>
        /// A folder for temporary files, made if missing.
        /// </summary>
        public string TemporaryCachePath
        {
            get { return Directory.CreateDirectory(Path.Combine(rootPath, "cache")).FullName; }
        }

        public DirectoryInfo GetPlayersDir()
        {
            return new DirectoryInfo(Path.Combine(rootPath, "players"));
        }

        public DirectoryInfo GetPlayerDir(long playerID)
        {
            return new DirectoryInfo(Path.Combine(rootPath, "players", playerID.ToString()));
        }

        public FileInfo GetPlayerFile(long playerID, string fileName)
        {
            return new FileInfo(Path.Combine(GetPlayerDir(playerID).FullName, fileName));
        }

        /// <summary>
        /// The player's folder of this game, or a subfolder of it; made if missing.
        /// </summary>
        public DirectoryInfo GetPlayerGameDir(long playerID, string subFolder)
        {
            string path = Path.Combine(GetPlayerDir(playerID).FullName, gameFolder, subFolder ?? string.Empty);
            return Directory.CreateDirectory(path);
        }

        public FileInfo GetPlayerGameFile(long playerID, string fileName)
        {
            return new FileInfo(Path.Combine(GetPlayerDir(playerID).FullName, gameFolder, fileName));
        }

        public DirectoryInfo GetUserDir(long userID)
        {
            return new DirectoryInfo(Path.Combine(rootPath, "users", userID.ToString()));
        }

        public FileInfo GetUserGameFile(long userID, string fileName)
        {
            return new FileInfo(Path.Combine(GetUserDir(userID).FullName, gameFolder, fileName));
        }

        /// <summary>
        /// A file in the common folder; an empty name gives the folder's own path.
        /// </summary>
        public FileInfo GetCommonFile(string fileName)
        {
            return new FileInfo(Path.Combine(rootPath, "common", fileName ?? string.Empty));
        }
    }
}
