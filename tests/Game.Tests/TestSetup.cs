using Xunit;

// The game runs on one engine with static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
