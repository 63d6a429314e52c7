// Stand-in for the game's auth server, written for this project: users, passwords and the
// auth/refresh tokens.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using QuateVia.connection;

namespace GraphoServer
{
    public partial class GraphoStandInServer
    {
        /// <summary>Wrong passwords in a row before logins are refused for LockSeconds.</summary>
        public const int MAX_FAILED_LOGINS = 5;
        public const int LOCK_SECONDS = 60;

        public TimeSpan AuthTokenLifetime { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan RefreshTokenLifetime { get; set; } = TimeSpan.FromDays(90);

        /// <summary>
        /// Password reset requests, as "email token" lines (the mail the server would send).
        /// </summary>
        public List<string> SentMails { get; } = new List<string>();

        private readonly Dictionary<long, UserRecord> users = new Dictionary<long, UserRecord>();
        private readonly Dictionary<string, TokenRecord> authTokens = new Dictionary<string, TokenRecord>();
        private readonly Dictionary<string, TokenRecord> refreshTokens = new Dictionary<string, TokenRecord>();
        private long nextUserID = 1000;
        private DateTime lastNow;

        /// <summary>
        /// Now in UTC, cut to milliseconds (what a packet carries) and always later than the last
        /// call, so time stamps order the saves and logs.
        /// </summary>
        private DateTime Now()
        {
            DateTime now = QuateVia.NetworkPacket.GraphoPacketFormat.FromJavaMilliSeconds(
                QuateVia.NetworkPacket.GraphoPacketFormat.ToJavaMilliSeconds(DateTime.UtcNow));
            if (now <= lastNow)
                now = lastNow.AddMilliseconds(1);
            lastNow = now;
            return now;
        }

        /// <summary>
        /// Adds a user directly (for a test or host that starts with accounts); returns its ID.
        /// </summary>
        public long AddUser(string email, string password)
        {
            lock (stateLock)
            {
                return CreateUser(email, password).id;
            }
        }

        /// <summary>
        /// Makes every auth token handed out so far expire now; the client then has to renew it
        /// with its refresh token.
        /// </summary>
        public void ExpireAuthTokens()
        {
            lock (stateLock)
            {
                foreach (TokenRecord t in authTokens.Values)
                    t.expires = DateTime.UtcNow.AddSeconds(-1);
            }
        }

        private UserRecord CreateUser(string email, string password)
        {
            UserRecord u = new UserRecord();
            u.id = nextUserID++;
            u.email = email;
            SetPassword(u, password);
            users[u.id] = u;
            return u;
        }

        private UserRecord FindUser(string email)
        {
            if (email == null)
                return null;
            foreach (UserRecord u in users.Values)
            {
                if (string.Equals(u.email, email.Trim(), StringComparison.OrdinalIgnoreCase))
                    return u;
            }
            return null;
        }

        private static void SetPassword(UserRecord u, string password)
        {
            u.salt = RandomNumberGenerator.GetBytes(16);
            u.passwordHash = Hash(password, u.salt);
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        private static bool PasswordMatches(UserRecord u, string password)
        {
            return CryptographicOperations.FixedTimeEquals(u.passwordHash, Hash(password, u.salt));
        }

        private static bool EmailOK(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            int at = email.IndexOf('@');
            return at > 0 && at < email.Length - 1 && email.IndexOf(' ') < 0;
        }

        private static bool PasswordOK(string password)
        {
            return password != null && password.Length >= 6;
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');
        }

        private string NewAuthToken(UserRecord u, string refreshToken)
        {
            string token = NewToken();
            TokenRecord t = new TokenRecord();
            t.userID = u.id;
            t.expires = DateTime.UtcNow + AuthTokenLifetime;
            t.refreshToken = refreshToken;
            authTokens[token] = t;
            return token;
        }

        /// <summary>
        /// The user of the auth token in parameter 0; null with ErrorUserInvalidToken when it is
        /// missing, unknown or expired.
        /// </summary>
        private UserRecord Authorize(GraphoRequestPacket p, out GraphoStatusCode error)
        {
            error = GraphoStatusCode.ErrorUserInvalidToken;
            if (!p.IsStringParameter(0))
                return null;
            string token = p.GetParameter<string>(0);
            TokenRecord t;
            UserRecord u;
            if (token == null || !authTokens.TryGetValue(token, out t) || t.expires <= DateTime.UtcNow || !users.TryGetValue(t.userID, out u))
                return null;
            return u;
        }

        // email, password, key, locale → user ID
        private GraphoResponsePacket RegisterUser(GraphoRequestPacket p)
        {
            string email = p.GetParameter<string>(0);
            string password = p.GetParameter<string>(1);
            if (!EmailOK(email))
                return Reply(p, GraphoStatusCode.USERNAME_BAD);
            if (FindUser(email) != null)
                return Reply(p, GraphoStatusCode.USERNAME_EXISTS);
            if (!PasswordOK(password))
                return Reply(p, GraphoStatusCode.PASSWORD_BAD);
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.INIT_OK);
            r.AddParameter(CreateUser(email.Trim(), password).id);
            return r;
        }

        // email, password, device, permanent, game ID → user ID, refresh token, auth token
        private GraphoResponsePacket Login(GraphoRequestPacket p)
        {
            UserRecord u = FindUser(p.GetParameter<string>(0));
            if (u == null)
                return Reply(p, GraphoStatusCode.USERNAME_BAD);
            if (u.lockedUntil > DateTime.UtcNow)
            {
                GraphoResponsePacket locked = Reply(p, GraphoStatusCode.USER_LOGIN_BRUTE_FORCE_LOGIN_OPEN);
                locked.AddParameter((long)Math.Ceiling((u.lockedUntil - DateTime.UtcNow).TotalSeconds));
                return locked;
            }
            if (!PasswordMatches(u, p.GetParameter<string>(1)))
            {
                if (++u.failedLogins >= MAX_FAILED_LOGINS)
                {
                    u.failedLogins = 0;
                    u.lockedUntil = DateTime.UtcNow.AddSeconds(LOCK_SECONDS);
                }
                return Reply(p, GraphoStatusCode.USERNAME_BAD);
            }
            u.failedLogins = 0;
            string refresh = NewToken();
            TokenRecord rt = new TokenRecord();
            rt.userID = u.id;
            rt.expires = DateTime.UtcNow + RefreshTokenLifetime;
            refreshTokens[refresh] = rt;

            GraphoResponsePacket r = Reply(p, GraphoStatusCode.INIT_OK);
            r.AddParameter(u.id);
            r.AddParameter(refresh);
            r.AddParameter(NewAuthToken(u, refresh));
            return r;
        }

        // refresh token, game ID → auth token
        private GraphoResponsePacket GetAuthToken(GraphoRequestPacket p)
        {
            string refresh = p.GetParameter<string>(0);
            TokenRecord rt;
            UserRecord u;
            if (refresh == null || !refreshTokens.TryGetValue(refresh, out rt) || rt.expires <= DateTime.UtcNow || !users.TryGetValue(rt.userID, out u))
                return Reply(p, GraphoStatusCode.RT_INVALID);
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.INIT_OK);
            r.AddParameter(NewAuthToken(u, refresh));
            return r;
        }

        // auth token, refresh token: logs that device out
        private GraphoResponsePacket RemoveRefreshToken(GraphoRequestPacket p, UserRecord user)
        {
            string refresh = p.GetParameter<string>(1);
            TokenRecord rt;
            if (refresh == null || !refreshTokens.TryGetValue(refresh, out rt) || rt.userID != user.id)
                return Reply(p, GraphoStatusCode.RT_INVALID);
            RemoveTokens(user.id, t => t == refresh);
            return Reply(p, GraphoStatusCode.INIT_OK);
        }

        /// <summary>
        /// Removes the user's refresh tokens that match, with the auth tokens made from them.
        /// </summary>
        private void RemoveTokens(long userID, Func<string, bool> refreshMatches)
        {
            foreach (string key in new List<string>(refreshTokens.Keys))
            {
                if (refreshTokens[key].userID == userID && refreshMatches(key))
                    refreshTokens.Remove(key);
            }
            foreach (string key in new List<string>(authTokens.Keys))
            {
                TokenRecord t = authTokens[key];
                if (t.userID == userID && (t.refreshToken == null || refreshMatches(t.refreshToken)))
                    authTokens.Remove(key);
            }
        }

        // auth token, new password, current password, log out other devices
        private GraphoResponsePacket ChangePassword(GraphoRequestPacket p, UserRecord user)
        {
            string newPassword = p.GetParameter<string>(1);
            if (!PasswordMatches(user, p.GetParameter<string>(2)))
                return Reply(p, GraphoStatusCode.USERNAME_BAD);
            if (!PasswordOK(newPassword))
                return Reply(p, GraphoStatusCode.PASSWORD_BAD);
            SetPassword(user, newPassword);
            if (p.GetParameter<bool>(3))
            {
                string own = authTokens[p.GetParameter<string>(0)].refreshToken;
                RemoveTokens(user.id, t => t != own);
            }
            return Reply(p, GraphoStatusCode.INIT_OK);
        }

        // auth token, user name, password
        private GraphoResponsePacket DeleteAccount(GraphoRequestPacket p, UserRecord user)
        {
            if (!string.Equals(user.email, p.GetParameter<string>(1), StringComparison.OrdinalIgnoreCase) || !PasswordMatches(user, p.GetParameter<string>(2)))
                return Reply(p, GraphoStatusCode.USERNAME_BAD);
            RemoveTokens(user.id, t => true);
            users.Remove(user.id);
            RemoveUserData(user.id);
            return Reply(p, GraphoStatusCode.INIT_OK);
        }

        // email, locale: "mails" a reset token
        private GraphoResponsePacket RequestResetPassword(GraphoRequestPacket p)
        {
            UserRecord u = FindUser(p.GetParameter<string>(0));
            if (u == null)
                return Reply(p, GraphoStatusCode.USERNAME_BAD);
            SentMails.Add(u.email + " " + NewToken());
            return Reply(p, GraphoStatusCode.INIT_OK);
        }
    }
}
