using Xunit;

// The parts share the host's static settings (AppSet) and WinForms state: run the test classes one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
