using System.Windows.Input;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>
    /// A label that acts as a link: a tap runs Command with CommandParameter when it can execute
    /// and the label is enabled. CommandText is a text with a hotkey, shown and registered as with
    /// KeyPress.CommandText.
    /// </summary>
    public class ExtendedLabel : Label
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ExtendedLabel));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ExtendedLabel));

        public static readonly BindableProperty CommandTextProperty =
            BindableProperty.Create(nameof(CommandText), typeof(string), typeof(ExtendedLabel),
                propertyChanged: (b, o, n) => KeyPress.SetCommandText(b, (string)n));

        public static readonly BindableProperty ChangeCursorOnMouseHoverProperty =
            BindableProperty.Create(nameof(ChangeCursorOnMouseHover), typeof(bool), typeof(ExtendedLabel), false);

        public ExtendedLabel()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (IsEnabled && Command != null && Command.CanExecute(CommandParameter))
                    Command.Execute(CommandParameter);
            };
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public string CommandText
        {
            get => (string)GetValue(CommandTextProperty);
            set => SetValue(CommandTextProperty, value);
        }

        /// <summary>A hand cursor over the label, for the desktop heads' renderers.</summary>
        public bool ChangeCursorOnMouseHover
        {
            get => (bool)GetValue(ChangeCursorOnMouseHoverProperty);
            set => SetValue(ChangeCursorOnMouseHoverProperty, value);
        }
    }
}
