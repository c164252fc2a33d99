using Xunit;

// The engine stand-in and the game keep static state (scenes, singletons, time): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
