using System.Collections;
using System.Reflection;
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore
{
    /// <summary>
    /// The base of TestResults and TestResultsNarrow: at most MaxRows result rows of RowHeight
    /// each, then the running test as the footer. The items are ItemsSource, or else the
    /// BindingContext itself when it is a collection of rows (a session's results).
    /// </summary>
    public class TestResultsBase : GridRepeater, IResourcesProvider
    {
        public static readonly BindableProperty MaxRowsProperty =
            BindableProperty.Create(nameof(MaxRows), typeof(int), typeof(TestResultsBase), 0,
                propertyChanged: (b, o, n) => ((TestResultsBase)b).Rebuild());

        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(GridLength), typeof(TestResultsBase), GridLength.Auto,
                propertyChanged: (b, o, n) => ((TestResultsBase)b).Rebuild());

        private IEnumerable contextItems;

        private static readonly FieldInfo resourcesField = typeof(VisualElement).GetField("_resources", BindingFlags.NonPublic | BindingFlags.Instance);

        public int MaxRows
        {
            get => (int)GetValue(MaxRowsProperty);
            set => SetValue(MaxRowsProperty, value);
        }

        public GridLength RowHeight
        {
            get => (GridLength)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        /// <summary>Whether this view holds a resource dictionary yet; reading Resources makes one.</summary>
        public bool IsResourcesCreated => resourcesField?.GetValue(this) != null;

        protected override IEnumerable Items => ItemsSource ?? BindingContext as IEnumerable;

        protected override int MaxItemRows => MaxRows;

        protected override GridLength ItemRowHeight => RowHeight;

        /// <summary>The running test, whose properties DriveTestViewModel holds.</summary>
        protected override object FooterBindingContext => ViewModelContainer.DriveTestViewModel;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var old = contextItems;
            contextItems = BindingContext as IEnumerable;
            if (ItemsSource == null)
                OnItemsChanged(old, contextItems);
        }
    }
}
