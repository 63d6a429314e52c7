/*
 * Runs the game's own AuthServer and GameServer client code against one StandInServer, which
 * ServerFixture starts once for the whole class. Each helper queues a call on the game's network
 * thread with QueueNetworkCall. Its callback stores the status in a captured local, and the helper
 * blocks in Wait, which runs engine frames until that local is non-null. Tests log in through
 * LoggedInUser first, since the later calls run as the current user. A second LoggedInUser call in
 * the same test switches to a fresh user who has no rights to what the first one made.
 */
extern alias standin;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using QuateVia;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.Protobuf.User;
using QuateVia.user;
using Xunit;
using StandInServer = standin::GraphoServer.GraphoStandInServer;

/// <summary>
/// Starts the stand-in server on a free loopback port and points the game's servers at it, as
/// LaunchConfig does with QUATEVIA_SERVER_URL. One server for the class keeps the IDs unique.
/// </summary>
public class ServerFixture : IDisposable
{
    /// <summary>
    /// Shared by every test in the class; tests add their own users to it, so each user needs an
    /// address no other test has used.
    /// </summary>
    public readonly StandInServer server;

    /// <summary>
    /// The order matters. The research-code variable must be set before the server object is made.
    /// The URL variable can only be set after Start, because it is read from the started server.
    /// Both variables must be set before InitServers so the game's servers use the local URL.
    /// </summary>
    public ServerFixture()
    {
        // The research codes that the server knows, read when it is made.
        Environment.SetEnvironmentVariable(StandInServer.RESEARCH_CODES_VARIABLE, "R-17, R-18");
        server = new StandInServer();
        server.Start();
        Environment.SetEnvironmentVariable(LaunchConfig.SERVER_URL_VARIABLE, server.Url);
        QuateVia.game.GameSettings.LoadSettings(GameID.Ekapeli);
        GraphoServerConnection.InitServers(GameID.Ekapeli);
    }

    public void Dispose()
    {
        // Each `?.` skips a server whose Instance was never made. The game's network threads are
        // shut down and finished before server.Stop, so no queued call is still running when the
        // server goes away.
        AuthServer.Instance?.ShutDownAndWaitToFinish();
        GameServer.Instance?.ShutDownAndWaitToFinish();
        LogServer.Instance?.ShutDownAndWaitToFinish();
        // Clearing both variables keeps later test classes in the same process from picking up
        // this server's URL or codes.
        Environment.SetEnvironmentVariable(LaunchConfig.SERVER_URL_VARIABLE, null);
        Environment.SetEnvironmentVariable(StandInServer.RESEARCH_CODES_VARIABLE, null);
        server.Stop();
        // The users logged in here and their players stay out of the next tests.
        PlayerHandler.ClearLoadedPlayerCache();
    }
}

/// <summary>
/// The game's own AuthServer/GameServer against the stand-in: every call is queued on the
/// server's network thread as the game queues it, and its callback arrives through Loom.
/// </summary>
public class ServerConnectionTests : IClassFixture<ServerFixture>
{
    private readonly StandInServer server;

    /// <summary>
    /// xUnit passes the same fixture instance to every test of this class, so all tests reuse one
    /// running server.
    /// </summary>
    public ServerConnectionTests(ServerFixture fixture)
    {
        server = fixture.server;
    }

    /// <summary>
    /// Runs frames (Loom hands the callbacks over in them) until the value is set.
    /// </summary>
    private static T Wait<T>(Func<T> value) where T : class
    {
        // Another test may have reset the engine, taking the Loom object with it.
        Loom.Initialize();
        // A class constraint lets null mean "no answer yet". The 30-second assertion fails the
        // test instead of looping forever. Each pass runs one frame, in which Loom delivers any
        // callbacks, and then sleeps 5 ms so the network thread can progress.
        Stopwatch watch = Stopwatch.StartNew();
        T v;
        while ((v = value()) == null)
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "No answer from the server");
            UnityEngine.EngineLoop.RunFrames(1);
            Thread.Sleep(5);
        }
        return v;
    }

    private static string NewEmail()
    {
        // The "N" format gives 32 hex digits and the first 8 are kept, giving an address like user
        // + 8 hex digits + the domain. This keeps users unique on the shared server.
        return "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@school.example";
    }

    /// <summary>
    /// Returns the status code boxed as object, so Wait can treat null as "still waiting". The
    /// secondsLeft argument is ignored.
    /// </summary>
    private static object Login(string email, string password)
    {
        object result = null;
        AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.LoginWithPassword(email, password, "test device", false,
            (r, secondsLeft) => result = r));
        return Wait(() => result);
    }

    /// <summary>A user on the server, logged in and current.</summary>
    private User LoggedInUser()
    {
        // A new address on each call means a second call in the same test logs in a different user
        // and makes that user current.
        string email = NewEmail();
        server.AddUser(email, "password1");
        Assert.Equal(GraphoStatusCode.INIT_OK, Login(email, "password1"));
        return UserHandler.Instance.CurrentUser;
    }

    private static long AddGroup(string name)
    {
        object[] result = null;
        // The group name argument of the callback is dropped. The array keeps the status at index
        // 0 and the boxed ID at index 1, and the ID is unboxed as long below.
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.AddPlayerGroup(name, (r, n, id) => result = new object[] { r, id }));
        Wait(() => result);
        Assert.Equal(GraphoStatusCode.success, result[0]);
        return (long)result[1];
    }

    private static long RegisterPlayer(string name, long groupID)
    {
        // The server's ID is taken from the callback's newID, not from this Player object.
        Player player = new Player(-100);
        player.playerName = name;
        player.gender = Gender.girl;
        object[] result = null;
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.RegisterPlayer(player, new List<long> { groupID },
            (r, p, oldID, newID) => result = new object[] { r, newID }));
        Wait(() => result);
        Assert.Equal(GraphoStatusCode.success, result[0]);
        return (long)result[1];
    }

    private static List<Player> GroupsAndPlayers()
    {
        object[] result = null;
        // Besides returning the players, this call refreshes the current user's group rights and,
        // when the auth token has expired, goes through token renewal; later tests rely on both
        // effects.
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.GetGroupsAndPlayers((r, status, players, rights) => result = new object[] { r, players }));
        Wait(() => result);
        Assert.Equal(GraphoStatusCode.success, result[0]);
        return (List<Player>)result[1];
    }

    [Fact]
    public void LoginSucceedsWithThePasswordAndFailsWithAWrongOne()
    {
        string email = NewEmail();
        server.AddUser(email, "password1");

        // An unknown address fails with the same USERNAME_BAD status as a wrong password. The
        // successful login comes last, so CurrentUser belongs to it.
        Assert.Equal(GraphoStatusCode.USERNAME_BAD, Login(email, "wrong password"));
        Assert.Equal(GraphoStatusCode.USERNAME_BAD, Login(NewEmail(), "password1"));

        Assert.Equal(GraphoStatusCode.INIT_OK, Login(email, "password1"));
        User user = UserHandler.Instance.CurrentUser;
        Assert.Equal(email, user.UserName);
        Assert.False(string.IsNullOrEmpty(user.AuthToken));
        Assert.False(string.IsNullOrEmpty(user.RefreshToken));
    }

    [Fact]
    public void ACreatedGroupIsListedWithOwnerRights()
    {
        User user = LoggedInUser();
        long groupID = AddGroup("Class 2B");

        // Called only for its effect on user.playerGroupRights; the returned list is not used.
        GroupsAndPlayers();

        ProtoPlayerGroupRights rights = user.playerGroupRights.Find(r => r.groupID == groupID);
        Assert.NotNull(rights);
        // rightsType is an int, so the enum is cast before comparing.
        Assert.Equal((int)GroupRightsType.OWNER, rights.rightsType);
        Assert.Equal("Class 2B", user.LoadPlayerGroup(groupID).groupName);
    }

    [Fact]
    public void ASavedGameStateIsFetchedBack()
    {
        LoggedInUser();
        long playerID = RegisterPlayer("Aino", AddGroup("Class 3C"));

        Player player = new Player(playerID);
        player.progress.ChangeCoinCount(100);
        player.progress.playedLevels.AddTimes("Stream 1:Level 1", 1, 1);
        player.ChangeGraphoPointsCount(5);
        object saved = null;
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SetGameState(player, (r, p, lv, lt, lp, sv, serverTime, sp) => saved = r));
        Assert.Equal(GraphoStatusCode.success, Wait(() => saved));

        // Another device: fresh local data, and a profile that says the server has a newer state.
        Player other = new Player(playerID);
        other.CurrentKnownServerDataTimeStamp = player.LoadedServerDataTimeStamp;
        object fetched = null;
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.GetGameState(other, (r, p) => fetched = r));
        Assert.Equal(GraphoStatusCode.success, Wait(() => fetched));

        // The 100 coins and 5 points saved above must arrive in the freshly made Player, along
        // with the same server timestamp.
        Assert.Equal(100, other.progress.CoinCount);
        Assert.Equal(5L, other.LocalGraphoPoints);
        Assert.Equal(player.LoadedServerDataTimeStamp, other.LoadedServerDataTimeStamp);

        // A user without rights to the player: the refused save answers once and makes the
        // player read-only.
        LoggedInUser();
        Player refused = new Player(playerID);
        refused.progress.ChangeCoinCount(1);
        refused.ChangeGraphoPointsCount(6);
        List<GraphoStatusCode> answers = new List<GraphoStatusCode>();
        // Every callback appends its status, so a second answer would show up in the count.
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SetGameState(refused, (r, p, lv, lt, lp, sv, serverTime, sp) => { lock (answers) answers.Add(r); }));
        Wait(() => answers.Count > 0 ? answers : null);
        // The sleep and two extra frames give a late duplicate callback time to arrive before
        // Assert.Single requires exactly one answer.
        Thread.Sleep(100);
        UnityEngine.EngineLoop.RunFrames(2);
        Assert.Single(answers);
        Assert.True(refused.readOnly);
    }

    [Fact]
    public void AShareIsAcceptedWithItsCodeAndRefusedWithAWrongOne()
    {
        User teacher = LoggedInUser();
        long playerID = RegisterPlayer("Eino", AddGroup("Class 4D"));
        object[] shared = null;
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SharePlayers(teacher, "Teacher", new List<long> { playerID }, null,
            (r, code) => shared = new object[] { r, code }));
        Wait(() => shared);
        Assert.Equal(GraphoStatusCode.success, shared[0]);
        string authCode = (string)shared[1];

        User parent = LoggedInUser();
        object[] wrong = null;
        // A code the server does not know fails with authcodenotfound. Wait returns the array, and
        // index 0 holds the status.
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.ConfirmShare(parent, "NOSUCHCODE", true, (r, ok) => wrong = new object[] { r }));
        Assert.Equal(GraphoStatusCode.authcodenotfound, Wait(() => wrong)[0]);

        object[] listed = null;
        // Listing with the real code shows a single pending share that names only Eino.
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.ListPendingShares(parent, authCode, (r, shares) => listed = new object[] { r, shares }));
        Wait(() => listed);
        List<PendingShare> pending = (List<PendingShare>)listed[1];
        Assert.Equal(new List<string> { "Eino" }, Assert.Single(pending).playerNames);

        object[] confirmed = null;
        GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.ConfirmShare(parent, authCode, true, (r, ok) => confirmed = new object[] { r, ok }));
        Wait(() => confirmed);
        Assert.Equal(GraphoStatusCode.success, confirmed[0]);
        Assert.True((bool)confirmed[1]);

        // After the confirmation, the parent's own list of players includes the shared player.
        Assert.Contains(GroupsAndPlayers(), p => p.playerID == playerID);
    }

    [Fact]
    public void AnExpiredAuthTokenIsRenewedThroughTheRefreshToken()
    {
        User user = LoggedInUser();
        AddGroup("Class 5E");
        string oldToken = user.AuthToken;

        // The next call must still succeed, because GroupsAndPlayers asserts success. The token
        // must also change, so the client renewed the token through the refresh token rather than
        // reusing the old one.
        server.ExpireAuthTokens();
        GroupsAndPlayers();

        Assert.False(string.IsNullOrEmpty(user.AuthToken));
        Assert.NotEqual(oldToken, user.AuthToken);
    }
}
