using Xunit;

// Under Mono the test host now and then dies with a native SIGSEGV when test classes run side by
// side (about one run in twelve here, none of sixty run one class at a time), so they run in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
