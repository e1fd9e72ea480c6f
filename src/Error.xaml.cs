/*
 * Grid view whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Error : Grid
    {
        public Error()
        {
            // Creates the XAML-declared children and named fields.
            InitializeComponent();
        }
    }

}
