using Xunit;

// Several parts keep process-wide state (the undo/redo manager, the resource cache, environment
// variables for the settings folders), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
