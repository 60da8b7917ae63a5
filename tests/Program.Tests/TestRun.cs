using Xunit;

// The program's message bus, global store and communication client are process-wide singletons:
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
