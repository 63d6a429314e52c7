using System.IO;
using ProtoBuf;
using QuateVia.Protobuf.User;
using UnityEngine;

namespace QuateVia.dataaccess
{
    /// <summary>
    /// The stored "stay logged in" choice: which user of which game logs in without a password.
    /// Kept as a ProtoUserAutoLogin in a file under persistentDataPath, so a fresh manager (as
    /// SponsorScreen makes) reads what UserHandler's manager saved.
    /// </summary>
    public class AutoLoginManager
    {
        private const string FILE_NAME = "autologin.dat";

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
        }

        /// <summary>
        /// The stored auto-login of this game, or null when there is none (or it is another
        /// game's, or the file cannot be read).
        /// </summary>
        public ProtoUserAutoLogin GetAutoLogin()
        {
            if (!File.Exists(FilePath))
                return null;
            try
            {
                ProtoUserAutoLogin autoLogin;
                using (FileStream s = File.OpenRead(FilePath))
                {
                    autoLogin = Serializer.Deserialize<ProtoUserAutoLogin>(s);
                }
                if (LaunchConfig.Instance != null && autoLogin.gameID != (long)(int)LaunchConfig.Instance.gameID)
                    return null;
                return autoLogin;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Could not read auto-login: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Stores the user as this game's auto-login, replacing any earlier one.
        /// </summary>
        public void SaveAutoLogin(long userID)
        {
            ProtoUserAutoLogin autoLogin = new ProtoUserAutoLogin();
            autoLogin.userID = userID;
            autoLogin.gameID = LaunchConfig.Instance != null ? (long)(int)LaunchConfig.Instance.gameID : 0;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (FileStream s = File.Create(FilePath))
            {
                Serializer.Serialize(s, autoLogin);
            }
        }

        public void RemoveAutoLogin()
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }
}
