/*
 * Keeps one user's settings as text values keyed by UserSetting, read with Get and changed with
 * Set, and packs them into bytes that SendToServer passes to the game server. Set only changes
 * memory, so changes reach the server only through a later SendToServer call.
 */
using System.Collections.Generic;
using System.IO;
using Assets.shared.Script.user;
using QuateVia.connection;
using UnityEngine;

namespace QuateVia.user
{
    /// <summary>
    /// Settings of a user (UserSetting keys with text values), kept on the server with the user.
    /// </summary>
    public class UserSettings
    {
        private readonly User user;
        private readonly Dictionary<UserSetting, string> values = new Dictionary<UserSetting, string>();

        internal UserSettings(User user)
        {
            this.user = user;
        }

        public string Get(UserSetting setting, string defaultValue = null)
        {
            string value;
            // A missing key gives defaultValue, which is null unless the caller passes one.
            return values.TryGetValue(setting, out value) ? value : defaultValue;
        }

        public void Set(UserSetting setting, string value)
        {
            values[setting] = value;
        }

        public byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // The layout is an int count, then for each pair an int key and a length-prefixed
                // string; a null value is written as an empty string.
                writer.Write(values.Count);
                foreach (KeyValuePair<UserSetting, string> pair in values)
                {
                    writer.Write((int)pair.Key);
                    writer.Write(pair.Value ?? string.Empty);
                }
                // The writer is flushed so all its bytes are in the stream before ToArray copies
                // them.
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Sends the settings to the server (online users only, when there is a connection).
        /// </summary>
        public void SendToServer()
        {
            if (user.isLocal || !GameServer.ConnectionAvailable)
            {
                return;
            }
            // A failed send only logs a warning in the callback and is not retried.
            GameServer.Instance.setUserSettings(user, Serialize(), result =>
            {
                if (result != GraphoStatusCode.success)
                {
                    Debug.LogWarning("Could not save the settings of user " + user.UserName + ": " + result);
                }
            });
        }
    }
}
