/*
 * A stack layout whose content is declared in its paired XAML markup, compiled at build time.
 */
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriveSelection : StackLayout
    {
        public DriveSelection()
        {
            // Loads the XAML-declared content, so it must run before the constructor touches any
            // of it.
            InitializeComponent();
        }
    }
}
