/*
 * Sets up the test results view by loading its markup, then assigning per-item and footer
 * templates.
 */
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore
{
    public partial class TestResults : TestResultsBase
    {
        public TestResults()
        { 

            InitializeComponent();
            ItemTemplate = new DataTemplate(() => new ResultItemTemplate(new object[] { this }).LoadDataTemplate());
            // Must follow InitializeComponent, since the markup supplies this resource; the
            // indexer throws if the key is absent.
            FooterTemplate = (DataTemplate)Resources["TestResultTemplate"];
        }
    }
}
