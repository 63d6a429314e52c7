namespace QuateVia.connection
{
    /// <summary>
    /// Results of server calls. The callers name one success and several errors under more than
    /// one spelling (the auth, game and log code each use their own); such names share one
    /// value, so a result compares equal under every spelling. none (0) is never sent by a
    /// server: it marks a call that got no usable answer.
    /// </summary>
    public enum GraphoStatusCode
    {
        none = 0,
        ConnectionFailed = none,
        NoConnection = none,
        TEST_NO_RESPONSE = none,

        success = 1,
        SUCCESS = success,
        Success = success,
        OK = success,
        GRAPHO_SUCCESS = success,
        INIT_OK = success,
        ConnectionValidResponse = success,

        // Successes that carry a note
        success_nonewinfo = 2,
        success_nologstoget = 3,
        /// <summary>The server holds newer data than the client sent; nothing was saved.</summary>
        success_saveddataisnewer = 4,
        GameStateOverWritten = success_saveddataisnewer,
        success_savedatanotupdatedinserver = 5,
        SETUP_REQUIRED = 6,

        // Client-side outcomes
        ErrorInvalidResponse = 10,
        ErrorLostConnection = 11,
        ErrorNoLogsToSend = 12,
        UserCancel = 13,
        userwascanceled = UserCancel,
        NO_AUTH_TOKEN = 14,

        // Auth errors
        /// <summary>Unknown or expired auth token: Send renews it through the refresh token.</summary>
        ErrorUserInvalidToken = 20,
        /// <summary>Unknown or removed refresh token (GET_AUTHTOKEN).</summary>
        RT_INVALID = 21,
        ErrorInvalidRefreshToken = 22,
        InvalidRefreshToken = ErrorInvalidRefreshToken,
        /// <summary>Unknown user name or wrong password.</summary>
        USERNAME_BAD = 23,
        USERNAME_EXISTS = 24,
        PASSWORD_BAD = 25,
        BRUTE_FORCE_ATTACK = 26,
        BRUTE_FORCE_WARNING = 27,
        /// <summary>Too many wrong passwords: the answer carries the seconds to wait.</summary>
        USER_LOGIN_BRUTE_FORCE_LOGIN_OPEN = 28,

        // Game server errors
        failure = 40,
        unauthorized = 41,
        NotAuthorized = unauthorized,
        invalidformat = 42,
        /// <summary>No share with the given code.</summary>
        authcodenotfound = 43,
        ShareNotFoundOnServer = authcodenotfound,
        /// <summary>The share is meant for another user.</summary>
        userforcode = 44,
        toomuchdata = 45,
        IncorrectResearchID = 46,
        TooManyRequests = 47,
        GRAPHO_ERROR_NOT_IMPLEMENTED = 48,

        // Log errors
        ErrorInvalidPlayerToken = 60,
        ErrorInvalidLogPacket = 61,
        ErrorLogsHasBeenSent = 62,
        ErrorUserNotFoundFromPermanentId = 63
    }
}
