using Xunit;

// The game and the Unity stand-in keep their state in statics (Game.Instance, the frame loop, the
// scene), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
