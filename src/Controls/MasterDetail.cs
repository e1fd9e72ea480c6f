/*
 * Builds a collapsible pair from two templates. Build recreates the master with its tap handler
 * and resets the detail whenever either template changes. ShowDetail creates the detail lazily,
 * the first time IsDetailVisible is true, and after that only toggles its IsVisible.
 * OnIsDetailVisibleChanged runs on each change of IsDetailVisible and keeps a process-wide map
 * from SelectionGroup to its one open instance, closing the previous holder when another opens.
 * Build and ShowDetail share the detail field, which stays null until a detail is first shown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>
    /// A master view that always shows and a detail view that shows while IsDetailVisible. With
    /// ToggleOnMasterClick a tap on the master toggles the detail; opening one closes the open one
    /// of the same SelectionGroup.
    /// </summary>
    public class MasterDetail : StackLayout
    {
        /// <summary>
        /// A change to either template rebuilds every child, so the old master and detail are
        /// discarded rather than updated.
        /// </summary>
        public static readonly BindableProperty MasterTemplateProperty =
            BindableProperty.Create(nameof(MasterTemplate), typeof(DataTemplate), typeof(MasterDetail),
                propertyChanged: (b, o, n) => ((MasterDetail)b).Build());

        public static readonly BindableProperty DetailTemplateProperty =
            BindableProperty.Create(nameof(DetailTemplate), typeof(DataTemplate), typeof(MasterDetail),
                propertyChanged: (b, o, n) => ((MasterDetail)b).Build());

        /// <summary>
        /// Two-way by default, so a flip from a master tap, or from another member of the group
        /// closing this one, reaches the bound source.
        /// </summary>
        public static readonly BindableProperty IsDetailVisibleProperty =
            BindableProperty.Create(nameof(IsDetailVisible), typeof(bool), typeof(MasterDetail), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((MasterDetail)b).OnIsDetailVisibleChanged());

        public static readonly BindableProperty SelectionGroupProperty =
            BindableProperty.Create(nameof(SelectionGroup), typeof(string), typeof(MasterDetail));

        public static readonly BindableProperty ToggleOnMasterClickProperty =
            BindableProperty.Create(nameof(ToggleOnMasterClick), typeof(bool), typeof(MasterDetail), false);

        /// <summary>
        /// Maps a group name to its open instance. It is shared by all instances and guarded by
        /// locking the dictionary itself. Weak references keep a row that is still listed but has
        /// been dropped collectable.
        /// </summary>
        private static readonly Dictionary<string, WeakReference<MasterDetail>> openInGroup = new Dictionary<string, WeakReference<MasterDetail>>();

        private View detail;

        public DataTemplate MasterTemplate
        {
            get => (DataTemplate)GetValue(MasterTemplateProperty);
            set => SetValue(MasterTemplateProperty, value);
        }

        public DataTemplate DetailTemplate
        {
            get => (DataTemplate)GetValue(DetailTemplateProperty);
            set => SetValue(DetailTemplateProperty, value);
        }

        public bool IsDetailVisible
        {
            get => (bool)GetValue(IsDetailVisibleProperty);
            set => SetValue(IsDetailVisibleProperty, value);
        }

        public string SelectionGroup
        {
            get => (string)GetValue(SelectionGroupProperty);
            set => SetValue(SelectionGroupProperty, value);
        }

        public bool ToggleOnMasterClick
        {
            get => (bool)GetValue(ToggleOnMasterClickProperty);
            set => SetValue(ToggleOnMasterClickProperty, value);
        }

        private void Build()
        {
            Children.Clear();
            detail = null;
            if (MasterTemplate?.CreateContent() is View master)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    if (ToggleOnMasterClick)
                        IsDetailVisible = !IsDetailVisible;
                };
                master.GestureRecognizers.Add(tap);
                Children.Add(master);
            }
            ShowDetail();
        }

        private void ShowDetail()
        {
            // The detail is created only when it would be visible, so a row that is never opened
            // never instantiates its detail template. Once created, the same view is kept and only
            // hidden, so its state survives closing and reopening.
            if (detail == null && IsDetailVisible && DetailTemplate?.CreateContent() is View view)
                Children.Add(detail = view);
            if (detail != null)
                detail.IsVisible = IsDetailVisible;
        }

        private void OnIsDetailVisibleChanged()
        {
            if (SelectionGroup != null)
            {
                lock (openInGroup)
                {
                    openInGroup.TryGetValue(SelectionGroup, out var open);
                    MasterDetail other = null;
                    open?.TryGetTarget(out other);
                    // Opening claims the group; closing removes the entry only if this instance
                    // holds it. Closing the other instance re-enters this method on the same
                    // thread and takes the same lock, which Monitor permits. That nested call
                    // finds this instance as the holder and leaves the entry in place.
                    if (IsDetailVisible)
                        openInGroup[SelectionGroup] = new WeakReference<MasterDetail>(this);
                    else if (other == this)
                        openInGroup.Remove(SelectionGroup);
                    // One that its repeater has dropped is left alone.
                    if (IsDetailVisible && other != null && other != this && other.Parent != null)
                        other.IsDetailVisible = false;
                }
            }
            ShowDetail();
        }
    }
}
