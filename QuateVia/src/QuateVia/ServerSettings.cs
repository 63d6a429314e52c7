namespace QuateVia
{
    /// <summary>
    /// Where one server (auth, game or log) is: its name for logs and thread names, and its URL.
    /// </summary>
    public class ServerSettings
    {
        public string ServerName { get; private set; }
        public string ServerURL { get; private set; }

        public ServerSettings(string serverName, string serverURL)
        {
            ServerName = serverName;
            ServerURL = serverURL;
        }
    }
}
