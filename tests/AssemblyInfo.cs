// The game keeps static state (input, screen, shared assets), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
