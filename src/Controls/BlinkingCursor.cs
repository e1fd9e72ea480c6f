using System;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>A text cursor that blinks while BlinkCursor is true and is gone while it is false.</summary>
    public class BlinkingCursor : Label
    {
        public static readonly BindableProperty BlinkCursorProperty =
            BindableProperty.Create(nameof(BlinkCursor), typeof(bool), typeof(BlinkingCursor), false,
                propertyChanged: (b, o, n) => ((BlinkingCursor)b).Restart());

        private int generation;

        public bool BlinkCursor
        {
            get => (bool)GetValue(BlinkCursorProperty);
            set => SetValue(BlinkCursorProperty, value);
        }

        private void Restart()
        {
            int current = ++generation;
            Text = BlinkCursor ? "_" : null;
            Opacity = 1;
            if (!BlinkCursor)
                return;
            // A timer of an earlier generation ends itself, so only one blinks at a time.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (current != generation)
                    return false;
                Opacity = Opacity > 0 ? 0 : 1;
                return true;
            });
        }
    }
}
