/*
 * Runs network calls for the game's servers on one background thread per connection, ordered by
 * priority. Callers hand actions to QueueNetworkCall; runQueue takes them one at a time from a
 * priority queue guarded by a lock, and an AutoResetEvent wakes the thread when work arrives or
 * shutdown begins. Send performs a blocking HTTP POST on whatever thread runs it, fetches or
 * renews the auth token through AuthServer when needed, tracks connection quality, and passes the
 * parsed reply to a listener. Public callbacks are posted to the main thread through Loom.
 * SendLogs uploads log files in size-limited batches, and ILogServer downloads logs page by page
 * with a cursor, unpacking bundled files into a directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using Assets.shared.Script.Graphotools;
using QuateVia.files;
using QuateVia.http;
using QuateVia.player;
using QuateVia.user;
using QuateVia.NetworkPacket;
using Priority_Queue;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using UnityEngine.Events;
namespace QuateVia.connection
{
    /// <summary>
    /// Subclasses supply ShutDown and ProtocolVersion and must assign serverSettings before calling
    /// SetupConnection, because the thread name is built from serverSettings.ServerName.
    /// </summary>
    public abstract class GraphoServerConnection
    {
        /// <summary>
        /// Signed counter of recent results: ConnectionFail lowers it and ConnectionSuccess raises
        /// it up to a cap of 5. Reaching -2 marks the connection offline and poor; reaching 5 while
        /// poor clears the poor flag. Both cases reset it to 0.
        /// </summary>
        private sbyte connectionQuality = 0;
        /// <summary>
        /// Starts ONLINE. Send sets OFFLINE at once when no internet is reachable, and
        /// ConnectionFail sets it after repeated failures. The first successful reply sets it back
        /// to ONLINE.
        /// </summary>
        protected ServerConnectionStatus connectionStatus = ServerConnectionStatus.ONLINE;

        /// <summary>
        /// Set when ConnectionFail takes the connection offline, and kept after the connection is
        /// back online until five more net successes. Example: going offline leaves the quality at
        /// 0, then successes take it 1, 2, 3, 4, 5, and the fifth clears this flag.
        /// </summary>
        public bool PoorConnection { get; private set; }
        public LaunchConfig config { get; set; }
        public ServerSettings serverSettings { get; protected set; }
        /// <summary>
        /// Guards enqueue in QueueNetworkCall and dequeue in runQueue, which run on different
        /// threads.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// When true, QueueNetworkCall runs the action at once on the caller's thread, and neither
        /// the queue nor the network thread is used.
        /// </summary>
        public bool ForceSingleThreaded = false;

        /// <summary>
        /// SimplePriorityQueue dequeues the smallest priority value first, so HIGH_PRIORITY (5)
        /// actions run before NORMAL_PRIORITY (10), which run before SEND_PLAYER_STATE_PRIORITY
        /// (20). Actions with equal priority are not ordered by this code.
        /// </summary>
        private SimplePriorityQueue<Action, double> processQueue = new SimplePriorityQueue<Action, double>();

        /// <summary>
        /// Volatile because ShutDownQueue writes it from another thread while runQueue reads it.
        /// Once it is false, the loop ends after the current action, or as soon as WaitOne is
        /// released.
        /// </summary>
        public volatile bool shouldRun = true;

        /// <summary>
        /// Created only once by SetupConnection; the null check there keeps a second thread from
        /// starting for the same connection.
        /// </summary>
        internal Thread connectionThread = null;
        /// <summary>
        /// Each Set releases one WaitOne in runQueue and then resets. A Set made while the thread
        /// is busy stays signalled, so the next WaitOne returns at once.
        /// </summary>
        private System.Threading.EventWaitHandle _wh = new AutoResetEvent(false);
        /// <summary>
        /// Written only by the network thread and read through IsProcessing from other threads.
        /// </summary>
        private bool processingNetwork = false;

        /// <summary>
        /// GetLogsInternal checks and clears this before it requests each page and reports
        /// UserCancel. Send also clears it at the start of every call.
        /// </summary>
        public bool cancelCurrent = false;


        /// <summary>
        /// One-shot static handler. Send copies it and sets the field to null before posting the
        /// copy to the main thread, so it fires at most once until it is assigned again.
        /// </summary>
        public static DefaultDelegate onSuspectedFirewallBlock;

        /// <summary>
        /// True while an action is running or any action is still queued. WaitUntilAllCallsFinish
        /// polls this.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return processingNetwork || processQueue.Count > 0;
            }
        }


        public enum InitializeConnectionResult
        {
            succeeded = 0,
            connectiondown = 1,
            otherfailure = 2
        }
        public delegate void InitializeConnectionCallback(InitializeConnectionResult result);


        public delegate void SendLogsCallback(GraphoStatusCode result, User user, Player player);

        public delegate void GetServerTimeCallback(GraphoStatusCode result, DateTime serverTime);


        public abstract void ShutDown();



        /// <summary>
        /// Values passed to QueueNetworkCall; a lower value is dequeued sooner.
        /// </summary>
        public const int HIGH_PRIORITY = 5;
        public const int NORMAL_PRIORITY = 10;
        public const int SEND_PLAYER_STATE_PRIORITY = 20;

        /// <summary>
        /// Called on the thread that ran Send. The packet is null for most failures, but it can be
        /// non-null together with ErrorInvalidResponse when the reply did not parse as valid.
        /// </summary>
        protected delegate void SendListener(GraphoResponsePacket packet, GraphoStatusCode resultCode);

        protected abstract int ProtocolVersion { get; }

        private static RemoteCertificateValidationCallback aoh;
        /// <summary>
        /// Loom.Initialize runs before the thread starts, so Loom is set up before any queued
        /// action can post callbacks through it. The connection is registered with a
        /// ConnectionShutDown component only when the persistent game object exists.
        /// </summary>
        protected static void SetupConnection(GraphoServerConnection connection)
        {
            Loom.Initialize();

            if (connection.connectionThread == null)//Only create once
            {
                connection.connectionThread = new System.Threading.Thread(connection.runQueue);
                connection.connectionThread.Name = "Connection " + connection.serverSettings.ServerName;
                connection.connectionThread.Start();

                if (QuateVia.Game.PersistentObjectExists())
                {
                    ConnectionShutDown cs = QuateVia.Game.PersistentObject.AddOrGetComponent<ConnectionShutDown>();
                    cs.RegisterConnection(connection);
                }
            }
        }

        /// <summary>
        /// For each of the auth, game and log servers, creates an instance when LaunchConfig holds
        /// settings for it. Otherwise it shuts down any existing instance and blocks until that
        /// instance's queue has drained.
        /// </summary>
        public static void InitServers(GameID gameID)
        {
            LaunchConfig config = new LaunchConfig(gameID);

            // Applies to the whole process for ServicePointManager-based requests: a server
            // certificate is accepted only when no SSL policy error was reported.
            ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            // Caps concurrent connections per host at 4. Turning off Expect100Continue makes POST
            // bodies go out without first waiting for a 100 Continue reply.
            ServicePointManager.DefaultConnectionLimit = 4;
            ServicePointManager.Expect100Continue = false;

            if (config.AuthServerSettings != null)
            {
                AuthServer.CreateNewInstance(config);
            }
            else if (AuthServer.hasInstance)
            {
                // Blocks this caller until the old instance's running action ends, and only then
                // does the next server get set up.
                AuthServer.Instance.ShutDownAndWaitToFinish();
            }

            if (config.GameServerSettings != null)
            {
                GameServer.CreateNewInstance(config);
            }
            else if (GameServer.hasInstance)
            {
                GameServer.Instance.ShutDownAndWaitToFinish();
            }

            if (config.LogServerSettings != null)
            {
                LogServer.CreateNewInstance(config);
            }
            else if (LogServer.hasInstance)
            {
                LogServer.Instance.ShutDownAndWaitToFinish();
            }
        }

        /// <summary>
        /// Blocks until the game and log servers have no running or queued actions; the auth server
        /// is not waited on.
        /// </summary>
        public static void WaitForImportantSendsToComplete()
        {
            if (GameServer.hasInstance)
            {
                GameServer.Instance.WaitUntilAllCallsFinish();
            }
            if (LogServer.hasInstance)
            {
                LogServer.Instance.WaitUntilAllCallsFinish();
            }
        }


        /// <summary>
        /// The order matters. shouldRun goes false first so the loop cannot start another round.
        /// The queue is then cleared, so pending actions never run and their listeners are never
        /// called. Finally the event is signalled so a thread blocked in WaitOne wakes, sees
        /// shouldRun false and exits. Without the signal the thread would stay blocked.
        /// </summary>
        public void ShutDownQueue()
        {
            shouldRun = false;
            processQueue.Clear();

            SignalQueue();
        }

        /// <summary>
        /// Waits until all of the processing is done
        /// </summary>
        public void ShutDownAndWaitToFinish()
        {
            ShutDownQueue();

            // After the queue is cleared, this waits only for the action that is already running,
            // and then the subclass's ShutDown runs.
            WaitUntilAllCallsFinish();

            ShutDown();
        }

        /// <summary>
        /// Counts a request as successful only with no exception, a response present, and status
        /// 200 or 205. For example, status 204 counts as a failure.
        /// </summary>
        protected bool hasResponseFailed(HTTPRequest req)
        {
            return req.exception != null || req.response == null || (req.response.status != 200 && req.response.status != 205);
        }

        /// <summary>
        /// Blocks the thread it runs on until the HTTP request ends, so it is meant to run inside a
        /// queued action; in ForceSingleThreaded mode that is the caller's thread. Results reach
        /// sendListener either directly or from the CheckAuth callback. The base timeout is
        /// extended by the packet size.
        /// </summary>
        protected void Send(User user, GraphoRequestPacket packet, SendListener sendListener, float timeOutSeconds = 100, int tryCount = 0, bool requireAuth = true)
        {
            cancelCurrent = false;
            try
            {
                // Checked before anything is sent. It marks the connection OFFLINE directly
                // instead of going through ConnectionFail's counter.
                if (!CheckConnection.InternetReachable)
                {
                    connectionStatus = ServerConnectionStatus.OFFLINE;
                    Debug.LogWarning("No internet connection");
                    sendListener(null, GraphoStatusCode.ErrorInvalidResponse);
                    return;
                }

                if (user != null)//Some calls don't need user (eg. account creation)
                {
                    // A token that is null or at most one character long counts as missing. A
                    // local user cannot authenticate and gets an error. Otherwise CheckAuth runs,
                    // and on success the new token is written into parameter 0 of the packet
                    // before Send is called again with the same tryCount. This requires every
                    // packet sent with a user to carry its auth token as the first parameter.
                    if (user.AuthToken == null || user.AuthToken.Length <= 1)
                    {
                        if (user.isLocal)
                        {
                            Debug.LogError("Trying to use servers with local user");
                            sendListener(null, GraphoStatusCode.ErrorInvalidResponse);
                            return;
                        }
                        AuthServer.Instance.CheckAuth(user, authResult =>
                        {
                            // An empty token after CheckAuth means authentication failed. An
                            // invalid refresh token also triggers the logout listener, and the
                            // auth result is passed on with a null packet.
                            if (string.IsNullOrEmpty(user.AuthToken))
                            {
                                if (authResult == GraphoStatusCode.ErrorInvalidRefreshToken)
                                {                                    
                                    Debug.LogWarning("Invalid refresh token - need to log out!");
                                    AuthServer.Instance.InvokeLogoutListener();
                                }
                                sendListener(null, authResult);
                            }
                            else
                            {                                
                                packet.SetParameter(0, user.AuthToken);
                                Send(user, packet, sendListener, timeOutSeconds, tryCount, requireAuth);
                            }
                        });
                        // This call ends here; the retried Send, if any, runs from the CheckAuth
                        // callback.
                        return;                        
                    }                    
                }
                byte[] _packet = packet.GetPacket(ProtocolVersion);

                HTTPRequest request = new HTTPRequest("post", serverSettings.ServerURL, _packet, packet.GetCommand().ToString());

                // Adds one millisecond per packet byte. Example: with the default 100 s and a
                // 20,000-byte packet, the timeout becomes 120 s.
                timeOutSeconds += (float)_packet.Length * 0.001f;

                request.Send(timeOutSeconds, true);

                // Polls every 50 ms until the request finishes. Because the calling thread is held
                // for the whole request, queued actions on one connection run strictly one after
                // another.
                while (request.State != HTTPRequestState.Finished)
                {
                    Thread.Sleep(50);
                }


                // A transport failure or a status other than 200 or 205 counts toward
                // ConnectionFail and is reported as ErrorLostConnection.
                if (hasResponseFailed(request))
                {
                    ConnectionFail();
                    Debug.Log("Response failed: " + request.exception + (request.response != null ? " status " + request.response.status : string.Empty));
                    sendListener(null, GraphoStatusCode.ErrorLostConnection);
                    return;
                }

                GraphoStatusCode serverResult = GraphoStatusCode.ConnectionValidResponse;

                // If the body contains <html>, <body> or </body> in any letter case, it is treated
                // as an intercepted web page rather than a protocol reply. It is then not parsed
                // and yields ErrorInvalidResponse.
                string htmlTest = request.response.Text;
                if (!string.IsNullOrEmpty(htmlTest))
                {
                    htmlTest = htmlTest.ToLowerInvariant();
                    if (htmlTest.Contains("<html>") || htmlTest.Contains("<body>") || htmlTest.Contains("</body>"))
                    {
                        Debug.LogWarning("HTML response for " + packet.GetCommand() + ": " + request.response.Text);
                        Debug.LogError("Received a HTML response, likely firewall or sign-in page..");
                        serverResult = GraphoStatusCode.ErrorInvalidResponse;
                        if (onSuspectedFirewallBlock != null)
                        {
                            // The handler is copied and the field cleared before posting, so a
                            // second HTML reply does not queue the handler again.
                            DefaultDelegate callback = onSuspectedFirewallBlock;
                            onSuspectedFirewallBlock = null;
                            Loom.QueueOnMainThread(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            });
                        }
                    }
                }

                
                GraphoResponsePacket responsePacket = null;
                if (serverResult == GraphoStatusCode.ConnectionValidResponse)
                {
                    // Parsing happens only when the body was not HTML. The status code comes from
                    // the packet when it is valid; otherwise the result becomes
                    // ErrorInvalidResponse.
                    responsePacket = new GraphoResponsePacket(request.response.bytes, packet.GetCommand(), packet.protocolVersion);
                    serverResult = (responsePacket != null && responsePacket.IsValid) ? responsePacket.serverResult : GraphoStatusCode.ErrorInvalidResponse;
                }

                //Invalid token (eg. expired time) - try again
                if (user != null && serverResult == GraphoStatusCode.ErrorUserInvalidToken && tryCount == 0)
                {
                    // Clearing the token makes CheckAuth fetch a fresh one. The tryCount == 0
                    // guard limits this to one retry, because the retry passes tryCount + 1 and a
                    // second ErrorUserInvalidToken then falls through to the listener. Neither
                    // ConnectionFail nor ConnectionSuccess runs on this path.
                    user.AuthToken = null;
                    AuthServer.Instance.CheckAuth(user, authResult =>
                    {
                        if (string.IsNullOrEmpty(user.AuthToken))
                        {
                            if (authResult == GraphoStatusCode.ErrorInvalidRefreshToken)
                            {
                                Debug.LogWarning("Invalid refresh token - need to log out!");
                                
                                AuthServer.Instance.InvokeLogoutListener();
                            }
                            sendListener(null, authResult);
                        }
                        else
                        {
                            packet.SetParameter(0, user.AuthToken);
                            Send(user, packet, sendListener, timeOutSeconds, tryCount + 1);
                        }
                    });
                }
                else
                {
                    // Only missing or unparsable replies count as failures. Any other server
                    // status, including server-side error codes, counts as success because the
                    // server answered.
                    if (responsePacket == null || serverResult == GraphoStatusCode.ErrorInvalidResponse)
                    {
                        ConnectionFail();
                    } else
                    {
                        ConnectionSuccess();
                    }

                    sendListener(responsePacket, serverResult);
                }
            }
            catch (Exception e)
            {
                // Any exception thrown inside the try is logged and reported as
                // ErrorLostConnection; it does not count toward ConnectionFail.
                Debug.LogException(e);
                sendListener(null, GraphoStatusCode.ErrorLostConnection);
            }
        }

        /// <summary>
        /// Worked example: while ONLINE at quality 0, one failure gives -1 and a second gives -2,
        /// which marks the connection OFFLINE and poor and resets the quality to 0. Starting from
        /// quality 3, five failures are needed. Failures while already OFFLINE change nothing.
        /// </summary>
        void ConnectionFail()
        {
            if(connectionStatus == ServerConnectionStatus.OFFLINE)//We are already offline
            {
                return;
            }
            connectionQuality--;
            if (connectionQuality <= -2)//-2 and because http request are async it is more likely that one will fail after the connection is done
            {
                connectionQuality = 0;
                PoorConnection = true;
                connectionStatus = ServerConnectionStatus.OFFLINE;
                Debug.LogWarning("Connection is now offline");
            }
        }
        /// <summary>
        /// The first success always restores ONLINE. The quality rises by one per success up to 5,
        /// and the poor flag clears only when 5 is reached.
        /// </summary>
        void ConnectionSuccess()
        {
            if (connectionStatus != ServerConnectionStatus.ONLINE)
            {
                connectionStatus = ServerConnectionStatus.ONLINE;
            }
            if (connectionQuality < 5)
            {
                connectionQuality++;
            }
            if (PoorConnection && connectionQuality >= 5)
            {
                PoorConnection = false;
                connectionQuality = 0;
            }
        }

        
        /// <summary>
        /// Reflects only device internet reachability, not whether this server answers.
        /// </summary>
        protected bool ServerConnectionAvailable
        {
            get
            {
                return CheckConnection.InternetReachable;
            }
        }

        /// <summary>
        /// True only after Send found no internet or ConnectionFail took the connection offline;
        /// the next successful reply makes it false again.
        /// </summary>
        public bool ServerUnReachable()
        {
            return connectionStatus == ServerConnectionStatus.OFFLINE;
        }


        /// <summary>
        /// The enqueue happens under the lock, and the signal is sent outside it to wake the
        /// network thread. In single-threaded mode the action runs synchronously, so Send's
        /// blocking wait happens on the caller's thread.
        /// </summary>
        public void QueueNetworkCall(Action enumerator, double priority = NORMAL_PRIORITY)
        {
            if (ForceSingleThreaded)
            {
                enumerator();
            }
            else
            {
                lock (_locker)
                {
                    processQueue.Enqueue(enumerator, priority);
                }
                _wh.Set();
            }
        }

        /// <summary>
        /// Processes the thread again, meaning resets WaitOne
        /// </summary>
        internal void SignalQueue()
        {
            _wh.Set();
        }
        /// <summary>
        /// Body of the network thread. Each round takes one action under the lock and runs it
        /// outside the lock, so other threads can enqueue in the meantime. Exceptions are logged
        /// and not rethrown, so a failing action does not end the thread. When the queue is empty,
        /// the thread blocks until signalled.
        /// </summary>
        internal void runQueue()
        {
            ErrorLog.LogWithoutConsole("Network thread started " + this.GetType());

            while (shouldRun)
            {
                // Reset every round so an empty queue leads to the wait branch.
                Action nextEnumerator = null;
                lock (_locker)
                {
                    if (processQueue.Count > 0)
                    {
                        nextEnumerator = processQueue.Dequeue();
                    }
                }

                if (nextEnumerator != null)//Packet available
                {
                    // processingNetwork stays true between back-to-back calls and is cleared
                    // when the queue is found empty or the thread ends. This lets IsProcessing
                    // report no idle gap between calls.
                    processingNetwork = true;
                    try
                    {
                        nextEnumerator();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Networking error: " + e);
                    }
                }
                else
                {
                    // Cleared before blocking. An action enqueued right after the empty check
                    // still counts toward IsProcessing through processQueue.Count, and its Set
                    // makes WaitOne return at once.
                    processingNetwork = false;
                    _wh.WaitOne();//Wait until we get a signal to proceed (new packed added, shut down)                    
                }
            }
            // Once ShutDownQueue has cleared the queue, clearing this lets IsProcessing turn false
            // so waiting callers return.
            processingNetwork = false;

            ErrorLog.LogWithoutConsole("<color=olive>Network thread ended " + this.GetType() + "</color>");
        }

        /// <summary>
        /// Polls every 10 ms, the value of NORMAL_PRIORITY, and blocks the caller. It must not be
        /// called from inside a queued action, because processingNetwork stays true while that
        /// action runs.
        /// </summary>
        public void WaitUntilAllCallsFinish()
        {
            while (IsProcessing)
            {
                Thread.Sleep(NORMAL_PRIORITY);
            }
        }

        /// <summary>
        /// Sends with no user, so no token check or retry happens, using a 10 s base timeout. The
        /// callback always runs on the main thread and receives DateTime.MinValue on any failure.
        /// Send runs on the calling thread, so this call blocks until the reply arrives.
        /// </summary>
        public void GetServerTime(GetServerTimeCallback callback)
        {
            if(Game.IsDebugBuild)
                Debug.Log("Get server time from " + serverSettings.ServerURL);
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GsGetTimeStampCommand);
            Send(null, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                if (response == null || serverResult == GraphoStatusCode.ErrorInvalidResponse)
                {
                    Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ErrorInvalidResponse, DateTime.MinValue); });
                }
                else if (serverResult != GraphoStatusCode.ConnectionValidResponse)
                {
                    Loom.QueueOnMainThread(() => { callback(serverResult, DateTime.MinValue); });
                }
                else
                {
                    // On success, the first reply parameter is the server's timestamp.
                    DateTime serverTime = response.GetNextParameter<DateTime>();
                    Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ConnectionValidResponse, serverTime); });
                }
            }, 10f);
        }


        /// <summary>
        /// Uploads one batch of log files from the shared LogsToSend set. Files that were sent are
        /// moved from unsynchedDir to synchedDir and removed from the set, and further batches are
        /// queued until the set is drained or a batch ends under the size limit. Send gets a null
        /// user, so user.AuthToken is added as is, with no refresh or retry.
        /// </summary>
        protected void SendLogs(GraphoServerCommands command, HashSet<FileInfo> LogsToSend, SendLogsCallback callback, Player player, string unsynchedDir, string synchedDir, bool miniLogs, User user, User.PlayerToken playerToken, int maxBatchSize)
        {
            // A player already marked readOnly is reported as a success without anything being
            // sent.
            if (player.readOnly)
            {
                try
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        if (callback != null)
                            callback(GraphoStatusCode.ConnectionValidResponse, user, player);
                    });
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
                return;
            }
            
            // The set is locked whenever it is read or changed, because other code may add files
            // concurrently.
            lock (LogsToSend)
            {
                if (LogsToSend.Count <= 0)
                {
                    if (callback != null)
                    {
                        Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ConnectionValidResponse, user, player); });
                    }
                    return;
                }
                Debug.Log("Sending " + LogsToSend.Count + " logs of player " + player.playerID + " " + command);
            }



            // Files are added in the set's enumeration order until the running total exceeds
            // maxBatchSize, and the file that crosses the limit is still included. Example: with a
            // limit of 10,000 and files of 4,000, 5,000 and 3,000 bytes, all three are taken
            // (12,000) and the loop stops. Zero-length reads are skipped.
            int dataSize = 0;

            List<byte[]> logsToSend = new List<byte[]>();
            List<FileInfo> logFiles = new List<FileInfo>();
            lock (LogsToSend)
            {
                foreach (FileInfo logFile in LogsToSend)
                {
                    try
                    {
                        byte[] logbytes = FileOperations.ReadBinaryFileRaw(logFile);
                        int size = logbytes.Length;
                        if (size > 0)
                        {
                            dataSize += logbytes.Length;
                            logsToSend.Add(logbytes);
                            logFiles.Add(logFile);
                            if (dataSize > maxBatchSize)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A read failure whose message contains "is empty" deletes the file only
                        // if it has zero length on disk. Other failures are logged, and the file
                        // stays in the set for a later attempt.
                        if (e.Message.Contains("is empty"))
                        {
                            if (logFile.Length == 0)
                            {
                                logFile.Delete();
                            }
                        }
                        else
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }

            // Reports ErrorNoLogsToSend when nothing could be read, even though the set may still
            // hold files.
            if (logFiles.Count == 0)
            {
                if (callback != null)
                {
                    Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ErrorNoLogsToSend, user, player); });

                }
                return;
            }

            if (Game.IsDebugBuild)
                Debug.Log(String.Format("Sending {0} logs ({1} bytes) of player {2}", logFiles.Count, dataSize, player.playerID));
            
            // Parameter order: token, player ID, the player token when present, the file count,
            // then name and bytes pairs in the same order as logFiles.
            GraphoRequestPacket packet = new GraphoRequestPacket(command);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(player.playerID);
            if (playerToken != null)
                packet.AddParameter(playerToken.GetToken());
            packet.AddParameter(logsToSend.Count);

            for (int i = 0; i < logsToSend.Count; i++)
            {
                packet.AddParameter(logFiles[i].Name);
                packet.AddParameter(logsToSend[i]);
            }

            // Any failure result leaves the files where they are and keeps them in LogsToSend. An
            // unknown permanent id, an invalid player token or an invalid log packet also clears
            // user.playerToken.
            Send(null, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                    if (response == null || serverResult == GraphoStatusCode.ErrorInvalidResponse)
                    {
                        if (callback != null)
                        {
                            Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ErrorInvalidResponse, user, player); });
                        }
                    }
                    else if (serverResult == GraphoStatusCode.ErrorUserNotFoundFromPermanentId)
                    {
                        user.playerToken = null;
                        if (callback != null)
                        {
                            Loom.QueueOnMainThread(() => { callback(serverResult, user, player); });
                        }
                    }
                    else if (serverResult == GraphoStatusCode.ErrorInvalidPlayerToken ||
                         serverResult == GraphoStatusCode.ErrorInvalidLogPacket)
                    {
                        user.playerToken = null;
                        if (callback != null)
                            Loom.QueueOnMainThread(() => { callback(serverResult, user, player); });
                    }
                    else
                    {
                        // Reached for any reply other than an invalid response or those token and
                        // packet errors, so the auth server is told the token was accepted.
                        AuthServer.Instance.AuthSuccess();
                        // The server says these logs were already sent. The player becomes
                        // readOnly, so later SendLogs calls return success at once, and this call
                        // is reported as a success without moving the files.
                        if (serverResult == GraphoStatusCode.ErrorLogsHasBeenSent)
                        {
                            player.readOnly = true;

                            if (callback != null)
                                Loom.QueueOnMainThread(() => { if (callback != null) callback(GraphoStatusCode.ConnectionValidResponse, user, player); });
                        }
                        else if (serverResult != GraphoStatusCode.ConnectionValidResponse)
                        {
                            Debug.LogWarning("Log sending failed: " + serverResult);
                            if (callback != null)
                            {
                                Loom.QueueOnMainThread(() => { callback(serverResult, user, player); });
                            }
                        }
                        else//Successful
                        {
                            // A success reply carries two timestamps: the server's last-downloaded
                            // mark and its latest log. The local downloaded mark moves up to the
                            // latest log only when the server's mark equals the local one or
                            // equals the value ConvertJavaMilliSecondToDateTime gives for 0.
                            DateTime lastDownloaded = response.GetNextParameter<DateTime>();
                            DateTime latestLog = response.GetNextParameter<DateTime>();

                            if (miniLogs)
                            {
                                player.LatestMinilogOnServer = latestLog;
                                if (lastDownloaded == player.LatestDownloadedMinilog || lastDownloaded.Equals(GraphoResponsePacket.ConvertJavaMilliSecondToDateTime(0)))
                                {
                                    player.LatestDownloadedMinilog = player.LatestMinilogOnServer;
                                }
                            }
                            else
                            {
                                player.LatestLogOnServer = latestLog;
                                if (lastDownloaded == player.LatestDownloadedLog || lastDownloaded.Equals(GraphoResponsePacket.ConvertJavaMilliSecondToDateTime(0)))
                                {
                                    player.LatestDownloadedLog = player.LatestLogOnServer;
                                }
                            }
                            Debug.Log("Logs sent successfully.");
                            // Each sent file is handled in its own try block. An IOException skips
                            // the Remove call, so that file stays in LogsToSend.
                            for (int i = 0; i < logFiles.Count; i++)
                            {
                                try
                                {
                                    FileInfo file = logFiles[i];
                                    if (file.Length > 20000)
                                    {
                                        //for some reason some logs have gigantic size, but logically can be at most 20kB
                                        file.Delete();
                                    }
                                    else
                                    {
                                        // The target path is made by replacing unsynchedDir with
                                        // synchedDir everywhere in the full path.
                                        FileInfo dstFile = new FileInfo(file.FullName.Replace(unsynchedDir, synchedDir));

                                        // When the target already exists, the larger file is kept:
                                        // a bigger source replaces it, and otherwise the source is
                                        // deleted.
                                        if (dstFile.Exists)
                                        {
                                            if (file.Length > dstFile.Length)//same log can have same name since it is saved every round, maybe not necessary anymore
                                            {
                                                dstFile.Delete();
                                                dstFile.Refresh();
                                                file.MoveTo(dstFile.FullName);
                                            }
                                            else
                                            {
                                                file.Delete();
                                            }
                                        }
                                        else
                                        {
                                            // A failed move is only logged, and the file is still
                                            // removed from LogsToSend below.
                                            if (!dstFile.Directory.Exists)
                                                dstFile.Directory.Create();
                                            try
                                            {
                                                file.MoveTo(dstFile.FullName);
                                            }
                                            catch (IOException ioe)
                                            {
                                                Debug.LogException(ioe);
                                            }
                                        }
                                    }
                                    lock (LogsToSend)
                                    {
                                        LogsToSend.Remove(file);
                                    }
                                }
                                catch (IOException ioe)
                                {
                                    Debug.LogException(ioe);
                                }
                            }

                            // The batch was cut at the size limit and files remain, so the next
                            // batch is queued on the network thread at normal priority with the
                            // same arguments. The callback fires only after the final batch.
                            if (dataSize > maxBatchSize && LogsToSend.Count > 0)
                            {
                                //Too much data to send at a time
                                QueueNetworkCall(() => {
                                    SendLogs(command, LogsToSend, callback, player, unsynchedDir, synchedDir, miniLogs, user, playerToken, maxBatchSize);
                                });
                                return;
                            }

                            if (callback != null)
                            {
                                Loom.QueueOnMainThread(() => { callback(serverResult, user, player); });
                            }
                        }
                    }
            });
        }


        
        /// <summary>
        /// Adds log download on top of the connection queue. GetLogsInternal fetches one page and,
        /// through DownloadLogLinks, calls itself again for the next page.
        /// </summary>
        public abstract class ILogServer : GraphoServerConnection
        {
            protected ILogServer() : base()
            {

            }

            public delegate void GetLogsCallback(GraphoStatusCode result, Player player, string cursor);

            public abstract void GetLogs(Player player, string cursor, GetLogsCallback callback, BoolDelegate logDownloadUpdate = null);


            /// <summary>
            /// Uses the current user from UserHandler, so Send's token check and one-time retry
            /// apply. The reply is read as: cursor, count, then count pairs of size and path, a
            /// timestamp, and a more-available flag. Pages continue while more are available and
            /// batchesDownloaded &lt; maxBatchesToDownload. Example: starting at 0 with a max of 3
            /// fetches up to four pages. newLogs collects files across all pages.
            /// </summary>
            protected void GetLogsInternal(Player player, List<FileInfo> newLogs, string cursor, GetLogsCallback callback, BoolDelegate DownloadUpdate, int batchSize, GraphoServerCommands command, bool minilogs, DirectoryInfo downloadDir, User.PlayerToken playerToken, int batchesDownloaded, int maxBatchesToDownload)
            {
                if (cancelCurrent)
                {
                    cancelCurrent = false;
                    Debug.Log("Canceled GetLogsInternal");
                    Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.UserCancel, player, null); });
                    return;

                }
                GraphoRequestPacket packet = new GraphoRequestPacket(command);

                packet.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
                packet.AddParameter(player.playerID);

                AsyncFileDownloader.ErrorType downloadErrorType = AsyncFileDownloader.ErrorType.OnlyReturnError;

                // Full logs, unlike minilogs, always carry a player-token slot, which is left
                // empty when there is no token, and use the LogFileName download error type.
                if (!minilogs)
                {
                    downloadErrorType = AsyncFileDownloader.ErrorType.LogFileName;
                    if (playerToken != null)
                    {
                        packet.AddParameter(playerToken.GetToken());
                    }
                    else
                    {
                        packet.AddParameter(string.Empty);
                    }
                }

                packet.AddParameter(cursor);

                packet.AddParameter(batchSize);
                

                Send(UserHandler.Instance.CurrentUser, packet, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult) {
                    if (response == null || serverResult == GraphoStatusCode.ErrorInvalidResponse)
                    {
                        Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ErrorInvalidResponse, player, null); });
                    }
                    else
                    {
                        AuthServer.Instance.AuthSuccess();

                        if (serverResult != GraphoStatusCode.ConnectionValidResponse)
                        {
                            Loom.QueueOnMainThread(() => { callback(serverResult, player, null); });
                        }
                        else
                        {
                            // Parameters must be read in exactly this order, because each
                            // GetNextParameter call advances through the reply.
                            string newCursor = response.GetNextParameter<string>();

                            int numLogs = response.GetNextParameter<int>();

                            List<FileDownload> downloadLinks = new List<FileDownload>(numLogs);
                            if (numLogs > 0)
                            {
                                for (int i = 0; i < numLogs; i++)
                                {
                                    int byeSize = response.GetNextParameter<int>();
                                    string absolutepath = response.GetNextParameter<string>();

                                    FileDownload fd = new FileDownload(absolutepath, null, byeSize, null);
                                    downloadLinks.Add(fd);
                                }
                            }
                            DateTime lastLogStamp = response.GetNextParameter<DateTime>();
                            bool moreLogsAvailable = response.GetNextParameter<bool>();

                            if (downloadLinks.Count > 0)
                            {
                                try
                                {
                                    // If the download succeeds, the downloaded mark becomes the
                                    // page's last timestamp, and the server mark is raised if that
                                    // timestamp is newer. If it fails, the callback gets
                                    // ErrorLostConnection and the cursor this page was requested
                                    // with, not newCursor.
                                    DownloadLogLinks(downloadErrorType, downloadDir, downloadLinks, DownloadUpdate, newLogs, delegate (bool result) {
                                        if (result)
                                        {
                                            if (minilogs)
                                            {
                                                player.LatestDownloadedMinilog = lastLogStamp;
                                                if (lastLogStamp > player.LatestMinilogOnServer)
                                                {
                                                    player.LatestMinilogOnServer = lastLogStamp;
                                                }
                                            }
                                            else
                                            {
                                                player.LatestDownloadedLog = lastLogStamp;
                                                if (lastLogStamp > player.LatestLogOnServer)
                                                {
                                                    player.LatestLogOnServer = lastLogStamp;
                                                }
                                            }
                                            if (moreLogsAvailable && batchesDownloaded < maxBatchesToDownload)
                                            {
                                                GetLogsInternal(player, newLogs, newCursor, callback, DownloadUpdate, batchSize, command, minilogs, downloadDir, playerToken, batchesDownloaded+1, maxBatchesToDownload);
                                            }
                                            else
                                            {
                                                Loom.QueueOnMainThread(() => { callback(serverResult, player, newCursor); });
                                            }
                                        }
                                        else
                                        {
                                            Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ErrorLostConnection, player, cursor); });
                                        }
                                    });
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                    Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.ErrorLostConnection, player, cursor); });
                                }
                            }
                            else
                            {
                                // An empty page replaces a default, zero-tick downloaded mark with
                                // the Unix epoch value, so the mark no longer reads as unset.
                                if (minilogs)
                                {
                                    if (player.LatestDownloadedMinilog.Ticks == 0)
                                    {
                                        player.LatestDownloadedMinilog = System.DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSeconds(0);
                                    }
                                }
                                else
                                {
                                    if (player.LatestDownloadedLog.Ticks == 0)
                                    {
                                        player.LatestDownloadedLog = System.DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSeconds(0);
                                    }
                                }
                                Loom.QueueOnMainThread(() => { callback(serverResult, player, newCursor); });
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Each link gets a unique temporary file in TemporaryCachePath, named from the current
            /// ticks and a random name, and the list is built in reverse order. After all
            /// downloads, each temporary file is read as a run of records: an Int32 name length and
            /// UTF-8 name, then an Int32 size and that many bytes, both lengths read with
            /// ReadInt32BE.
            /// </summary>
            void DownloadLogLinks(AsyncFileDownloader.ErrorType errortype, DirectoryInfo downloadDir, List<FileDownload> downloadLinks, BoolDelegate downloadUpdate, List<FileInfo> newLogs, BoolDelegate callback)
            {
                downloadDir.Create();//Just in case

                AsyncFileDownloader downloader = new AsyncFileDownloader(errortype, downloadUpdate);

                List<FileDownload> linksList = new List<FileDownload>(downloadLinks.Count);
                for (int i = downloadLinks.Count - 1; i >= 0; i--)
                {
                    FileDownload fd = downloadLinks[i];

                    FileInfo logFile = new FileInfo(Path.Combine(DataStorage.Instance.TemporaryCachePath, "gglogs_" + DateTime.Now.Ticks + "_" + Path.GetRandomFileName()));

                    fd.destinationFilePath = logFile.FullName;
                    linksList.Add(fd);
                }
                if (linksList.Count > 0)
                {

                    downloader.DownloadFilesAsync(null, linksList, delegate (bool result, int downloaded, int totalCount) {
                        try
                        {
                            if (result)
                            {
                                // The trailing separator keeps a sibling folder from matching. For
                                // example, with a base of "logs/", a path under "logs2" is
                                // rejected.
                                string downloadBasePath = Path.GetFullPath(downloadDir.FullName);
                                if (!downloadBasePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                {
                                    downloadBasePath += Path.DirectorySeparatorChar;
                                }
                                foreach (FileDownload fd in linksList)
                                {
                                    FileInfo packFile = new FileInfo(fd.destinationFilePath);
                                    if (!packFile.Exists)
                                    {
                                        Debug.LogWarning("Log file " + packFile.FullName + " does not exist");
                                        continue;
                                    }
                                    using (BinaryReader reader = new BinaryReader(File.OpenRead(fd.destinationFilePath)))
                                    {
                                        while (reader.BaseStream.Position != reader.BaseStream.Length)
                                        {
                                            int nameLength = reader.ReadInt32BE();

                                            byte[] logNameBytes = reader.ReadBytes(nameLength);

                                            string logName = System.Text.Encoding.UTF8.GetString(logNameBytes);

                                            int byteSize = reader.ReadInt32BE();
                                            byte[] fileBytes = reader.ReadBytes(byteSize);

                                            string logPath = Path.GetFullPath(Path.Combine(downloadDir.FullName, logName));
                                            // Names that resolve outside downloadDir, such as
                                            // those containing ".." or an absolute path, are
                                            // skipped.
                                            if (!logPath.StartsWith(downloadBasePath, StringComparison.Ordinal))
                                            {
                                                Debug.LogWarning("Skipping log with invalid name " + logName);
                                                continue;
                                            }

                                            FileInfo logFile = new FileInfo(logPath);
                                            // An existing local file at least as large as the
                                            // incoming record is kept, and the record is not added
                                            // to newLogs.
                                            if (logFile.Exists)
                                            {
                                                if (logFile.Length >= byteSize)
                                                {
                                                    continue;
                                                }
                                            }
                                            FileOperations.WriteBinaryFileRaw(logFile, fileBytes, 0);
                                            newLogs.Add(logFile);
                                        }
                                    }
                                    // The temporary file is deleted after all its records are
                                    // read. A missing temporary file is only warned about, and the
                                    // overall result still counts as success.
                                    File.Delete(fd.destinationFilePath);
                                }
                            }
                            else
                            {
                                Debug.LogWarning(String.Format("Failed to download logs, {0} / {1} downloaded", downloaded, totalCount));
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception reports false and returns, so the callback runs only
                            // once.
                            Debug.LogException(e);
                            callback(false);
                            return;
                        }
                        callback(result);
                    });
                }
            }
        }

        
    }
}
