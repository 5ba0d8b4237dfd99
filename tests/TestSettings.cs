using Xunit;

// The simulated drive, the HMI server stand-in and the event store are shared by the whole
// process, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
