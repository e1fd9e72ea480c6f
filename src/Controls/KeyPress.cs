using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>
    /// Hotkeys. An element's command text carries its key in square brackets ("[Esc] close",
    /// "[F]ile size"); setting it registers the element, and a Label shows the text with the key
    /// in App.xaml's HighlightKeys style. The head hands each typed key to HandleKey.
    /// </summary>
    public static class KeyPress
    {
        public static readonly BindableProperty CommandTextProperty =
            BindableProperty.CreateAttached("CommandText", typeof(string), typeof(KeyPress), null, propertyChanged: OnCommandTextChanged);

        public static readonly BindableProperty ClickControlProperty =
            BindableProperty.CreateAttached("ClickControl", typeof(View), typeof(KeyPress), null);

        private static readonly List<WeakReference<VisualElement>> registered = new List<WeakReference<VisualElement>>();

        public static string GetCommandText(BindableObject view) => (string)view.GetValue(CommandTextProperty);

        public static void SetCommandText(BindableObject view, string value) => view.SetValue(CommandTextProperty, value);

        public static View GetClickControl(BindableObject view) => (View)view.GetValue(ClickControlProperty);

        public static void SetClickControl(BindableObject view, View value) => view.SetValue(ClickControlProperty, value);

        /// <summary>
        /// Activates the last registered element with this key (matched without case) that is
        /// visible and enabled with its ancestors and on the current page: its Command where it
        /// has one, else a tap on its ClickControl. Says whether the key was handled.
        /// </summary>
        public static bool HandleKey(string key)
        {
            var page = Application.Current?.MainPage;
            lock (registered)
                registered.RemoveAll(r => !r.TryGetTarget(out _));
            for (int i = registered.Count - 1; i >= 0; i--)
            {
                if (!registered[i].TryGetTarget(out var element)
                    || !string.Equals(KeyOf(GetCommandText(element)), key, StringComparison.OrdinalIgnoreCase)
                    || !IsShownOn(element, page))
                    continue;
                var command = element is ExtendedLabel label ? label.Command : null;
                if (command != null)
                {
                    var parameter = ((ExtendedLabel)element).CommandParameter;
                    if (command.CanExecute(parameter))
                        command.Execute(parameter);
                }
                else if (GetClickControl(element) is View click)
                {
                    Tap(click);
                }
                return true;
            }
            return false;
        }

        /// <summary>Sends a tap to each of the view's tap gesture recognizers.</summary>
        public static void Tap(View view)
        {
            foreach (var recognizer in view.GestureRecognizers)
                (recognizer as TapGestureRecognizer)?.SendTapped(view);
        }

        /// <summary>The bracketed key of a command text, or null.</summary>
        public static string KeyOf(string commandText)
        {
            int start = commandText?.IndexOf('[') ?? -1;
            int end = start < 0 ? -1 : commandText.IndexOf(']', start);
            return end < 0 ? null : commandText.Substring(start + 1, end - start - 1);
        }

        private static bool IsShownOn(Element element, Page page)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && (!visual.IsVisible || !visual.IsEnabled))
                    return false;
                if (element is Page)
                    return element == page;
            }
            return false;
        }

        private static void OnCommandTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var text = (string)newValue;
            if (bindable is Label label)
                label.FormattedText = Format(text);
            lock (registered)
            {
                if (bindable is VisualElement element && !registered.Exists(r => r.TryGetTarget(out var e) && e == element))
                    registered.Add(new WeakReference<VisualElement>(element));
            }
        }

        private static FormattedString Format(string text)
        {
            var formatted = new FormattedString();
            var key = KeyOf(text);
            if (key == null)
            {
                formatted.Spans.Add(new Span { Text = text });
                return formatted;
            }
            int start = text.IndexOf('[');
            object style = null;
            Application.Current?.Resources?.TryGetValue("HighlightKeys", out style);
            if (start > 0)
                formatted.Spans.Add(new Span { Text = text.Substring(0, start) });
            formatted.Spans.Add(new Span { Text = "[" + key + "]", Style = style as Style });
            if (start + key.Length + 2 < text.Length)
                formatted.Spans.Add(new Span { Text = text.Substring(start + key.Length + 2) });
            return formatted;
        }
    }
}
