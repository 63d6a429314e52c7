// Stand-in for the game's log server (and the game server's mini log calls), written for this
// project: logs kept per player, handed out in packs through download links.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using QuateVia.connection;
using QuateVia.NetworkPacket;

namespace GraphoServer
{
    public partial class GraphoStandInServer
    {
        private const int MINI_LOGS = 0;
        private const int GAME_LOGS = 1;

        private readonly Dictionary<string, PlayerTokenRecord> playerTokens = new Dictionary<string, PlayerTokenRecord>();
        private readonly Dictionary<string, byte[]> downloads = new Dictionary<string, byte[]>();
        private long nextDownloadID = 1;

        private byte[] GetDownload(string id)
        {
            lock (stateLock)
            {
                byte[] pack;
                return downloads.TryGetValue(id, out pack) ? pack : null;
            }
        }

        /// <summary>
        /// Checks an optional player token: it must exist, be the user's and cover the player.
        /// </summary>
        private bool PlayerTokenOK(string token, UserRecord user, long playerID)
        {
            if (string.IsNullOrEmpty(token))
                return true;
            PlayerTokenRecord t;
            return playerTokens.TryGetValue(token, out t) && t.userID == user.id && t.players.Contains(playerID);
        }

        // auth, player ID, [player token], count, (name, bytes)* → time of the last download,
        // time of the newest log
        private GraphoResponsePacket AddLogs(GraphoRequestPacket p, UserRecord user, int kind)
        {
            long pid = p.GetParameter<long>(1);
            int index = 2;
            string token = null;
            if (p.IsStringParameter(2))
                token = p.GetParameter<string>(index++);
            int count = p.GetParameter<int>(index++);
            if (count <= 0 || p.ParameterCount != index + 2 * count)
                return Reply(p, GraphoStatusCode.ErrorInvalidLogPacket);
            if (!PlayerTokenOK(token, user, pid))
                return Reply(p, GraphoStatusCode.ErrorInvalidPlayerToken);
            PlayerRecord player = Accessible(user, pid, false);
            if (player == null)
                return Reply(p, GraphoStatusCode.ErrorUserNotFoundFromPermanentId);

            LogStore store = player.logs[kind];
            for (int i = 0; i < count; i++)
            {
                string name = p.GetParameter<string>(index + 2 * i);
                byte[] data = p.GetParameter<byte[]>(index + 2 * i + 1);
                if (string.IsNullOrEmpty(name) || data == null || name.Contains("/") || name.Contains("\\") || name.Contains(".."))
                    return Reply(p, GraphoStatusCode.ErrorInvalidLogPacket);
                // A log saved again under its name replaces the smaller copy and counts as new.
                LogEntry old = store.entries.Find(e => e.name == name);
                if (old != null)
                {
                    if (old.data.Length >= data.Length)
                        continue;
                    store.entries.Remove(old);
                }
                LogEntry entry = new LogEntry();
                entry.name = name;
                entry.data = data;
                entry.stamp = Now();
                store.entries.Add(entry);
            }
            GraphoResponsePacket r = Reply(p, GraphoStatusCode.ConnectionValidResponse);
            r.AddParameter(store.lastDownloaded);
            r.AddParameter(store.entries.Count > 0 ? store.entries[store.entries.Count - 1].stamp : store.lastDownloaded);
            return r;
        }

        // mini logs: auth, player ID, cursor, batch size; game logs: auth, player ID, player token
        // ("" for none), cursor, batch size → next cursor, link count, (size, address)*, time of
        // the newest log handed out, more to come. The cursor is the time (Java ms) of the last
        // log handed out; each link is a pack of (name length, name, data length, data) records.
        private GraphoResponsePacket GetLogs(GraphoRequestPacket p, UserRecord user, int kind)
        {
            long pid = p.GetParameter<long>(1);
            int index = 2;
            if (kind == GAME_LOGS && !PlayerTokenOK(p.GetParameter<string>(index++), user, pid))
                return Reply(p, GraphoStatusCode.ErrorInvalidPlayerToken);
            string cursor = p.GetParameter<string>(index++);
            int batchSize = Math.Max(1, p.GetParameter<int>(index));
            PlayerRecord player = Accessible(user, pid, false);
            if (player == null)
                return Reply(p, GraphoStatusCode.ErrorUserNotFoundFromPermanentId);

            long after;
            if (!long.TryParse(cursor, NumberStyles.Integer, CultureInfo.InvariantCulture, out after))
                after = long.MinValue;
            LogStore store = player.logs[kind];
            List<LogEntry> batch = new List<LogEntry>();
            bool more = false;
            foreach (LogEntry e in store.entries)
            {
                if (GraphoPacketFormat.ToJavaMilliSeconds(e.stamp) <= after)
                    continue;
                if (batch.Count == batchSize)
                {
                    more = true;
                    break;
                }
                batch.Add(e);
            }

            GraphoResponsePacket r = Reply(p, GraphoStatusCode.ConnectionValidResponse);
            if (batch.Count == 0)
            {
                r.AddParameter(cursor);
                r.AddParameter(0);
                r.AddParameter(store.entries.Count > 0 ? store.entries[store.entries.Count - 1].stamp : store.lastDownloaded);
                r.AddParameter(false);
                return r;
            }
            DateTime last = batch[batch.Count - 1].stamp;
            if (last > store.lastDownloaded)
                store.lastDownloaded = last;
            byte[] pack = Pack(batch);
            string id = (nextDownloadID++).ToString(CultureInfo.InvariantCulture);
            downloads[id] = pack;

            r.AddParameter(GraphoPacketFormat.ToJavaMilliSeconds(last).ToString(CultureInfo.InvariantCulture));
            r.AddParameter(1);
            r.AddParameter(pack.Length);
            r.AddParameter(Url + "download/" + id);
            r.AddParameter(last);
            r.AddParameter(more);
            return r;
        }

        private static byte[] Pack(List<LogEntry> logs)
        {
            using (MemoryStream s = new MemoryStream())
            {
                foreach (LogEntry e in logs)
                {
                    byte[] name = Encoding.UTF8.GetBytes(e.name);
                    GraphoPacketFormat.WriteInt(s, name.Length);
                    s.Write(name, 0, name.Length);
                    GraphoPacketFormat.WriteInt(s, e.data.Length);
                    s.Write(e.data, 0, e.data.Length);
                }
                return s.ToArray();
            }
        }
    }
}
