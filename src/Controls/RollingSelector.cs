/*
 * A tap-cycled choice over KeyValue items. The tap recognizer added in the constructor calls
 * SelectNext, which writes the next item's Key to SelectedItemKey. Every change of Items or
 * SelectedItemKey then runs ShowSelected to show the matching Value. Because SelectedItemKey is
 * two-way by default, each tap also updates the bound source.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>
    /// A label that shows the Value of the item whose Key is SelectedItemKey; a tap selects the
    /// next item, wrapping, and writes its Key back.
    /// </summary>
    public class RollingSelector : Label
    {
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(RollingSelector),
                propertyChanged: (b, o, n) => ((RollingSelector)b).ShowSelected());

        public static readonly BindableProperty SelectedItemKeyProperty =
            BindableProperty.Create(nameof(SelectedItemKey), typeof(string), typeof(RollingSelector), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RollingSelector)b).ShowSelected());

        public static readonly BindableProperty ChangeCursorOnMouseHoverProperty =
            BindableProperty.Create(nameof(ChangeCursorOnMouseHover), typeof(bool), typeof(RollingSelector), false);

        public RollingSelector()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SelectNext();
            GestureRecognizers.Add(tap);
        }

        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public string SelectedItemKey
        {
            get => (string)GetValue(SelectedItemKeyProperty);
            set => SetValue(SelectedItemKeyProperty, value);
        }

        /// <summary>A hand cursor over the selector, for the desktop heads' renderers.</summary>
        public bool ChangeCursorOnMouseHover
        {
            get => (bool)GetValue(ChangeCursorOnMouseHoverProperty);
            set => SetValue(ChangeCursorOnMouseHoverProperty, value);
        }

        /// <summary>
        /// Items that are not KeyValue are skipped, and a null Items gives an empty array. The
        /// array is rebuilt on each read.
        /// </summary>
        private KeyValue[] ItemArray => Items?.OfType<KeyValue>().ToArray() ?? new KeyValue[0];

        /// <summary>
        /// Keys compare without case. The result is -1 when no key matches, including when
        /// SelectedItemKey is null.
        /// </summary>
        private int SelectedIndex => Array.FindIndex(ItemArray, i => string.Equals(i.Key, SelectedItemKey, StringComparison.OrdinalIgnoreCase));

        private void SelectNext()
        {
            var items = ItemArray;
            // From -1 the next index is 0, so an unknown key moves to the first item. With 3 items
            // at index 2, (2 + 1) % 3 wraps to 0.
            if (items.Length > 0)
                SelectedItemKey = items[(SelectedIndex + 1) % items.Length].Key;
        }

        private void ShowSelected()
        {
            int index = SelectedIndex;
            // An unmatched key clears the text instead of showing the raw key.
            Text = index < 0 ? null : ItemArray[index].Value;
        }
    }
}
