// Stand-in for the game's auth, game and log servers, written for this project. It answers the
// client's request packets (GraphoRequestPacket) with response packets (GraphoResponsePacket) of
// the same format, from state kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QuateVia.connection;

namespace GraphoServer
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that plays the auth, game and log servers at one address:
    /// POST / takes a request packet and answers a response packet, GET /download/ID serves the
    /// log packs that GetMiniLogs/GetLogs link to, POST /feedback stores a feedback form.
    /// Start it, point the game's servers at Url (QUATEVIA_SERVER_URL), Stop it at the end.
    /// </summary>
    public partial class GraphoStandInServer : IDisposable
    {
        private readonly int requestedPort;
        private HttpListener listener;
        private Thread listenThread;

        /// <summary>
        /// Everything below is guarded by this lock.
        /// </summary>
        private readonly object stateLock = new object();

        /// <param name="port">The loopback port; 0 picks a free one.</param>
        public GraphoStandInServer(int port = 0)
        {
            requestedPort = port;
        }

        public int Port { get; private set; }

        /// <summary>
        /// The base address, e.g. http://127.0.0.1:5123/ (set by Start).
        /// </summary>
        public string Url { get; private set; }

        public bool Running
        {
            get { return listener != null && listener.IsListening; }
        }

        public void Start()
        {
            if (Running)
                return;
            for (int attempt = 0; ; attempt++)
            {
                int port = requestedPort != 0 ? requestedPort : FreePort();
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException)
                {
                    l.Close();
                    // Another process may take a free port between the probe and the start.
                    if (requestedPort != 0 || attempt >= 5)
                        throw;
                    continue;
                }
                listener = l;
                Port = port;
                Url = "http://127.0.0.1:" + port + "/";
                break;
            }
            HttpListener running = listener;
            listenThread = new Thread(() => Listen(running));
            listenThread.IsBackground = true;
            listenThread.Name = "GraphoServer " + Port;
            listenThread.Start();
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l != null)
            {
                l.Stop();
                l.Close();
            }
            if (listenThread != null)
            {
                listenThread.Join(2000);
                listenThread = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Listen(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse reply = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                byte[] body;
                using (MemoryStream s = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(s);
                    body = s.ToArray();
                }
                int status = 200;
                byte[] answer;
                if (context.Request.HttpMethod == "GET" && path.StartsWith("/download/", StringComparison.Ordinal))
                {
                    answer = GetDownload(path.Substring("/download/".Length));
                    if (answer == null)
                    {
                        status = 404;
                        answer = new byte[0];
                    }
                }
                else if (context.Request.HttpMethod == "POST" && path == "/feedback")
                {
                    AddFeedback(Encoding.UTF8.GetString(body));
                    answer = Encoding.UTF8.GetBytes("OK");
                }
                else if (context.Request.HttpMethod == "POST")
                {
                    answer = HandlePacket(body);
                    if (answer == null)
                    {
                        status = 400;
                        answer = new byte[0];
                    }
                }
                else
                {
                    status = 404;
                    answer = new byte[0];
                }
                reply.StatusCode = status;
                reply.ContentType = "application/octet-stream";
                reply.ContentLength64 = answer.Length;
                reply.OutputStream.Write(answer, 0, answer.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GraphoServer: " + e);
                try { reply.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { reply.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Reads a request packet and answers it; null for bytes that are not a packet.
        /// </summary>
        private byte[] HandlePacket(byte[] body)
        {
            GraphoRequestPacket request;
            try
            {
                request = GraphoRequestPacket.Read(body);
            }
            catch (InvalidDataException)
            {
                return null;
            }
            GraphoResponsePacket response;
            lock (stateLock)
            {
                try
                {
                    response = Answer(request);
                }
                catch (Exception e) when (e is ArgumentOutOfRangeException || e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    // Parameters missing or of the wrong type.
                    response = new GraphoResponsePacket(request.GetCommand(),
                        IsLogUpload(request.GetCommand()) ? GraphoStatusCode.ErrorInvalidLogPacket : GraphoStatusCode.invalidformat);
                }
            }
            return response.GetPacket(request.protocolVersion);
        }

        private GraphoResponsePacket Answer(GraphoRequestPacket p)
        {
            switch (p.GetCommand())
            {
                case GraphoServerCommands.GsGetTimeStampCommand:
                    GraphoResponsePacket time = Reply(p, GraphoStatusCode.success);
                    time.AddParameter(Now());
                    return time;
                case GraphoServerCommands.REGISTER_USER: return RegisterUser(p);
                case GraphoServerCommands.LOGIN_WITH_PASSWORD: return Login(p);
                case GraphoServerCommands.GET_AUTHTOKEN: return GetAuthToken(p);
                case GraphoServerCommands.REQUEST_RESET_PASSWORD: return RequestResetPassword(p);
            }

            // Every other command starts with the auth token.
            GraphoStatusCode error;
            UserRecord user = Authorize(p, out error);
            if (user == null)
                return Reply(p, error);

            switch (p.GetCommand())
            {
                case GraphoServerCommands.REMOVE_REFRESH_TOKEN: return RemoveRefreshToken(p, user);
                case GraphoServerCommands.CHANGE_PASSWORD: return ChangePassword(p, user);
                case GraphoServerCommands.DELETE_ACCOUNT: return DeleteAccount(p, user);
                case GraphoServerCommands.VERIFY_PASSWORD:
                    return Reply(p, PasswordMatches(user, p.GetParameter<string>(1)) ? GraphoStatusCode.INIT_OK : GraphoStatusCode.USERNAME_BAD);

                case GraphoServerCommands.ValidatePlayerCode: return ValidatePlayerCode(p);
                case GraphoServerCommands.CreatePlayerGroup: return CreatePlayerGroup(p, user);
                case GraphoServerCommands.UpdatePlayerGroup: return UpdatePlayerGroup(p, user);
                case GraphoServerCommands.RenamePlayerGroup: return RenamePlayerGroup(p, user);
                case GraphoServerCommands.DeletePlayerGroup: return DeletePlayerGroup(p, user);
                case GraphoServerCommands.RegisterPlayer: return RegisterPlayer(p, user);
                case GraphoServerCommands.RenamePlayer: return RenamePlayer(p, user);
                case GraphoServerCommands.ChangePlayerPin: return ChangePlayerPin(p, user);
                case GraphoServerCommands.GetPlayerGroups: return GetPlayerGroups(p, user);
                case GraphoServerCommands.GetPlayers: return GetPlayers(p, user);
                case GraphoServerCommands.getPlayersResearch: return GetPlayersResearch(p, user);
                case GraphoServerCommands.getPlayersProfile: return GetPlayersProfile(p, user);
                case GraphoServerCommands.getPlayerToken: return GetPlayerToken(p, user);
                case GraphoServerCommands.GetPlayerIDssForLogQueries: return GetPlayerIDsForLogQueries(p, user);
                case GraphoServerCommands.SetGameState: return SetGameState(p, user);
                case GraphoServerCommands.GetGameState: return GetGameState(p, user);
                case GraphoServerCommands.GetUserSettings:
                    GraphoResponsePacket settings = Reply(p, GraphoStatusCode.success);
                    settings.AddParameter(user.settings);
                    return settings;
                case GraphoServerCommands.SetUserSettings: return SetUserSettings(p, user);
                case GraphoServerCommands.SharePlayerGroup: return Share(p, user, ShareRecord.GROUPS);
                case GraphoServerCommands.SharePlayers: return Share(p, user, ShareRecord.PLAYERS);
                case GraphoServerCommands.ListPendingShares: return ListPendingShares(p, user);
                case GraphoServerCommands.ListCreatedShares: return ListCreatedShares(p, user);
                case GraphoServerCommands.ConfirmShare: return ConfirmShare(p, user);
                case GraphoServerCommands.AddMiniLogs: return AddLogs(p, user, MINI_LOGS);
                case GraphoServerCommands.AddLogs: return AddLogs(p, user, GAME_LOGS);
                case GraphoServerCommands.GetMiniLogs: return GetLogs(p, user, MINI_LOGS);
                case GraphoServerCommands.GetLogs: return GetLogs(p, user, GAME_LOGS);
            }
            return Reply(p, GraphoStatusCode.GRAPHO_ERROR_NOT_IMPLEMENTED);
        }

        private static bool IsLogUpload(GraphoServerCommands command)
        {
            return command == GraphoServerCommands.AddMiniLogs || command == GraphoServerCommands.AddLogs;
        }

        private static GraphoResponsePacket Reply(GraphoRequestPacket p, GraphoStatusCode status)
        {
            return new GraphoResponsePacket(p.GetCommand(), status);
        }

        /// <summary>
        /// Feedback forms posted to /feedback, as their fields.
        /// </summary>
        public List<NameValueCollection> Feedback { get; } = new List<NameValueCollection>();

        private void AddFeedback(string form)
        {
            lock (stateLock)
            {
                Feedback.Add(System.Web.HttpUtility.ParseQueryString(form));
            }
        }
    }
}
