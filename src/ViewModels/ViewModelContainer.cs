/*
 * Holds one instance of each view model in static properties for XAML bindings. Init replaces them
 * all, in an order where each constructor finds the instances it reads already set.
 */
namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>The view models that the views bind with x:Static.</summary>
    public static class ViewModelContainer
    {
        public static L11n L11n { get; private set; }

        public static OptionsViewModel OptionsViewModel { get; private set; }

        public static DriveTestViewModel DriveTestViewModel { get; private set; }

        public static NavigationViewModel NavigationViewModel { get; private set; }

        public static ErrorViewModel ErrorViewModel { get; private set; }

        public static ResultsDbViewModel ResultsDbViewModel { get; private set; }

        public static TestSessionsViewModel TestSessionsViewModel { get; private set; }

        /// <summary>Makes all view models anew; each may use those made before it.</summary>
        public static void Init()
        {
            L11n = new L11n();
            // OptionsViewModel reads NavigationViewModel only when Close runs, so it may come
            // before it.
            OptionsViewModel = new OptionsViewModel();
            // Comes before NavigationViewModel, whose constructor subscribes to this instance's
            // PropertyChanged.
            ErrorViewModel = new ErrorViewModel();
            NavigationViewModel = new NavigationViewModel();
            ResultsDbViewModel = new ResultsDbViewModel();
            // Comes after ResultsDbViewModel because its constructor loads the stored sessions
            // from it.
            TestSessionsViewModel = new TestSessionsViewModel();
            DriveTestViewModel = new DriveTestViewModel();
        }
    }
}
