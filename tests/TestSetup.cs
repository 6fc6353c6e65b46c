// The engine stand-in keeps its state in statics (scenes, time, PlayerPrefs), as Unity does: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
