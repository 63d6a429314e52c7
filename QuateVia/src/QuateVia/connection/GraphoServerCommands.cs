namespace QuateVia.connection
{
    /// <summary>
    /// The commands of the auth, game and log servers. The number is what a packet carries, so
    /// a member keeps its number when others are added.
    /// </summary>
    public enum GraphoServerCommands
    {
        // Every server
        GsGetTimeStampCommand = 1,

        // Auth server
        REGISTER_USER = 100,
        LOGIN_WITH_PASSWORD = 101,
        GET_AUTHTOKEN = 102,
        REMOVE_REFRESH_TOKEN = 103,
        CHANGE_PASSWORD = 104,
        DELETE_ACCOUNT = 105,
        REQUEST_RESET_PASSWORD = 106,
        VERIFY_PASSWORD = 107,

        // Game server: groups and players
        ValidatePlayerCode = 200,
        CreatePlayerGroup = 201,
        UpdatePlayerGroup = 202,
        RenamePlayerGroup = 203,
        DeletePlayerGroup = 204,
        RegisterPlayer = 205,
        RenamePlayer = 206,
        GetPlayerGroups = 207,
        GetPlayers = 208,
        getPlayersResearch = 209,
        getPlayersProfile = 210,
        ChangePlayerPin = 211,
        getPlayerToken = 212,
        GetPlayerIDssForLogQueries = 213,

        // Game server: game states and settings
        SetGameState = 220,
        GetGameState = 221,
        GetUserSettings = 222,
        SetUserSettings = 223,

        // Game server: shares
        SharePlayerGroup = 230,
        SharePlayers = 231,
        ListPendingShares = 232,
        ListCreatedShares = 233,
        ConfirmShare = 234,

        // Mini logs (game server) and game logs (log server)
        AddMiniLogs = 240,
        GetMiniLogs = 241,
        AddLogs = 300,
        GetLogs = 301
    }
}
