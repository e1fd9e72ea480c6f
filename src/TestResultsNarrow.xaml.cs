/*
 * Sets up a narrow results view: after its markup loads, it assigns item and footer data templates
 * whose factories build a new template object on every call, and all of them share one parents
 * array holding this view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    public partial class TestResultsNarrow : TestResultsBase
    {
        public TestResultsNarrow() : base()
        {
            InitializeComponent();
            // One array is created here and shared by every template built below.
            var parents = new object[] { this };
            // The lambda runs each time the template is loaded.
            ItemTemplate = new DataTemplate(() => new ResultItemTemplate(parents).LoadDataTemplate());
            FooterTemplate = new DataTemplate(() => new ResultFooterTemplate(parents).LoadDataTemplate());
        }

        private sealed partial class ResultItemTemplate
        {
            /// <summary>The template's parents, the view itself among them, for FindResource.</summary>
            private readonly object[] parentValues;

            internal ResultItemTemplate(object[] parentValues)
            {
                // This keeps the caller's array itself, not a copy.
                this.parentValues = parentValues;
            }
        }

        private sealed partial class ResultFooterTemplate
        {
            /// <summary>The template's parents, the view itself among them, for the StaticResource look-ups.</summary>
            private readonly object[] parentValues;

            internal ResultFooterTemplate(object[] parentValues)
            {
                this.parentValues = parentValues;
            }
        }
    }
}
