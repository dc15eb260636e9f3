using Xunit;

// The program keeps its state in statics (the container, IoC, Common, the settings), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
