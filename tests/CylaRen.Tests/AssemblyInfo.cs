using Xunit;

// Xamarin.Forms keeps its state in statics (Device, Application.Current, MessagingCenter): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
