/*
 * Holds one share as the server returns it: who sent it, its target, its auth code and its groups
 * or players.
 */
using System.Collections.Generic;

namespace QuateVia.player
{
    public class PendingShare
    {
        public string sharerName;
        public string targetEmail;
        public string authCode;
        public List<string> groupNames;
        public List<string> playerNames;
    }
}
