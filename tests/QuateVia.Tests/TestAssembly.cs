using System.Reflection;
using QuateVia.user;
using Xunit;

// The game and the Unity stand-in keep their state in statics (Game.Instance, the frame loop, the
// scene), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuateVia.Tests
{
    /// <summary>What a new start of the game has that a test in the same process must give itself.</summary>
    internal static class NewStart
    {
        /// <summary>
        /// The game reads its users once, from the data storage it makes at the start: a test that
        /// starts from another data folder, or again from the same one, has them read again.
        /// </summary>
        internal static void ReadUsersAgain()
        {
            typeof(UserHandler).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
    }
}
