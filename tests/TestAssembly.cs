using Xunit;

// The jobs share machine-wide places (settings files, ports, the service stand-in's state file),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
