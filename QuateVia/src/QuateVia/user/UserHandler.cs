using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.dataaccess;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.User;
using UnityEngine;

namespace QuateVia.user
{
    /// <summary>
    /// The users known on this device and the one logged in. The users are saved together as a
    /// ProtoUsersSave; the local user (ID 0) always exists. At start the user of the stored
    /// auto-login is selected, else the local user.
    /// </summary>
    public class UserHandler
    {
        public const string USERS_FILE_NAME = "users.save";
        private const string LOCAL_USER_NAME = "local";

        private static UserHandler _instance;
        private static readonly object instanceLock = new object();

        public readonly AutoLoginManager autoLoginManager = new AutoLoginManager();

        private readonly List<User> users = new List<User>();
        private User currentUser;

        /// <summary>
        /// The users of the data storage: read from its users file on first use.
        /// </summary>
        public static UserHandler Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new UserHandler();
                        _instance.LoadFromFile();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The logged in user (the local user when no one has logged in).
        /// </summary>
        public User CurrentUser
        {
            get { return currentUser; }
            set { currentUser = value; }
        }

        /// <summary>
        /// A copy of the list of users.
        /// </summary>
        internal List<User> Users
        {
            get
            {
                lock (users)
                {
                    return new List<User>(users);
                }
            }
        }

        public User GetUser(long userID)
        {
            lock (users)
            {
                return users.Find(u => u.UserID == userID);
            }
        }

        /// <summary>
        /// The user with that name (letter case ignored), or null.
        /// </summary>
        public User FindUser(string userName)
        {
            lock (users)
            {
                return users.Find(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Adds the user, replacing a user with the same ID.
        /// </summary>
        public void AddUser(User user)
        {
            lock (users)
            {
                users.RemoveAll(u => u.UserID == user.UserID);
                users.Add(user);
            }
        }

        public void SelectUser(long userID)
        {
            User user = GetUser(userID);
            if (user == null)
            {
                throw new ArgumentException("Unknown user " + userID);
            }
            CurrentUser = user;
        }

        /// <summary>
        /// Removes the user with its groups and auto-login from this device; the local user is
        /// selected if it was the current one.
        /// </summary>
        public void DeleteUser(User user)
        {
            if (user == null || user.isLocal)
            {
                return;
            }
            lock (users)
            {
                users.RemoveAll(u => u.UserID == user.UserID);
            }
            user.DeleteGroups();
            ProtoUserAutoLogin autoLogin = autoLoginManager.GetAutoLogin();
            if (autoLogin != null && autoLogin.userID == user.UserID)
            {
                RemoveAutoLogin();
            }
            if (CurrentUser == user)
            {
                CurrentUser = GetUser(User.LOCAL_USER_ID);
            }
            SaveToFile();
        }

        public void SaveAutoLogin(User user)
        {
            autoLoginManager.SaveAutoLogin(user.UserID);
        }

        public void RemoveAutoLogin()
        {
            autoLoginManager.RemoveAutoLogin();
        }

        /// <summary>
        /// Replaces a player's old ID with the new one in the groups of every user.
        /// </summary>
        internal void ReplacePlayerIDInGroups(long oldPlayerID, long newPlayerID)
        {
            foreach (User user in Users)
            {
                user.ReplacePlayerID(oldPlayerID, newPlayerID);
            }
        }

        public void SaveToFile()
        {
            ProtoUsersSave save = new ProtoUsersSave();
            save.users = new List<ProtoUser>();
            foreach (User user in Users)
            {
                save.users.Add(user.ToProto());
            }
            try
            {
                FileOperations.WriteBinaryFileAuto(save.SerializeProtoObject(), GetFile(), FileOperations.DefaultFileFlags);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void LoadFromFile()
        {
            FileInfo file = GetFile();
            try
            {
                if (file.Exists && file.Length > 0)
                {
                    ProtoUsersSave save = FileOperations.ReadBinaryFileBytesAuto(file).DeserializeProtoObject<ProtoUsersSave>();
                    if (save != null && save.users != null)
                    {
                        foreach (ProtoUser proto in save.users)
                        {
                            AddUser(User.FromProto(proto));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (GetUser(User.LOCAL_USER_ID) == null)
            {
                AddUser(new User(User.LOCAL_USER_ID, LOCAL_USER_NAME));
            }

            ProtoUserAutoLogin autoLogin = autoLoginManager.GetAutoLogin();
            User autoLoginUser = autoLogin != null ? GetUser(autoLogin.userID) : null;
            CurrentUser = autoLoginUser ?? GetUser(User.LOCAL_USER_ID);
        }

        private static FileInfo GetFile()
        {
            return DataStorage.Instance.GetCommonFile(USERS_FILE_NAME);
        }
    }
}
