/*
 * Repeats ItemTemplate once per item of ItemsSource, with no reuse of children. A new ItemsSource,
 * ItemTemplate or Refresh value, or any collection change notification, clears all children and
 * builds them again, discarding their state. GridRepeater.Follow receives the old and new sources
 * together with OnCollectionChanged, so notifications drive the same full rebuild as a property
 * change.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>
    /// A stack with a child per item of ItemsSource, made from ItemTemplate with the item as its
    /// BindingContext. It follows collection changes; a new value of Refresh builds the children
    /// again.
    /// </summary>
    public class StackRepeater : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(StackRepeater),
                propertyChanged: (b, o, n) => ((StackRepeater)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(StackRepeater),
                propertyChanged: (b, o, n) => ((StackRepeater)b).Rebuild());

        /// <summary>
        /// The value is never read; only a change counts, since setting an equal value raises no
        /// propertyChanged callback.
        /// </summary>
        public static readonly BindableProperty RefreshProperty =
            BindableProperty.Create(nameof(Refresh), typeof(object), typeof(StackRepeater),
                propertyChanged: (b, o, n) => ((StackRepeater)b).Rebuild());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object Refresh
        {
            get => GetValue(RefreshProperty);
            set => SetValue(RefreshProperty, value);
        }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            GridRepeater.Follow(oldValue, newValue, OnCollectionChanged);
            Rebuild();
        }

        /// <summary>
        /// The event's action and indexes are ignored, so adding a single item still rebuilds every
        /// child.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            Children.Clear();
            // With either one missing the stack stays empty; setting the other later rebuilds
            // through its own callback.
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                // Template content that is not a View is skipped, so there can be fewer children
                // than items.
                if (ItemTemplate.CreateContent() is View child)
                {
                    // Setting BindingContext on the child itself overrides the context the stack
                    // would otherwise pass down.
                    child.BindingContext = item;
                    Children.Add(child);
                }
            }
        }
    }
}
