using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>One row of a GridRepeater: children placed by Grid.Column and Grid.ColumnSpan.</summary>
    public class GridItem : Grid
    {
    }

    /// <summary>
    /// A grid with a row per item: the children of each item's GridItem (from ItemTemplate) move
    /// into this grid at the item's row, keeping their columns, with the item as their
    /// BindingContext, so that all rows share the grid's columns. After the items, a footer row
    /// from FooterTemplate while IsFooterVisible. It follows collection changes.
    /// </summary>
    public class GridRepeater : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(GridRepeater),
                propertyChanged: (b, o, n) => ((GridRepeater)b).OnItemsChanged(o, n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(GridRepeater),
                propertyChanged: (b, o, n) => ((GridRepeater)b).Rebuild());

        public static readonly BindableProperty FooterTemplateProperty =
            BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(GridRepeater),
                propertyChanged: (b, o, n) => ((GridRepeater)b).Rebuild());

        public static readonly BindableProperty IsFooterVisibleProperty =
            BindableProperty.Create(nameof(IsFooterVisible), typeof(bool), typeof(GridRepeater), true,
                propertyChanged: (b, o, n) => ((GridRepeater)b).Rebuild());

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

        public DataTemplate FooterTemplate
        {
            get => (DataTemplate)GetValue(FooterTemplateProperty);
            set => SetValue(FooterTemplateProperty, value);
        }

        public bool IsFooterVisible
        {
            get => (bool)GetValue(IsFooterVisibleProperty);
            set => SetValue(IsFooterVisibleProperty, value);
        }

        /// <summary>The items shown: ItemsSource.</summary>
        protected virtual IEnumerable Items => ItemsSource;

        /// <summary>At most this many item rows; 0 for no limit.</summary>
        protected virtual int MaxItemRows => 0;

        protected virtual GridLength ItemRowHeight => GridLength.Auto;

        protected virtual object FooterBindingContext => BindingContext;

        protected void OnItemsChanged(object oldValue, object newValue)
        {
            Follow(oldValue, newValue, OnCollectionChanged);
            Rebuild();
        }

        /// <summary>Moves the handler of collection changes from the old items to the new ones.</summary>
        internal static void Follow(object oldItems, object newItems, NotifyCollectionChangedEventHandler onChanged)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= onChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += onChanged;
        }

        protected void Rebuild()
        {
            Children.Clear();
            RowDefinitions.Clear();
            if (Items != null && ItemTemplate != null)
            {
                foreach (var item in Items)
                {
                    if (MaxItemRows > 0 && RowDefinitions.Count >= MaxItemRows)
                        break;
                    AddRow(ItemTemplate, item, ItemRowHeight);
                }
            }
            if (IsFooterVisible && FooterTemplate != null)
                AddRow(FooterTemplate, FooterBindingContext, GridLength.Auto);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void AddRow(DataTemplate template, object context, GridLength height)
        {
            int row = RowDefinitions.Count;
            RowDefinitions.Add(new RowDefinition { Height = height });
            GridItem item;
            try
            {
                item = template.CreateContent() as GridItem;
            }
            catch (InvalidOperationException)
            {
                // An empty <DataTemplate /> has nothing to load.
                return;
            }
            if (item == null)
                return;
            foreach (var child in item.Children.ToList())
            {
                item.Children.Remove(child);
                child.BindingContext = context;
                SetRow(child, row);
                Children.Add(child);
            }
        }
    }
}
