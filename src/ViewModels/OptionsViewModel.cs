using System.Windows.Input;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>The options of the next run, each the key of its selector in Options.</summary>
    public class OptionsViewModel : ViewModelBase
    {
        private string fileSizeGb = "1";
        private string writeBuffering = bool.FalseString;
        private string memCache = bool.FalseString;
        private string csv = bool.FalseString;
        private string whiteTheme = bool.FalseString;

        public OptionsViewModel()
        {
            Close = new Command(() => ViewModelContainer.NavigationViewModel.IsOptionsVisible = false);
        }

        /// <summary>The test file's size in GB: one of the keys "0.5" ... "16".</summary>
        public string FileSizeGb { get => fileSizeGb; set => Set(ref fileSizeGb, value); }

        public string WriteBuffering { get => writeBuffering; set => Set(ref writeBuffering, value); }

        public string MemCache { get => memCache; set => Set(ref memCache, value); }

        public string Csv { get => csv; set => Set(ref csv, value); }

        public string WhiteTheme
        {
            get => whiteTheme;
            set
            {
                if (Set(ref whiteTheme, value))
                    OnPropertyChanged(nameof(WhiteThemeBool));
            }
        }

        public bool WhiteThemeBool => IsOn(WhiteTheme);

        /// <summary>Hides the Options popup.</summary>
        public ICommand Close { get; }

        internal static bool IsOn(string key) => bool.TryParse(key, out var on) && on;
    }
}
