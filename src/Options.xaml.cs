/*
 * Grid-based view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Options : Grid
    {
        public Options()
        {
            // Builds the children declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
