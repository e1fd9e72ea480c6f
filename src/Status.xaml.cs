/*
 * Backs a StackLayout whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrimex.CPDT.UICore.ViewModels;
using Evrimex.CPDT.UICore.Controls;

namespace Evrimex.CPDT.UICore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Status : StackLayout
    {
        public Status()
        {
            // Builds the child views declared in the XAML markup.
            InitializeComponent();
        }
    }
}
