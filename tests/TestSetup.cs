using Xunit;

// The engine stand-in and the game keep static state (one scene, Main.reader, NetBench.globalNetBench): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
