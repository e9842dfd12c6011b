using Xunit;

// MainModel, Log and DORVIVIOHost are process-wide singletons: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
