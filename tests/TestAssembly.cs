using Xunit;

// The phone stand-in's state, the app's singletons and the settings file are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
