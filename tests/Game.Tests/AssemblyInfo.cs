using Xunit;

// The engine stand-in keeps one global state (objects, time, scenes): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
