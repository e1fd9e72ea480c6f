using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    [XamlFilePath("Views\\TestResultsNarrow.xaml")]
    public partial class TestResultsNarrow : TestResultsBase
    {
        public TestResultsNarrow() : base()
        {
            // Applies the XAML: five rows, per-platform row heights and column widths.
            InitializeComponent();
        }
    }
}
