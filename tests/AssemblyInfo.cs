using Xunit;

// The tests share singletons, the device stand-in and WinForms state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
