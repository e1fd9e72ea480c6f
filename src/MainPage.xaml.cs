using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            var navigation = ViewModelContainer.NavigationViewModel;
            ShowResults(navigation.IsSimpleUI);
            navigation.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(NavigationViewModel.IsSimpleUI))
                    ShowResults(navigation.IsSimpleUI);
            };
        }

        /// <summary>Stops a running test, waits until its clean-up has removed the test file, then quits.</summary>
        public void CloseAplication()
        {
            var driveTest = ViewModelContainer.DriveTestViewModel;
            driveTest.BreakTest.Execute(null);
            driveTest.TestTask?.Wait();
            Application.Current.Quit();
        }

        /// <summary>
        /// The rows of the current run: TestResultsNarrow in the simple UI, else TestResults. Only
        /// one exists at a time, so one running test's histogram writes ModeH.
        /// </summary>
        private void ShowResults(bool simpleUI)
        {
            TestResultsBase view = simpleUI ? (TestResultsBase)new TestResultsNarrow() : new TestResults();
            view.SetBinding(GridRepeater.ItemsSourceProperty, nameof(DriveTestViewModel.Results));
            view.SetBinding(GridRepeater.IsFooterVisibleProperty, nameof(DriveTestViewModel.TestStarted));
            results.Content = view;
        }
    }
}
