// Stand-in for the Xamarin.Forms platform head (WPF or Android) that loads App. It creates the
// app, sends its lifecycle and stands in for the renderer: it prints the page as text, laying
// nothing out, and takes typed keys and taps from standard input.
using System;
using System.Linq;
using System.Threading;
using Evrimex.CPDT.UICore;
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;

namespace Evrimex.CPDT.Host
{
    public static class Program
    {
        private static HostPlatform platform;

        public static int Main(string[] args)
        {
            int platformArg = Array.IndexOf(args, "--platform");
            platform = HostPlatform.Install(platformArg >= 0 && platformArg + 1 < args.Length ? args[platformArg + 1] : Device.WPF);
            var app = new App();
            app.SendStart();
            Console.Write(PageText(app.MainPage));
            bool ended = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var typed = line.Trim();
                    platform.BeginInvokeOnMainThread(() => ended |= Handle(app, typed));
                }
                platform.BeginInvokeOnMainThread(() => ended |= Handle(app, "quit"));
            }) { IsBackground = true };
            reader.Start();
            platform.RunUntil(() => ended || platform.QuitRequested, Timeout.InfiniteTimeSpan);
            return 0;
        }

        /// <summary>Handles one input line; says whether the program ends.</summary>
        private static bool Handle(App app, string line)
        {
            if (line == "quit")
            {
                app.SendSleep();
                // A run broken by the sleep removes its test file before the program ends.
                platform.RunUntil(() => !ViewModelContainer.DriveTestViewModel.TestStarted, TimeSpan.FromSeconds(60));
                return true;
            }
            if (line.StartsWith("tap ", StringComparison.Ordinal))
                Tap(app.MainPage, line.Substring(4));
            else if (line.Length > 0 && !KeyPress.HandleKey(line))
                Console.WriteLine("(no element for the key " + line + ")");
            Console.Write(PageText(app.MainPage));
            return false;
        }

        /// <summary>Each visible Label's text on a line, in tree order.</summary>
        public static string PageText(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return "";
            if (element is Label label)
            {
                var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                return string.IsNullOrEmpty(text) ? "" : text + Environment.NewLine;
            }
            return string.Concat(((IElementController)element).LogicalChildren.Select(PageText));
        }

        /// <summary>
        /// Taps the first visible label whose text contains the given text: the nearest of it and
        /// its ancestors that has tap gesture recognizers gets the tap, as a touch would.
        /// </summary>
        public static bool Tap(Element element, string text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return false;
            if (element is Label && PageText(element).Contains(text))
            {
                var target = element;
                while (target != null && !(target is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                    target = target.Parent;
                if (target != null)
                    KeyPress.Tap((View)target);
                return true;
            }
            return ((IElementController)element).LogicalChildren.Any(child => Tap(child, text));
        }
    }
}
