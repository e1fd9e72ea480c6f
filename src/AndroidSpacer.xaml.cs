/*
 * A Label subclass whose settings come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidSpacer : Label
    {
        public AndroidSpacer()
        {
            // Applies the XAML-defined settings; without this call it stays a plain Label.
            InitializeComponent();
        }
    }
}
