/*
 * Tests key handling and custom controls inside a live Xamarin.Forms application. KeyPress links a
 * bracketed letter in an element's command text to that element. When an element has a click
 * control, activating the element taps that control instead. The tests check which element a key
 * reaches as visibility and enabled state change, that RollingSelector cycles and writes its key
 * back through a binding, and that TestResultsNarrow keeps its grid rows in step with its
 * collection. A last test checks that session taps and sharing go through the page and the
 * console.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Evrimex.CPDT.UICore;
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class ControlTests : AppTestBase
    {
        [Fact]
        public void KeyActivatesTheLastShownEnabledElementByCommandOrClickControl()
        {
            // Counts runs of the link's command. Each tap or key that reaches the link adds one.
            int runs = 0;
            var link = new ExtendedLabel { CommandText = "[K] link", Command = new Command(() => runs++) };
            var selector = new RollingSelector { Items = new[] { new KeyValue { Key = "a" }, new KeyValue { Key = "b" } }, SelectedItemKey = "a" };
            var option = new ExtendedLabel { IsVisible = false };
            // The option is hidden at first and carries the same [K] hotkey. Its click control
            // sends its activation on to the selector.
            KeyPress.SetCommandText(option, "[K]ey option");
            KeyPress.SetClickControl(option, selector);
            new Application().MainPage = new ContentPage { Content = new StackLayout { Children = { link, option, selector } } };

            // The bracketed hotkey becomes a span of its own at the start of the formatted text.
            Assert.Equal("[K]", link.FormattedText.Spans[0].Text);
            KeyPress.Tap(link);
            // One tap plus one key makes two runs, and the lowercase k still matches [K].
            Assert.True(KeyPress.HandleKey("k"));
            Assert.Equal(2, runs);
            option.IsVisible = true;
            option.IsEnabled = false;
            // The option is visible but disabled, so it is skipped and K falls back to the link
            // for a third run.
            Assert.True(KeyPress.HandleKey("K"));
            Assert.Equal(3, runs);
            option.IsEnabled = true;
            // The option is now the last shown enabled match. The key taps the selector, moving it
            // from a to b, and the link does not run.
            Assert.True(KeyPress.HandleKey("K"));
            Assert.Equal(3, runs);
            Assert.Equal("b", selector.SelectedItemKey);
            link.IsEnabled = false;
            KeyPress.Tap(link);
            Assert.Equal(3, runs);
            // No element carries [X], so the key is reported as not handled.
            Assert.False(KeyPress.HandleKey("x"));
        }

        [Fact]
        public void RollingSelectorWrapsAndWritesTheKeyBack()
        {
            var options = new OptionsViewModel { FileSizeGb = "8" };
            var selector = new RollingSelector
            {
                Items = new[] { "4", "8", "16" }.Select(k => new KeyValue { Key = k, Value = k + " GB" }).ToArray(),
                BindingContext = options,
            };
            selector.SetBinding(RollingSelector.SelectedItemKeyProperty, nameof(OptionsViewModel.FileSizeGb));

            // With FileSizeGb at 8, the selector starts on the middle item and shows that item's
            // Value.
            Assert.Equal("8 GB", selector.Text);
            KeyPress.Tap(selector);
            Assert.Equal("16", options.FileSizeGb);
            // From the last item, 16, a tap wraps round to the first item, 4.
            KeyPress.Tap(selector);
            Assert.Equal("4", options.FileSizeGb);
            Assert.Equal("4 GB", selector.Text);
        }

        [Fact]
        public void ResultRowsAndFooterFollowTheCollection()
        {
            StartApp();
            var rows = new ObservableCollection<TestResultRow>();
            var view = new TestResultsNarrow { ItemsSource = rows };

            // An empty collection leaves only the footer row.
            Assert.Single(view.RowDefinitions);
            rows.Add(new TestResultRow { Result = new Evrimex.StorageSpeedMeter.TestResult { TestName = "SeqWrite", BlockSizeBytes = 4 << 20 } });
            Assert.Equal(2, view.RowDefinitions.Count);
            Assert.Equal(new GridLength(36), view.RowDefinitions[0].Height);
            var title = (Label)view.Children.First(c => Grid.GetRow(c) == 0);
            // 4 << 20 bytes is 4194304, which the title shows as [4MB] after the test name.
            Assert.Equal("Sequential write [4MB]", string.Concat(title.FormattedText.Spans.Select(s => s.Text)));
            Assert.All(view.Children.Where(c => Grid.GetRow(c) == 1), c => Assert.Same(DriveTest, c.BindingContext));
            // The same row added six more times gives seven results but only six row definitions.
            // So at most five result rows sit above the footer, and hiding the footer leaves five.
            for (int i = 0; i < 6; i++)
                rows.Add(rows[0]);
            Assert.Equal(6, view.RowDefinitions.Count);
            view.IsFooterVisible = false;
            Assert.Equal(5, view.RowDefinitions.Count);

            // The footer's status message takes its natural height on iOS too.
            Platform = Evrimex.CPDT.Host.HostPlatform.Install(Device.iOS);
            // The view is built after the platform switch so that it reads the iOS settings. -1 is
            // the Forms default for an unset height.
            var status = new TestResultsNarrow().Children.OfType<Label>().First(l => l.Text == ViewModelContainer.L11n.PreparingFile);
            Assert.Equal(-1, status.HeightRequest);
        }

        [Fact]
        public void SessionsOpenOneAtATimeAndShareTheirCsv()
        {
            var page = StartApp().MainPage;
            var sessions = ViewModelContainer.TestSessionsViewModel.TestSessions;
            sessions.Add(new TestSession { Drive = "/first", CsvFileName = "/data/first.csv" });
            sessions.Add(new TestSession { Drive = "/second" });
            var output = new System.IO.StringWriter();
            System.Console.SetOut(output);

            // The h key must be handled on the started page. The taps below then find sessions by
            // their drive text.
            Assert.True(KeyPress.HandleKey("h"));
            Assert.True(Evrimex.CPDT.Host.Program.Tap(page, "/first"));
            Assert.True(sessions[0].Selected);
            Assert.Contains("GB, Write buffering: off", Evrimex.CPDT.Host.Program.PageText(page));
            // Selecting the second session clears the first, so only one session is open at a
            // time.
            Assert.True(Evrimex.CPDT.Host.Program.Tap(page, "/second"));
            Assert.True(sessions[1].Selected);
            Assert.False(sessions[0].Selected);
            // Only the first session has a CSV file name, so the share line lists just that file.
            Assert.True(Evrimex.CPDT.Host.Program.Tap(page, ViewModelContainer.L11n.Share));
            Assert.Equal("share /data/first.csv", output.ToString().Trim());
        }
    }
}
