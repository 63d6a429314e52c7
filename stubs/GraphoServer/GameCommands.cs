// Stand-in for the game's game server, written for this project: player groups and their
// rights, players, game states, user settings, research codes and shares.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using QuateVia.connection;
using QuateVia.Protobuf.User;

namespace GraphoServer
{
    public partial class GraphoStandInServer
    {
        // Rights types, as the game's GroupRightsType numbers them.
        private const int RIGHTS_OWNER = 1;
        private const int RIGHTS_MODIFY = 2;
        private const int RIGHTS_PLAY = 3;

        /// <summary>User settings larger than this answer toomuchdata.</summary>
        public const int MAX_USER_SETTINGS = 65536;

        /// <summary>The environment variable naming the research codes that the server knows, separated by commas.</summary>
        public const string RESEARCH_CODES_VARIABLE = "QUATEVIA_RESEARCH_CODES";

        private readonly Dictionary<long, GroupRecord> groups = new Dictionary<long, GroupRecord>();
        /// <summary>Who may do what with which group, in the game's own rights record.</summary>
        private readonly List<ProtoPlayerGroupRights> rights = new List<ProtoPlayerGroupRights>();
        private readonly Dictionary<long, PlayerRecord> players = new Dictionary<long, PlayerRecord>();
        private readonly Dictionary<string, ShareRecord> shares = new Dictionary<string, ShareRecord>();
        private readonly HashSet<string> researchCodes = new HashSet<string>((Environment.GetEnvironmentVariable(RESEARCH_CODES_VARIABLE) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
        private long nextGroupID = 5000;
        private long nextPlayerID = 10000;

        private int RightsOf(long userID, long groupID)
        {
            foreach (ProtoPlayerGroupRights r in rights)
            {
                if (r.userID == userID && r.groupID == groupID)
                    return r.rightsType;
            }
            return 0;
        }

        private static bool CanModify(int rightsType)
        {
            return rightsType == RIGHTS_OWNER || rightsType == RIGHTS_MODIFY;
        }

        private void SetRights(long userID, long groupID, int rightsType)
        {
            rights.RemoveAll(r => r.userID == userID && r.groupID == groupID);
            ProtoPlayerGroupRights entry = new ProtoPlayerGroupRights();
            entry.userID = userID;
            entry.groupID = groupID;
            entry.rightsType = rightsType;
            rights.Add(entry);
        }

        /// <summary>
        /// The user's own group of that name (the default group "#default", where every player
        /// that the user registers goes, or the archived "#archived", as the game names them:
        /// User.GetDefaultPlayerGroupName), made with owner rights when missing.
        /// </summary>
        private GroupRecord OwnGroupOf(UserRecord user, string name)
        {
            foreach (GroupRecord g in GroupsOf(user.id))
            {
                if (g.name == name && RightsOf(user.id, g.id) == RIGHTS_OWNER)
                    return g;
            }
            GroupRecord group = new GroupRecord();
            group.id = nextGroupID++;
            group.name = name;
            groups[group.id] = group;
            SetRights(user.id, group.id, RIGHTS_OWNER);
            return group;
        }

        private List<GroupRecord> GroupsOf(long userID)
        {
            List<GroupRecord> list = new List<GroupRecord>();
            foreach (ProtoPlayerGroupRights r in rights)
            {
                GroupRecord g;
                if (r.userID == userID && groups.TryGetValue(r.groupID, out g))
                    list.Add(g);
            }
            return list;
        }

        /// <summary>
        /// The player if the user owns it or has rights to a group holding it; with modify, only
        /// owner or modify rights count.
        /// </summary>
        private PlayerRecord Accessible(UserRecord user, long playerID, bool modify)
        {
            PlayerRecord player;
            if (!players.TryGetValue(playerID, out player))
                return null;
            if (player.ownerUserID == user.id)
                return player;
            foreach (GroupRecord g in GroupsOf(user.id))
            {
                if (g.players.Contains(playerID) && (!modify || CanModify(RightsOf(user.id, g.id))))
                    return player;
            }
            return null;
        }

        private List<long> AccessiblePlayers(UserRecord user)
        {
            List<long> list = new List<long>();
            foreach (PlayerRecord player in players.Values)
            {
                if (Accessible(user, player.id, false) != null)
                    list.Add(player.id);
            }
            list.Sort();
            return list;
        }

        private int UsersOfGroup(long groupID)
        {
            int n = 0;
            foreach (ProtoPlayerGroupRights r in rights)
            {
                if (r.groupID == groupID)
                    n++;
            }
            return n;
        }

        /// <summary>
        /// Shared: more than one user reaches the player.
        /// </summary>
        private bool IsShared(PlayerRecord player)
        {
            HashSet<long> reach = new HashSet<long> { player.ownerUserID };
            foreach (ProtoPlayerGroupRights r in rights)
            {
                GroupRecord g;
                if (groups.TryGetValue(r.groupID, out g) && g.players.Contains(player.id))
                    reach.Add(r.userID);
            }
            return reach.Count > 1;
        }

        /// <summary>
        /// After a user is deleted: its rights go, groups nobody has rights to go, and its
        /// players that no group holds go.
        /// </summary>
        private void RemoveUserData(long userID)
        {
            rights.RemoveAll(r => r.userID == userID);
            foreach (long gid in new List<long>(groups.Keys))
            {
                if (UsersOfGroup(gid) == 0)
                    groups.Remove(gid);
            }
            foreach (PlayerRecord player in new List<PlayerRecord>(players.Values))
            {
                if (player.ownerUserID != userID)
                    continue;
                bool inGroup = false;
                foreach (GroupRecord g in groups.Values)
                    inGroup |= g.players.Contains(player.id);
                if (!inGroup)
                    players.Remove(player.id);
            }
            foreach (string code in new List<string>(shares.Keys))
            {
                if (shares[code].sharerUserID == userID)
                    shares.Remove(code);
            }
        }

        // auth, code
        private GraphoResponsePacket ValidatePlayerCode(GraphoRequestPacket p)
        {
            string code = p.GetParameter<string>(1);
            return Reply(p, code != null && researchCodes.Contains(code.Trim()) ? GraphoStatusCode.success : GraphoStatusCode.IncorrectResearchID);
        }

        // auth, name → group ID
        private GraphoResponsePacket CreatePlayerGroup(GraphoRequestPacket p, UserRecord user)
        {
            string name = p.GetParameter<string>(1);
            if (string.IsNullOrWhiteSpace(name))
                return Reply(p, GraphoStatusCode.invalidformat);
            GroupRecord g = new GroupRecord();
            g.id = nextGroupID++;
            g.name = name;
            groups[g.id] = g;
            SetRights(user.id, g.id, RIGHTS_OWNER);
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(g.id);
            return r;
        }

        // auth, group ID, count, player IDs: the group's new player list
        private GraphoResponsePacket UpdatePlayerGroup(GraphoRequestPacket p, UserRecord user)
        {
            GroupRecord g;
            if (!groups.TryGetValue(p.GetParameter<long>(1), out g))
                return Reply(p, GraphoStatusCode.failure);
            if (!CanModify(RightsOf(user.id, g.id)))
                return Reply(p, GraphoStatusCode.unauthorized);
            int count = p.GetParameter<int>(2);
            if (p.ParameterCount != 3 + count)
                return Reply(p, GraphoStatusCode.invalidformat);
            List<long> list = new List<long>();
            for (int i = 0; i < count; i++)
            {
                long pid = p.GetParameter<long>(3 + i);
                // A player joins only if the user reaches it already (or it is in the group).
                if (!g.players.Contains(pid) && Accessible(user, pid, false) == null)
                    return Reply(p, GraphoStatusCode.unauthorized);
                if (!list.Contains(pid))
                    list.Add(pid);
            }
            g.players = list;
            return Reply(p, GraphoStatusCode.success);
        }

        // auth, group ID, new name
        private GraphoResponsePacket RenamePlayerGroup(GraphoRequestPacket p, UserRecord user)
        {
            GroupRecord g;
            if (!groups.TryGetValue(p.GetParameter<long>(1), out g))
                return Reply(p, GraphoStatusCode.failure);
            if (!CanModify(RightsOf(user.id, g.id)))
                return Reply(p, GraphoStatusCode.unauthorized);
            string name = p.GetParameter<string>(2);
            if (string.IsNullOrWhiteSpace(name))
                return Reply(p, GraphoStatusCode.invalidformat);
            g.name = name;
            return Reply(p, GraphoStatusCode.success);
        }

        // auth, group ID: the owner removes the group, anyone else leaves it
        private GraphoResponsePacket DeletePlayerGroup(GraphoRequestPacket p, UserRecord user)
        {
            long gid = p.GetParameter<long>(1);
            int r = RightsOf(user.id, gid);
            if (r == 0 || !groups.ContainsKey(gid))
                return Reply(p, GraphoStatusCode.failure);
            if (r == RIGHTS_OWNER)
            {
                groups.Remove(gid);
                rights.RemoveAll(x => x.groupID == gid);
            }
            else
            {
                rights.RemoveAll(x => x.groupID == gid && x.userID == user.id);
            }
            return Reply(p, GraphoStatusCode.success);
        }

        // auth, name, gender, player ID, excluded, research code, avatar, first played, created,
        // created ticks, pass code, group count (byte), group IDs → player ID; the user's own
        // player is in the user's default group too
        private GraphoResponsePacket RegisterPlayer(GraphoRequestPacket p, UserRecord user)
        {
            int groupCount = p.GetParameter<byte>(11);
            if (p.ParameterCount != 12 + groupCount)
                return Reply(p, GraphoStatusCode.invalidformat);
            List<GroupRecord> toGroups = new List<GroupRecord>();
            for (int i = 0; i < groupCount; i++)
            {
                GroupRecord g;
                if (!groups.TryGetValue(p.GetParameter<long>(12 + i), out g) || !CanModify(RightsOf(user.id, g.id)))
                    return Reply(p, GraphoStatusCode.unauthorized);
                toGroups.Add(g);
            }
            // A known player that the user may change is registered again under its ID;
            // anything else gets a new ID.
            long clientID = p.GetParameter<long>(3);
            PlayerRecord player = clientID > 0 ? Accessible(user, clientID, true) : null;
            if (player == null)
            {
                player = new PlayerRecord();
                player.id = nextPlayerID++;
                player.ownerUserID = user.id;
                players[player.id] = player;
            }
            player.name = p.GetParameter<string>(1);
            player.gender = p.GetParameter<byte>(2);
            player.excludedFromAnalysis = p.GetParameter<bool>(4);
            player.researchCode = p.GetParameter<string>(5);
            player.avatar = p.GetParameter<byte[]>(6);
            player.createdTicks = p.GetParameter<long>(9);
            player.passCode = p.GetParameter<string>(10);
            if (player.ownerUserID == user.id)
                toGroups.Add(OwnGroupOf(user, "#default"));
            foreach (GroupRecord g in toGroups)
            {
                if (!g.players.Contains(player.id))
                    g.players.Add(player.id);
            }
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(player.id);
            return r;
        }

        // auth, player ID, new name
        private GraphoResponsePacket RenamePlayer(GraphoRequestPacket p, UserRecord user)
        {
            PlayerRecord player = Accessible(user, p.GetParameter<long>(1), true);
            if (player == null)
                return Reply(p, GraphoStatusCode.unauthorized);
            player.name = p.GetParameter<string>(2);
            return Reply(p, GraphoStatusCode.success);
        }

        // auth, player ID, PIN
        private GraphoResponsePacket ChangePlayerPin(GraphoRequestPacket p, UserRecord user)
        {
            PlayerRecord player = Accessible(user, p.GetParameter<long>(1), true);
            if (player == null)
                return Reply(p, GraphoStatusCode.unauthorized);
            player.passCode = p.GetParameter<string>(2);
            return Reply(p, GraphoStatusCode.success);
        }

        // auth → status byte (bit 0: shares wait for the user), group count, and per group
        // (the default and archived groups always among them, as the game's group list expects two
        // at least): ID, name, rights, shared, player count, player IDs
        private GraphoResponsePacket GetPlayerGroups(GraphoRequestPacket p, UserRecord user)
        {
            OwnGroupOf(user, "#default");
            OwnGroupOf(user, "#archived");
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(PendingSharesFor(user).Count > 0 ? (byte)1 : (byte)0);
            List<GroupRecord> list = GroupsOf(user.id);
            list.Sort((a, b) => a.id.CompareTo(b.id));
            r.AddParameter(list.Count);
            foreach (GroupRecord g in list)
            {
                r.AddParameter(g.id);
                r.AddParameter(g.name);
                r.AddParameter(RightsOf(user.id, g.id));
                r.AddParameter(UsersOfGroup(g.id) > 1);
                r.AddParameter(g.players.Count);
                foreach (long pid in g.players)
                    r.AddParameter(pid);
            }
            return r;
        }

        // auth, group name (null: every player the user reaches), with time stamps →
        // player IDs, each followed by its game state's time stamp when asked
        private GraphoResponsePacket GetPlayers(GraphoRequestPacket p, UserRecord user)
        {
            string groupName = p.GetParameter<string>(1);
            bool stamps = p.GetParameter<bool>(2);
            List<long> ids;
            if (string.IsNullOrEmpty(groupName))
            {
                ids = AccessiblePlayers(user);
            }
            else
            {
                ids = null;
                foreach (GroupRecord g in GroupsOf(user.id))
                {
                    if (g.name == groupName)
                        ids = new List<long>(g.players);
                }
                if (ids == null)
                    return Reply(p, GraphoStatusCode.failure);
            }
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            foreach (long pid in ids)
            {
                r.AddParameter(pid);
                if (stamps)
                    r.AddParameter(players[pid].stateTime);
            }
            return r;
        }

        // auth, player IDs → their research codes in the same order
        private GraphoResponsePacket GetPlayersResearch(GraphoRequestPacket p, UserRecord user)
        {
            List<string> codes = new List<string>();
            for (int i = 1; i < p.ParameterCount; i++)
            {
                long pid = p.GetParameter<long>(i);
                PlayerRecord player = Accessible(user, pid, false);
                if (player == null)
                {
                    GraphoResponsePacket denied = Reply(p, GraphoStatusCode.unauthorized);
                    denied.AddParameter("No rights to player " + pid);
                    return denied;
                }
                codes.Add(player.researchCode ?? string.Empty);
            }
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            foreach (string code in codes)
                r.AddParameter(code);
            return r;
        }

        // auth, (player ID, known time stamp)* → per reachable player: ID, research code, name,
        // gender, state time, avatar, progress overview, newest mini log time, created ticks,
        // pass code, shared, data version
        private GraphoResponsePacket GetPlayersProfile(GraphoRequestPacket p, UserRecord user)
        {
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            for (int i = 1; i + 1 < p.ParameterCount; i += 2)
            {
                PlayerRecord player = Accessible(user, p.GetParameter<long>(i), false);
                if (player == null)
                    continue;
                r.AddParameter(player.id);
                r.AddParameter(player.researchCode ?? string.Empty);
                r.AddParameter(player.name ?? string.Empty);
                r.AddParameter(player.gender);
                r.AddParameter(player.stateTime);
                r.AddParameter(player.avatar);
                r.AddParameter(player.progressOverview);
                List<LogEntry> miniLogs = player.logs[MINI_LOGS].entries;
                r.AddParameter(miniLogs.Count > 0 ? miniLogs[miniLogs.Count - 1].stamp : player.logs[MINI_LOGS].lastDownloaded);
                r.AddParameter(player.createdTicks);
                r.AddParameter(player.passCode ?? string.Empty);
                r.AddParameter(IsShared(player));
                r.AddParameter(player.dataVersion);
            }
            return r;
        }

        // auth, player IDs → token and the IDs it covers
        private GraphoResponsePacket GetPlayerToken(GraphoRequestPacket p, UserRecord user)
        {
            HashSet<long> covered = new HashSet<long>();
            for (int i = 1; i < p.ParameterCount; i++)
            {
                long pid = p.GetParameter<long>(i);
                if (Accessible(user, pid, false) != null)
                    covered.Add(pid);
            }
            if (covered.Count == 0)
                return Reply(p, GraphoStatusCode.unauthorized);
            string token = NewToken();
            PlayerTokenRecord t = new PlayerTokenRecord();
            t.userID = user.id;
            t.players = covered;
            playerTokens[token] = t;
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(token);
            foreach (long pid in covered)
                r.AddParameter(pid);
            return r;
        }

        // auth, cursor (null: from the start) → count, player IDs, next cursor; researchers only
        private GraphoResponsePacket GetPlayerIDsForLogQueries(GraphoRequestPacket p, UserRecord user)
        {
            if (!user.researcher)
                return Reply(p, GraphoStatusCode.unauthorized);
            long after;
            if (!long.TryParse(p.GetParameter<string>(1), out after))
                after = 0;
            List<long> ids = new List<long>(players.Keys);
            ids.Sort();
            List<long> page = new List<long>();
            foreach (long pid in ids)
            {
                if (pid > after && page.Count < 100)
                    page.Add(pid);
            }
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(page.Count);
            foreach (long pid in page)
                r.AddParameter(pid);
            r.AddParameter((page.Count > 0 ? page[page.Count - 1] : after).ToString());
            return r;
        }

        // auth, player ID, type, client's last loaded server time, progress, analysis, points,
        // avatar, progress overview, force
        private GraphoResponsePacket SetGameState(GraphoRequestPacket p, UserRecord user)
        {
            PlayerRecord player = Accessible(user, p.GetParameter<long>(1), false);
            if (player == null)
                return Reply(p, GraphoStatusCode.unauthorized);
            int type = p.GetParameter<int>(2);
            DateTime clientLoaded = p.GetParameter<DateTime>(3);
            long points = p.GetParameter<long>(6);
            bool force = p.GetParameter<bool>(9);
            if (player.hasState && !force)
            {
                // Someone saved after this client last loaded, or the saved state has more points:
                // the server keeps its copy and tells what it has.
                GraphoStatusCode kept = GraphoStatusCode.none;
                if (player.stateTime > clientLoaded)
                    kept = GraphoStatusCode.success_saveddataisnewer;
                else if (player.points > points)
                    kept = GraphoStatusCode.success_savedatanotupdatedinserver;
                if (kept != GraphoStatusCode.none)
                {
                    GraphoResponsePacket k = Reply(p, kept);
                    k.AddParameter(player.dataVersion);
                    k.AddParameter(player.stateTime);
                    k.AddParameter(player.points);
                    return k;
                }
            }
            player.hasState = true;
            player.dataVersion = type;
            player.progress = p.GetParameter<byte[]>(4);
            player.analysis = p.GetParameter<byte[]>(5);
            player.points = points;
            player.avatar = p.GetParameter<byte[]>(7);
            byte[] overview = p.GetParameter<byte[]>(8);
            if (overview != null)
                player.progressOverview = overview;
            player.stateTime = Now();
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(player.stateTime);
            return r;
        }

        // auth, player ID → nothing when no state is saved, else version, time, points, progress,
        // analysis, avatar, progress overview
        private GraphoResponsePacket GetGameState(GraphoRequestPacket p, UserRecord user)
        {
            PlayerRecord player = Accessible(user, p.GetParameter<long>(1), false);
            if (player == null)
                return Reply(p, GraphoStatusCode.unauthorized);
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            if (player.hasState)
            {
                r.AddParameter(player.dataVersion);
                r.AddParameter(player.stateTime);
                r.AddParameter(player.points);
                r.AddParameter(player.progress);
                r.AddParameter(player.analysis);
                r.AddParameter(player.avatar);
                r.AddParameter(player.progressOverview);
            }
            return r;
        }

        // auth, settings bytes
        private GraphoResponsePacket SetUserSettings(GraphoRequestPacket p, UserRecord user)
        {
            byte[] data = p.GetParameter<byte[]>(1);
            if (data != null && data.Length > MAX_USER_SETTINGS)
                return Reply(p, GraphoStatusCode.toomuchdata);
            user.settings = data;
            return Reply(p, GraphoStatusCode.success);
        }

        // auth, sharer name, target email ("" for anyone with the code), locale, count, then
        // (group ID, rights)* or player IDs → the share's code
        private GraphoResponsePacket Share(GraphoRequestPacket p, UserRecord user, byte type)
        {
            string email = p.GetParameter<string>(2);
            if (!string.IsNullOrEmpty(email) && !EmailOK(email))
                return Reply(p, GraphoStatusCode.invalidformat);
            int count = p.GetParameter<int>(4);
            int step = type == ShareRecord.GROUPS ? 2 : 1;
            if (p.ParameterCount != 5 + count * step || count == 0)
                return Reply(p, GraphoStatusCode.invalidformat);
            ShareRecord share = new ShareRecord();
            share.sharerUserID = user.id;
            share.sharerName = p.GetParameter<string>(1);
            share.targetEmail = email ?? string.Empty;
            share.type = type;
            for (int i = 0; i < count; i++)
            {
                long id = p.GetParameter<long>(5 + i * step);
                if (type == ShareRecord.GROUPS)
                {
                    int given = p.GetParameter<int>(6 + i * step);
                    if (!groups.ContainsKey(id) || !CanModify(RightsOf(user.id, id)) || given < RIGHTS_OWNER || given > RIGHTS_PLAY)
                        return Reply(p, GraphoStatusCode.unauthorized);
                    share.rights.Add(given);
                }
                else if (Accessible(user, id, true) == null)
                {
                    return Reply(p, GraphoStatusCode.unauthorized);
                }
                share.ids.Add(id);
            }
            do
            {
                share.code = NewShareCode();
            } while (shares.ContainsKey(share.code));
            shares[share.code] = share;
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(share.code);
            return r;
        }

        private static string NewShareCode()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            // Three blocks of four, as the client's code field takes them ("ABCD-EFGH-JKLM").
            char[] code = new char[14];
            for (int i = 0; i < code.Length; i++)
                code[i] = i % 5 == 4 ? '-' : chars[RandomNumberGenerator.GetInt32(chars.Length)];
            return new string(code);
        }

        private List<ShareRecord> PendingSharesFor(UserRecord user)
        {
            List<ShareRecord> list = new List<ShareRecord>();
            foreach (ShareRecord s in shares.Values)
            {
                if (string.Equals(s.targetEmail, user.email, StringComparison.OrdinalIgnoreCase))
                    list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// A share that the user may take: the code's share, unless it names another user.
        /// </summary>
        private ShareRecord FindShare(string code, UserRecord user, out GraphoStatusCode error)
        {
            ShareRecord share;
            error = GraphoStatusCode.success;
            if (code == null || !shares.TryGetValue(code.Trim().ToUpperInvariant(), out share))
            {
                error = GraphoStatusCode.authcodenotfound;
                return null;
            }
            if (share.targetEmail.Length > 0 && !string.Equals(share.targetEmail, user.email, StringComparison.OrdinalIgnoreCase))
            {
                error = GraphoStatusCode.userforcode;
                return null;
            }
            return share;
        }

        // auth, code ("" for every share sent to the user's email) → shares
        private GraphoResponsePacket ListPendingShares(GraphoRequestPacket p, UserRecord user)
        {
            string code = p.GetParameter<string>(1);
            List<ShareRecord> list;
            if (string.IsNullOrEmpty(code))
            {
                list = PendingSharesFor(user);
            }
            else
            {
                GraphoStatusCode error;
                ShareRecord share = FindShare(code, user, out error);
                if (share == null)
                    return Reply(p, error);
                list = new List<ShareRecord> { share };
            }
            return ShareList(p, list);
        }

        // auth → the shares that the user made and nobody has taken yet
        private GraphoResponsePacket ListCreatedShares(GraphoRequestPacket p, UserRecord user)
        {
            List<ShareRecord> list = new List<ShareRecord>();
            foreach (ShareRecord s in shares.Values)
            {
                if (s.sharerUserID == user.id)
                    list.Add(s);
            }
            return ShareList(p, list);
        }

        // count, then per share: sharer name, target email, code, type, name count, names
        private GraphoResponsePacket ShareList(GraphoRequestPacket p, List<ShareRecord> list)
        {
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.success);
            r.AddParameter(list.Count);
            foreach (ShareRecord s in list)
            {
                r.AddParameter(s.sharerName ?? string.Empty);
                r.AddParameter(s.targetEmail);
                r.AddParameter(s.code);
                r.AddParameter(s.type);
                List<string> names = new List<string>();
                foreach (long id in s.ids)
                {
                    GroupRecord g;
                    PlayerRecord player;
                    if (s.type == ShareRecord.GROUPS && groups.TryGetValue(id, out g))
                        names.Add(g.name);
                    else if (s.type == ShareRecord.PLAYERS && players.TryGetValue(id, out player))
                        names.Add(player.name);
                }
                r.AddParameter(names.Count);
                foreach (string name in names)
                    r.AddParameter(name);
            }
            return r;
        }

        // auth, code, accept: accepting gives the rights (groups) or puts the players in a
        // group of the receiver named after the sharer; the share is used up either way
        private GraphoResponsePacket ConfirmShare(GraphoRequestPacket p, UserRecord user)
        {
            GraphoStatusCode error;
            ShareRecord share = FindShare(p.GetParameter<string>(1), user, out error);
            if (share == null)
                return Reply(p, error);
            shares.Remove(share.code);
            if (!p.GetParameter<bool>(2))
                return Reply(p, GraphoStatusCode.success);
            if (share.type == ShareRecord.GROUPS)
            {
                for (int i = 0; i < share.ids.Count; i++)
                {
                    int had = RightsOf(user.id, share.ids[i]);
                    // Lower numbers are stronger rights; a share never weakens them.
                    if (groups.ContainsKey(share.ids[i]) && (had == 0 || had > share.rights[i]))
                        SetRights(user.id, share.ids[i], share.rights[i]);
                }
            }
            else
            {
                GroupRecord target = null;
                string name = string.IsNullOrEmpty(share.sharerName) ? "Shared" : share.sharerName;
                foreach (GroupRecord g in GroupsOf(user.id))
                {
                    if (g.name == name && RightsOf(user.id, g.id) == RIGHTS_OWNER)
                        target = g;
                }
                if (target == null)
                {
                    target = new GroupRecord();
                    target.id = nextGroupID++;
                    target.name = name;
                    groups[target.id] = target;
                    SetRights(user.id, target.id, RIGHTS_OWNER);
                }
                foreach (long pid in share.ids)
                {
                    if (players.ContainsKey(pid) && !target.players.Contains(pid))
                        target.players.Add(pid);
                }
            }
            return Reply(p, GraphoStatusCode.success);
        }
    }
}
