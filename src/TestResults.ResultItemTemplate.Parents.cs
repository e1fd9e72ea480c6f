using Evrimex.CPDT.UICore.ViewModels;
using SkiaSharp.Views.Forms;
using Evrimex.StorageSpeedMeter;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Xml.Serialization;
using Binding = Xamarin.Forms.Binding;

namespace Evrimex.CPDT.UICore
{
    public partial class TestResults : TestResultsBase
    {
        private sealed partial class ResultItemTemplate
        {
            /// <summary>The template's parents, the view itself among them, for FindResource.</summary>
            private readonly object[] parentValues;

            internal ResultItemTemplate(object[] parentValues)
            {
                // Kept as given, and null is allowed. Order matters, since FindResource returns
                // the first parent that has the key.
                this.parentValues = parentValues;
            }
        }
    }
}
