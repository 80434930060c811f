using Xunit;

// The phone is one: its UI thread, network and store are shared, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
