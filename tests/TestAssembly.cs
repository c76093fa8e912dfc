using Xunit;

// The timer and worker tests wait on thread-pool work; run the groups one after another so that
// Mono's thread pool is not starved by the tests that block on network calls.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
