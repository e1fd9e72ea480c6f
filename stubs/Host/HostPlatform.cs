// Stand-in for the Xamarin.Forms platform head (WPF or Android) that loads App: the services that
// Xamarin.Forms asks of a head, run on one main loop, and no more.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evrimex.CPDT.UICore;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Evrimex.CPDT.Host
{
    public class HostPlatform : IPlatformServices
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly HashSet<Timer> timers = new HashSet<Timer>();
        private readonly Thread mainThread = Thread.CurrentThread;

        private HostPlatform(string runtimePlatform)
        {
            RuntimePlatform = runtimePlatform;
        }

        /// <summary>True once the app has asked to quit (Application.Quit).</summary>
        public bool QuitRequested { get; private set; }

        /// <summary>
        /// Installs a new head on the calling thread, which becomes the main loop's thread:
        /// Device.PlatformServices, the system resources and the share sheet.
        /// </summary>
        public static HostPlatform Install(string runtimePlatform = Device.WPF)
        {
            var platform = new HostPlatform(runtimePlatform);
            Device.PlatformServices = platform;
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            TestSessions.ShareHandler = (sender, e) =>
            {
                var session = sender as TestSession ?? (sender as BindableObject)?.BindingContext as TestSession;
                Console.WriteLine("share " + session?.CsvFileName);
            };
            return platform;
        }

        /// <summary>Runs the main loop on the calling thread until condition holds or timeout passes; says whether it holds.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                // A negative timeout (Timeout.InfiniteTimeSpan) waits for ever.
                if (timeout >= TimeSpan.Zero && clock.Elapsed > timeout)
                    return false;
                if (queue.TryTake(out var action, 50))
                    action();
            }
            return true;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public string RuntimePlatform { get; }

        /// <summary>
        /// Always Dark in this stub; a real Xamarin.Forms head reports the operating system's
        /// current theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

        /// <summary>
        /// Only sets QuitRequested for the main loop to see, where a real head ends the
        /// application.
        /// </summary>
        public void QuitApplication() => QuitRequested = true;

        public Ticker CreateTicker() => new LoopTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        /// <summary>
        /// Fixed sizes that ignore the element type and useOldSizes, while real heads take them
        /// from the platform.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no network in this head");

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage in this head");

        // Nothing is laid out or measured: this head stands in for the renderer too.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        private class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, so no system styles reach the app, unlike a real head.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class LoopTicker : Ticker
        {
            private readonly HostPlatform platform;
            private Timer timer;

            public LoopTicker(HostPlatform platform)
            {
                this.platform = platform;
            }

            protected override void EnableTimer() => timer = new Timer(_ => platform.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}
