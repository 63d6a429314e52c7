namespace QuateVia.playerselector
{
    /// <summary>
    /// How far the player selector has got in loading the user's players (from this device, then
    /// from the server).
    /// </summary>
    public enum LoadingStatus
    {
        NotLoaded,
        Loading,
        Loaded,
        FailedFromServer
    }
}
