using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    public partial class TestResultsNarrow : TestResultsBase
    {
        public TestResultsNarrow() : base()
        {
            // Applies the XAML: five rows, per-platform row heights and column widths.
            InitializeComponent();
            var parents = new object[] { this };
            ItemTemplate = new DataTemplate(() => new q(parents).LoadDataTemplate());
            FooterTemplate = new DataTemplate(() => new r(parents).LoadDataTemplate());
        }

        private sealed partial class q
        {
            /// <summary>The template's parents, the view itself among them, for FindResource.</summary>
            private readonly object[] parentValues;

            internal q(object[] parentValues)
            {
                this.parentValues = parentValues;
            }
        }

        private sealed partial class r
        {
            /// <summary>The template's parents, the view itself among them, for the StaticResource look-ups.</summary>
            private readonly object[] parentValues;

            internal r(object[] parentValues)
            {
                this.parentValues = parentValues;
            }
        }
    }
}
