using Xunit;

// The tests share the core's static state (the default message bus, type converters and node
// registries) and the one display, so they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
