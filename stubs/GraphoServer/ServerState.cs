// Stand-in for the game's auth, game and log servers, written for this project: the records it
// keeps in memory.
using System;
using System.Collections.Generic;

namespace GraphoServer
{
    internal class UserRecord
    {
        public long id;
        public string email;
        public byte[] salt;
        public byte[] passwordHash;
        public byte[] settings;
        public bool researcher;
        public int failedLogins;
        public DateTime lockedUntil;
    }

    internal class TokenRecord
    {
        public long userID;
        public DateTime expires;
        /// <summary>For an auth token: the refresh token it was made from.</summary>
        public string refreshToken;
    }

    internal class GroupRecord
    {
        public long id;
        public string name;
        public List<long> players = new List<long>();
    }

    internal class LogEntry
    {
        public string name;
        public byte[] data;
        public DateTime stamp;
    }

    internal class LogStore
    {
        public List<LogEntry> entries = new List<LogEntry>();
        /// <summary>Stamp of the newest log that a download has handed out (0: none yet).</summary>
        public DateTime lastDownloaded = QuateVia.NetworkPacket.GraphoPacketFormat.FromJavaMilliSeconds(0);
    }

    internal class PlayerRecord
    {
        public long id;
        public long ownerUserID;
        public string name;
        public byte gender;
        public bool excludedFromAnalysis;
        public string researchCode;
        public byte[] avatar;
        public long createdTicks;
        public string passCode;

        public bool hasState;
        public int dataVersion;
        public DateTime stateTime;
        public long points;
        public byte[] progress;
        public byte[] analysis;
        public byte[] progressOverview;

        /// <summary>Mini logs [0] and game logs [1].</summary>
        public LogStore[] logs = { new LogStore(), new LogStore() };
    }

    internal class ShareRecord
    {
        public const byte GROUPS = 1;
        public const byte PLAYERS = 2;

        public string code;
        public long sharerUserID;
        public string sharerName;
        public string targetEmail;
        public byte type;
        public List<long> ids = new List<long>();
        /// <summary>For a group share: the rights given with each group.</summary>
        public List<int> rights = new List<int>();
    }

    internal class PlayerTokenRecord
    {
        public long userID;
        public HashSet<long> players;
    }
}
