/*
 * Wraps requests to the authentication server. Each call builds a GraphoRequestPacket with
 * parameters in a fixed order, sends it through the inherited Send, and maps the returned
 * GraphoStatusCode to a result for the caller's callback. Public callbacks are queued onto the
 * main thread through Loom, while AuthListener callbacks are called directly. Login and
 * registration update UserHandler's stored users and tokens, and select the user. CheckAuth and
 * GetAuthToken share a retry counter; when a refresh token is missing or rejected, HandleRelog
 * asks for the password and calls LoginWithPassword again.
 */
using System;
using QuateVia.ui.menus;
using QuateVia.Protobuf.User;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.connection
{
    /// <summary>
    /// A handler to the Authentication server, which hands out Auth & Refresh tokens. 
    /// </summary>
    public class AuthServer : GraphoServerConnection
    {
        /// <summary>
        /// The single active instance, replaced by CreateNewInstance and cleared by ShutDown;
        /// Instance, hasInstance, ConnectionAvailable and InstanceProcessing all read it.
        /// </summary>
        private static AuthServer connection;

        /// <summary>
        /// secondsLeftToLoginAgain is nonzero only for USER_LOGIN_BRUTE_FORCE_LOGIN_OPEN, where it
        /// is read from the response; every other outcome passes 0.
        /// </summary>
        public delegate void LoginCallback(GraphoStatusCode result, long secondsLeftToLoginAgain);

        public delegate void RegisterUserCallback(RegisterUserResult result);

        /// <summary>
        /// Outcome of RegisterUser; bruteforced covers both BRUTE_FORCE_ATTACK and
        /// BRUTE_FORCE_WARNING, and otherfailure covers any status not listed.
        /// </summary>
        public enum RegisterUserResult
        {
            succeeded, connectiondown, userexists, passwordbad, usernamebad, bruteforced, otherfailure
        }
        
        public delegate void RemoveRefreshTokenCallback(User user, GraphoStatusCode result);

        /// <summary>
        /// Unlike the public callbacks, CheckAuth, GetAuthToken and HandleRelog invoke this
        /// directly instead of queuing it through Loom.
        /// </summary>
        internal delegate void AuthListener(GraphoStatusCode result);

        /// <summary>
        /// Counts CheckAuth calls since the last reset, and CheckAuth throws once the count passes
        /// 10. AuthSuccess resets it to 0, as does GetAuthToken when the server gives no response.
        /// </summary>
        private int authCheckCount;

        /// <summary>
        /// Invoked by InvokeLogoutListener after the auto login is removed; may be null.
        /// </summary>
        public DefaultDelegate logoutListener;

        public AuthServer() : base() {
        }

        /// <summary>
        /// Protocol version this connection reports to its base class.
        /// </summary>
        protected override int ProtocolVersion {
            get {
                return 4;
            }
        }

        public static AuthServer Instance {
            get {
                return connection;
            }
        }

        public static bool hasInstance {
            get {
                return connection != null;
            }
        }

        /// <summary>
        /// False when no instance exists, so callers need not check hasInstance first.
        /// </summary>
        public static bool ConnectionAvailable {
            get {
                return connection != null && connection.ServerConnectionAvailable;
            }
        }

        /// <summary>
        /// The previous instance is shut down and waited for before the static field is
        /// overwritten. config and serverSettings are set on the new instance before
        /// SetupConnection receives it.
        /// </summary>
        public static void CreateNewInstance(LaunchConfig config) {
            if (connection != null) {
                connection.ShutDownAndWaitToFinish();
            }
            Debug.Log("Creating auth server instance to " + config.AuthServerSettings.ServerURL + ", server game ID " + config.gameID);
            connection = new AuthServer();
            connection.config = config;
            connection.serverSettings = config.AuthServerSettings;
            SetupConnection(connection);
        }

        /// <summary>
        /// Registers an email
        /// </summary>
        /// <param name="email">Email address, used as user id</param>
        /// <param name="password">Password</param>
        /// <param name="callback">Callback for the response</param>
        public void RegisterUser(string email, string password, RegisterUserCallback callback)
        {
            // The server reads the parameters in this order: email, password, the fixed string,
            // locale.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REGISTER_USER);
            packet.AddParameter(email);
            packet.AddParameter(password);
            packet.AddParameter("SERVER_COMMUNICATION_KEY");
            packet.AddParameter(config.Locale.ToString());
            // No user is passed to Send. A null response is reported as connectiondown; 100 and 0
            // go to Send unchanged.
            Send(null, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                if (response == null) {
                    Loom.QueueOnMainThread(delegate {
                        callback(RegisterUserResult.connectiondown);
                    });
                    return;
                }
                if (serverResult == GraphoStatusCode.INIT_OK) {
                    // On success the first response parameter is the new user ID, which becomes
                    // the local User's ID.
                    long id = response.GetNextParameter<long>();

                    // The new user is added, saved to file and selected before the callback is
                    // queued.
                    User user = new User(id, email);
                    UserHandler.Instance.AddUser(user);
                    UserHandler.Instance.SaveToFile();
                    UserHandler.Instance.SelectUser(id);
                    Loom.QueueOnMainThread(delegate {
                        callback(RegisterUserResult.succeeded);
                    });
                } else if (serverResult == GraphoStatusCode.USERNAME_EXISTS) {
                    Loom.QueueOnMainThread(delegate {
                        callback(RegisterUserResult.userexists);
                    });
                } else if (serverResult == GraphoStatusCode.PASSWORD_BAD) {
                    Loom.QueueOnMainThread(delegate {
                        callback(RegisterUserResult.passwordbad);
                    });
                } else if (serverResult == GraphoStatusCode.USERNAME_BAD) {
                    Loom.QueueOnMainThread(delegate {
                        callback(RegisterUserResult.usernamebad);
                    });
                } else if (serverResult == GraphoStatusCode.BRUTE_FORCE_ATTACK || serverResult == GraphoStatusCode.BRUTE_FORCE_WARNING) {
                    Loom.QueueOnMainThread(delegate {
                        callback(RegisterUserResult.bruteforced);
                    });
                } else {
                    Loom.QueueOnMainThread(delegate {
                        callback(RegisterUserResult.otherfailure);
                    });
                }
            }, 100, 0);
        }

        /// <summary>
        /// Logs the user to server given the name and password.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password</param>
        public void LoginWithPassword(string userName, string password, string deviceID, bool permanentLogin, LoginCallback callback) {
            // The parameter order is user name, password, device ID, permanent flag, then game ID.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.LOGIN_WITH_PASSWORD);
            packet.AddParameter(userName);
            packet.AddParameter(password);
            packet.AddParameter(deviceID);
            packet.AddParameter(permanentLogin);
            // Convert from int to long
            packet.AddParameter((long)(int)config.gameID);
            Send(null, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                // A TEST_NO_RESPONSE status is treated like a null response: both report
                // TEST_NO_RESPONSE with 0 seconds.
                if (response == null || serverResult == GraphoStatusCode.TEST_NO_RESPONSE) {
                    Loom.QueueOnMainThread(delegate {
                        callback(GraphoStatusCode.TEST_NO_RESPONSE, 0);
                    });
                    return;
                }
                // For a brute-force lockout, the response carries the seconds left before another
                // attempt, which go to the callback; no user state changes.
                if (serverResult == GraphoStatusCode.USER_LOGIN_BRUTE_FORCE_LOGIN_OPEN) {
                    long secondsLeft = response.GetNextParameter<long>();
                    Loom.QueueOnMainThread(delegate {
                        callback(serverResult, secondsLeft);
                    });
                    return;
                }
                // Only INIT_OK and SETUP_REQUIRED go on to read the user ID and tokens; any other
                // status is passed through unchanged.
                if (serverResult != GraphoStatusCode.INIT_OK && serverResult != GraphoStatusCode.SETUP_REQUIRED) {
                    Loom.QueueOnMainThread(delegate {
                        callback(serverResult, 0);
                    });
                    return;
                }                
                long userID = -1;
                if (serverResult == GraphoStatusCode.INIT_OK || serverResult == GraphoStatusCode.SETUP_REQUIRED) {
                    // On success the response holds the user ID, then the refresh token, then the
                    // auth token, read in that order.
                    userID = response.GetNextParameter<long>();
                }

                // The user is looked up by ID first, falling back to the name; a name match with a
                // different ID is dropped. Example: stored user ID 7 named a@x, server returns ID
                // 9. GetUser(9) misses, FindUser finds ID 7, the IDs differ, so a new User(9, a@x)
                // is added and saved.
                User user = UserHandler.Instance.GetUser(userID);
                if (user == null) {
                    user = UserHandler.Instance.FindUser(userName);
                }
                if (user != null) {
                    // This is reached only when the user was found by ID; the stored name is
                    // updated to the login name.
                    if (user.UserName != userName) {
                        Debug.LogWarning("Found user with same ID but different email");
                        user.UserName = userName;
                    }
                    if (user.UserID != userID) {
                        Debug.LogWarning("Found user with same email address but different ID");
                        user = null;
                    }
                }
                if (user == null) {
                    user = new User(userID, userName);
                    UserHandler.Instance.AddUser(user);
                    UserHandler.Instance.SaveToFile();
                }
                string refreshToken = response.GetNextParameter<string>();
                // Refresh token and device name are set before the optional auto-login save; the
                // auth token is assigned only after it.
                user.RefreshToken = refreshToken;
                user.deviceName = deviceID;
                // Only a permanent login is saved as auto login.
                if (permanentLogin) {
                    UserHandler.Instance.SaveAutoLogin(user);
                    UserHandler.Instance.SaveToFile();
                }
                user.AuthToken = response.GetNextParameter<string>(); //Auth Token
                // The user is selected before the callback is queued; any status other than
                // SETUP_REQUIRED that gets here is INIT_OK.
                UserHandler.Instance.SelectUser(userID);                
                if (serverResult == GraphoStatusCode.SETUP_REQUIRED) {
                    Loom.QueueOnMainThread(delegate {
                        callback(serverResult, 0);
                    });
                } else {
                    Loom.QueueOnMainThread(delegate {
                        callback(GraphoStatusCode.INIT_OK, 0);
                    });
                }
            }, 20, 0);
        }



        /// <summary>
        /// Removes the auto login and notifies the logout listener.
        /// </summary>
        internal void InvokeLogoutListener()
        {
            // Auto login is removed whether or not a listener is set.
            UserHandler.Instance.RemoveAutoLogin();
            if (logoutListener != null) {
                logoutListener();
            }
        }

        /// <summary>
        /// Reports INIT_OK at once when the auth token is longer than one character. Otherwise it
        /// fetches a token with the refresh token, or reports NO_AUTH_TOKEN if there is none. Every
        /// call, even one that finds a token, adds to the retry count.
        /// </summary>
        internal void CheckAuth(User user, AuthListener listener) {
            authCheckCount++;
            
            // Example: calls 1 to 10 pass and call 11 throws, unless AuthSuccess or a no-response
            // reply reset the count in between.
            if (authCheckCount > 10)
            {
                throw new System.InvalidOperationException("Too many auth retries!");
            }
            if (user.AuthToken == null || user.AuthToken.Length <= 1) {
                // Only a null refresh token stops here; an empty one goes on to GetAuthToken,
                // which hands it to HandleRelog.
                if (user.RefreshToken == null) {
                    listener(GraphoStatusCode.NO_AUTH_TOKEN);
                    return;
                }
                GetAuthToken(user, listener);   
            } else {
                listener(GraphoStatusCode.INIT_OK);
            }
        }

        internal void GetAuthToken(User user, AuthListener listener) {
            // Without a server connection, reports TEST_NO_RESPONSE at once and sends nothing.
            if (!ServerConnectionAvailable) {
                listener(GraphoStatusCode.TEST_NO_RESPONSE);
                return;
            }
            if (Game.IsDebugBuild) {
                Debug.Log("Get auth token");
            }
            // A null or empty refresh token cannot be exchanged, so the user is asked to log in
            // again instead.
            if (user.RefreshToken == null || user.RefreshToken.Length <= 0) {
                Debug.LogWarning("No refresh token");
                HandleRelog(user, listener);
                return;
            }

            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_AUTHTOKEN);
            packet.AddParameter(user.RefreshToken);
            // Convert from int to long
            packet.AddParameter((long)(int)config.gameID);

            Send(null, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                if (response == null || serverResult == GraphoStatusCode.TEST_NO_RESPONSE) {
                    // A missing reply resets the retry counter, so connection failures do not use
                    // up CheckAuth's ten attempts.
                    authCheckCount = 0;
                    listener(GraphoStatusCode.TEST_NO_RESPONSE);
                    return;
                }
                if (serverResult != GraphoStatusCode.INIT_OK) {
                    Debug.Log("Could not get auth token " + serverResult);
                    // Only RT_INVALID leads to a relog prompt; other failure statuses go to the
                    // listener unchanged.
                    if (serverResult == GraphoStatusCode.RT_INVALID) {
                        Debug.LogWarning("Invalid refresh token");
                        HandleRelog(user, listener);
                        return;
                    }
                    listener(serverResult);
                    return;
                }
                // The fetched token replaces the user's auth token; the retry counter is not reset
                // here.
                user.AuthToken = response.GetNextParameter<string>(); // Auth token
                Debug.Log("Auth token fetched");
                listener(GraphoStatusCode.INIT_OK);
            }, 20, 0);
        }

        /// <summary>
        /// Asks for the password, logs in again with LoginWithPassword, and reports INIT_OK or
        /// NO_AUTH_TOKEN to the listener. For a local user it returns without calling the listener.
        /// </summary>
        private void HandleRelog(User user, AuthListener listener) {
            if (user.isLocal) {
                // Local users will never get the auth token... so let's not even ask.
                return;
            }
            Debug.Log("User " + user.UserName + " needs to relog with password");
            ProtoUserAutoLogin autoLogin = UserHandler.Instance.autoLoginManager.GetAutoLogin();
            // The new login is permanent only if the stored auto login belongs to this user; this
            // is checked before the auto login is removed.
            bool permanent = autoLogin != null && autoLogin.userID == user.UserID;
            UserHandler.Instance.RemoveAutoLogin();
            Loom.QueueOnMainThread(() => {
                // If a PlayerSelector exists, the login menu module is activated instead of the
                // password dialog, and the listener is not called.
                if (GameObject.FindObjectOfType<playerselector.PlayerSelector>() != null) {
                    Game.Instance.ActivateModule(SceneName.loginMenu, false);
                    return;
                }                
                // The progress dialog is hidden while the password field is shown and restored
                // when it closes.
                ProgressDialogUI.HideDialog();
                MenuManager.Instance.ShowTextFieldDialog(Language.Get("general_enter_password"),
                    Language.Get("loginscreen_passfield", "Servers"), delegate (bool canceled, string password) {
                    ProgressDialogUI.RestoreDialog();
                    if (canceled) {
                        Debug.LogWarning("Relogging canceled");
                        listener(GraphoStatusCode.NO_AUTH_TOKEN);
                    } else
                    {
                        Debug.Log("Attempting to relog");
                        // A progress dialog is opened only if none is visible, and only that one
                        // is closed after the reply, so an existing dialog stays open.
                        bool existingDialog = ProgressDialogUI.progressDialogVisible;
                        if (!existingDialog) {
                            ProgressDialogUI.ShowProgressDialog();
                        }
                        // The login is queued through QueueNetworkCall with 10. SETUP_REQUIRED
                        // counts as success and reaches the listener as INIT_OK.
                        QueueNetworkCall(() => {
                            LoginWithPassword(user.UserName, password, Ekapeli.deviceName, permanent, delegate (GraphoStatusCode result, long secondsLeftToLoginAgain) {
                                if (!existingDialog) {
                                    ProgressDialogUI.CloseProgressDialog();
                                }
                                if (result == GraphoStatusCode.INIT_OK || result == GraphoStatusCode.SETUP_REQUIRED) {
                                    Debug.Log("Relogging succeeded");
                                    listener(GraphoStatusCode.INIT_OK);
                                } else {
                                    Debug.LogWarning("Relogging failed " + result);
                                    listener(GraphoStatusCode.NO_AUTH_TOKEN);
                                }
                            });
                        }, 10);
                    }
                }).IsPassword = true;
            });
        }

        /// <summary>
        /// Logout with the user's refresh token.
        /// </summary>
        /// <param name="user">User.</param>
        /// <param name="callback">Callback.</param>
        internal void RemoveRefreshToken(User user, RemoveRefreshTokenCallback callback) {
            // Throws ArgumentException for a null or empty refresh token before anything is sent.
            if (string.IsNullOrEmpty(user.RefreshToken)) {
                throw new ArgumentException("No refresh token on user " + user.UserID);
            }
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REMOVE_REFRESH_TOKEN);
            // Sends the auth token, then the refresh token; unlike login, the user is passed to
            // Send.
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(user.RefreshToken);
            Send(user, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                if (response == null || serverResult == GraphoStatusCode.TEST_NO_RESPONSE) {
                    Loom.QueueOnMainThread(delegate {
                        callback(user, GraphoStatusCode.TEST_NO_RESPONSE);
                    });
                    return;
                }
                // Any reply, even a failure status, resets the retry counter before the status
                // goes to the callback.
                AuthSuccess();
                Loom.QueueOnMainThread(delegate {
                    callback(user, serverResult);
                });
            }, 100, 0);
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="user">User.</param>
        /// <param name="currentPassword">Current password.</param>
        /// <param name="newPassword">New password.</param>
        /// <param name="callback">Callback.</param>
        public void ChangePassword(User user, string currentPassword, string newPassword,  bool logOutDevices, ChangePasswordCallback callback) {
            // newPassword is added before currentPassword, and the request is sent in this order.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.CHANGE_PASSWORD);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(newPassword);
            packet.AddParameter(currentPassword);
            packet.AddParameter(logOutDevices);
            Send(user, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                if (response == null) {
                    Loom.QueueOnMainThread(delegate {
                        callback(ChangePasswordResult.connectiondown);
                    });
                    return;
                }
                // USERNAME_BAD maps to oldPasswordFailure and PASSWORD_BAD to
                // passwordNotComplexEnough; any other non-OK status becomes otherfailure.
                if (serverResult == GraphoStatusCode.USERNAME_BAD) {
                    Loom.QueueOnMainThread(delegate {
                        callback(ChangePasswordResult.oldPasswordFailure);
                    });
                    return;
                }
                if (serverResult == GraphoStatusCode.PASSWORD_BAD) {
                    Loom.QueueOnMainThread(delegate {
                        callback(ChangePasswordResult.passwordNotComplexEnough);
                    });
                    return;
                }
                if (serverResult != GraphoStatusCode.INIT_OK) {
                    Loom.QueueOnMainThread(delegate {
                        callback(ChangePasswordResult.otherfailure);
                    });
                    return;
                }
                Loom.QueueOnMainThread(delegate {
                    callback(ChangePasswordResult.succeeded);
                });
            }, 100, 0);
        }

        public delegate void ChangePasswordCallback(ChangePasswordResult result);

        public enum ChangePasswordResult
        {
            succeeded,
            connectiondown,
            passwordNotComplexEnough,
            otherfailure,
            oldPasswordFailure
        }

        /// <summary>
        /// Deletes the user account.
        /// </summary>
        /// <param name="user">User.</param>
        /// <param name="userPassword">User password.</param>
        /// <param name="callback">Callback.</param>
        public void DeleteUserAccount(User user, string userPassword, DeleteUserAccountCallback callback) {
            // Sends the auth token, user name and password in that order; USERNAME_BAD maps to
            // invalidinfo and any other non-OK status to otherfailure.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.DELETE_ACCOUNT);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(user.UserName);
            packet.AddParameter(userPassword);
            Send(user, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                if (response == null) {
                    Loom.QueueOnMainThread(delegate {
                        callback(DeleteUserAccountResult.connectiondown);
                    });
                    return;
                }
                if (serverResult == GraphoStatusCode.USERNAME_BAD) {
                    Loom.QueueOnMainThread(delegate {
                        callback(DeleteUserAccountResult.invalidinfo);
                    });
                    return;
                }
                if (serverResult != GraphoStatusCode.INIT_OK) {
                    Loom.QueueOnMainThread(delegate {
                        callback(DeleteUserAccountResult.otherfailure);
                    });
                    return;
                }
                Loom.QueueOnMainThread(delegate {
                    callback(DeleteUserAccountResult.succeeded);
                });
            }, 100, 0);
        }

        public delegate void DeleteUserAccountCallback(DeleteUserAccountResult result);

        public enum DeleteUserAccountResult
        {
            succeeded,
            connectiondown,
            invalidinfo,
            otherfailure
        }

        /// <summary>
        /// Requests new password to email.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="callback">Callback.</param>
        public void RequestNewPasswordToEmail(string email, RequestPasswordCallback callback) {
            // The locale is sent with the email; any status other than INIT_OK is reported as
            // otherfailure.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REQUEST_RESET_PASSWORD);
            packet.AddParameter(email);
            packet.AddParameter(config.Locale.ToString());
            Send(null, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                if (response == null)
                {
                    Loom.QueueOnMainThread(delegate {
                        callback(RequestPasswordResult.connectiondown);
                    });
                    return;
                }
                if (serverResult != GraphoStatusCode.INIT_OK) {
                    Loom.QueueOnMainThread(delegate {
                        callback(RequestPasswordResult.otherfailure);
                    });
                    return;
                }
                Loom.QueueOnMainThread(delegate {
                    callback(RequestPasswordResult.succeeded);
                });
            }, 100, 0);
        }

        public delegate void RequestPasswordCallback(RequestPasswordResult result);

        public enum RequestPasswordResult
        {
            succeeded,
            connectiondown,
            otherfailure
        }

        public void VerifyPassword(User user, string password, VerifyPasswordCallback callback) {
            // USERNAME_BAD maps to passwordwrong and INIT_OK to passwordok; any other status, and
            // a null response, is reported as connectiondown.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.VERIFY_PASSWORD);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(password);
            Send(user, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {                
                if (response == null) {
                    Loom.QueueOnMainThread(delegate {
                        callback(VerifyPasswordResult.connectiondown);
                    });
                } else if (serverResult == GraphoStatusCode.USERNAME_BAD) {
                    Loom.QueueOnMainThread(delegate {
                        callback(VerifyPasswordResult.passwordwrong);
                    });
                } else if (serverResult == GraphoStatusCode.INIT_OK) {
                    Loom.QueueOnMainThread(delegate {
                        callback(VerifyPasswordResult.passwordok);
                    });
                } else {
                    Loom.QueueOnMainThread(delegate {
                        callback(VerifyPasswordResult.connectiondown);
                    });
                }
            }, 100, 0);
        }

        public delegate void VerifyPasswordCallback(VerifyPasswordResult result);

        public enum VerifyPasswordResult
        {
            passwordok,
            passwordwrong,
            connectiondown
        }

        /// <summary>
        /// Resets the auth retry counter after a successful authentication.
        /// </summary>
        public void AuthSuccess()
        {
            // RemoveRefreshToken calls this on any reply; CheckAuth's limit counts calls since the
            // last reset.
            authCheckCount = 0;
        }

        public static bool InstanceProcessing {
            get {
                // True only when an instance exists and it is processing.
                return connection != null && connection.IsProcessing;
            }
        }

        public override void ShutDown() {
            // Clears the static field, so Instance returns null and hasInstance false afterwards.
            connection = null;
        }
    }
}
