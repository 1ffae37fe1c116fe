using Xunit;

// Error, Log and the working folder are process-wide, as in the programs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
