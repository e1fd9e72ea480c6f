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
    }
}
