using Xunit;

// The tests share process-wide state (Xamarin.Forms' platform and current application, the data
// folder named by BRIRAREL_DATA), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
