using Xunit;

// The game keeps its state in statics (AppData, Application.Current), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
