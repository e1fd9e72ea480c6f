/*
 * Tracks which popups of the main page are open and derives from them, and from the error view
 * model's visibility, whether the status line shows. The commands only flip the popup flags. Each
 * flag setter, and a handler on the error view model's PropertyChanged, raises IsStatusVisible's
 * change so bindings recompute it.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>Which of MainPage's views and popups show.</summary>
    public class NavigationViewModel : ViewModelBase
    {
        private bool isSimpleUI;
        private bool isOptionsVisible;
        private bool isTestSessionsVisible;

        public NavigationViewModel()
        {
            // Opening options does not close test sessions; both flags can be true at once, and
            // the status stays hidden until both are false.
            ShowOptions = new Command(() => IsOptionsVisible = true);
            ShowTestSessions = new Command(() => IsTestSessionsVisible = true);
            CloseTestSessions = new Command(() => IsTestSessionsVisible = false);
            // ErrorViewModel must already exist when this runs, or this throws
            // NullReferenceException; ViewModelContainer.Init creates it first for that reason.
            ViewModelContainer.ErrorViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ErrorViewModel.IsVisible))
                    OnPropertyChanged(nameof(IsStatusVisible));
            };
        }

        /// <summary>MainPage shows TestResultsNarrow in place of TestResults.</summary>
        public bool IsSimpleUI { get => isSimpleUI; set => Set(ref isSimpleUI, value); }

        public bool IsOptionsVisible
        {
            get => isOptionsVisible;
            set
            {
                // Set returns false for an unchanged value, so IsStatusVisible is raised only on a
                // real change of this flag.
                if (Set(ref isOptionsVisible, value))
                    OnPropertyChanged(nameof(IsStatusVisible));
            }
        }

        public bool IsTestSessionsVisible
        {
            get => isTestSessionsVisible;
            set
            {
                if (Set(ref isTestSessionsVisible, value))
                    OnPropertyChanged(nameof(IsStatusVisible));
            }
        }

        /// <summary>Status shows while no popup is open.</summary>
        public bool IsStatusVisible => !IsOptionsVisible && !IsTestSessionsVisible && !ViewModelContainer.ErrorViewModel.IsVisible;

        public ICommand ShowOptions { get; }

        public ICommand ShowTestSessions { get; }

        public ICommand CloseTestSessions { get; }
    }
}
