/*
 * Paints graph controls through SkiaSharp and checks them by reading pixels back. Watch hooks
 * PaintSurface, keeps a bitmap of the latest paint and lays the graph out. Top finds the first
 * mostly opaque row in a column, or returns the height when the column is empty. The tests cover
 * the histogram's mode and cache sharing by CacheId, ClipMax against a spike, and TotalPoints with
 * repaints caused by Trigger.
 */
using System;
using System.Linq;
using Evrimex.CPDT.Host;
using Evrimex.CPDT.UICore.Controls;
using Evrimex.StorageSpeedMeter;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class GraphTests
    {
        private const int W = 100;
        private const int H = 40;

        public GraphTests()
        {
            HostPlatform.Install();
        }

        [Fact]
        public void HistogramReportsModeThroughBindingAndRowsDrawCachedBins()
        {
            object id = new object();
            Footer footer = new Footer();
            HistogramGraph running = new HistogramGraph { BinsNumber = 4, CacheId = id, BindingContext = footer };
            // OneWayToSource pushes the graph's ModeH into the footer object.
            running.SetBinding(HistogramGraph.ModeHProperty, new Binding("ModeH", BindingMode.OneWayToSource));
            running.Results = Result(0, 30, 60, 60, 60, 70, 100, 90);

            // Bins of 25 MB/s hold 1, 1, 4 and 2 samples: the mode is the third bin's centre.
            Assert.Equal(62.5, footer.ModeH);
            // 4 of the 8 samples fall in the mode bin, which gives 50.
            Assert.Equal(50, running.ModeHPercent);
            Func<SKBitmap> row = Watch(new HistogramGraph { BinsNumber = 4, UseCachedResults = true, CacheId = id }, 40, 20);
            // On a 40 by 20 canvas the four bins are 10 px wide, centred at 5, 15, 25 and 35.
            // Counts 1, 1, 4 and 2 are scaled so the tallest fills 20 px, giving 5, 5, 20 and 10.
            Assert.Equal(new[] { 5, 5, 20, 10 }, new[] { 5, 15, 25, 35 }.Select(x => 20 - Top(row(), x)));
            // A new CacheId has no cached bins, so column 25 stays empty.
            Func<SKBitmap> other = Watch(new HistogramGraph { UseCachedResults = true, CacheId = new object() }, 40, 20);
            Assert.Equal(20, Top(other(), 25));
        }

        [Fact]
        public void ClipMaxKeepsASpikeFromFlatteningTheLine()
        {
            double[] values = Enumerable.Repeat(10d, 20).ToArray();
            values[10] = 1000;
            // Column 20 lies away from the spike at point 10. With clipping, the flat value sits
            // near the top. Without it, the 1000 scale squeezes the value toward the bottom.
            int clipped = Top(Watch(new TimeSeriesGraph { ClipMax = true, Results = Result(values) })(), 20);
            int unclipped = Top(Watch(new TimeSeriesGraph { Results = Result(values) })(), 20);
            Assert.True(clipped < H / 4, "clipped line at row " + clipped);
            Assert.True(unclipped > H * 3 / 4 && unclipped < H, "unclipped line at row " + unclipped);
        }

        [Fact]
        public void TotalPointsReservesTheWidthAndTriggerRedrawsNewPoints()
        {
            TestResult result = Result(Enumerable.Repeat(10d, 10).ToArray());
            TimeSeriesGraph graph = new TimeSeriesGraph { TotalPoints = 40, Results = result };
            Func<SKBitmap> painted = Watch(graph);
            // Ten of 40 points reach a quarter of the 100 px width, so column 10 is painted and
            // column 60 is not.
            Assert.True(Top(painted(), 10) < H);
            Assert.Equal(H, Top(painted(), 60));

            // 30 of 40 points reach three quarters of the width.
            result.Throughputs = Enumerable.Repeat(10d, 30).ToArray();
            // Setting Trigger makes the graph repaint after Throughputs was replaced on the same
            // result.
            graph.Trigger = 75d;
            Assert.True(Top(painted(), 60) < H);
            Assert.Equal(H, Top(painted(), 90));
        }

        private static TestResult Result(params double[] throughputs)
        {
            return new TestResult { Throughputs = throughputs };
        }

        /// <summary>Lays the graph out (so the stub paints) and returns its last painted surface.</summary>
        private static Func<SKBitmap> Watch(Graph graph, int width = W, int height = H)
        {
            SKBitmap last = null;
            graph.PaintSurface += (sender, e) =>
            {
                using (SKImage image = e.Surface.Snapshot())
                {
                    last = SKBitmap.FromImage(image);
                }
            };
            graph.Layout(new Rectangle(0, 0, width, height));
            return () => last;
        }

        /// <summary>The topmost row of column x painted more than half opaque, or the height.</summary>
        private static int Top(SKBitmap bitmap, int x)
        {
            int y = 0;
            // Pixels under half alpha count as background.
            while (y < bitmap.Height && bitmap.GetPixel(x, y).Alpha < 128)
            {
                y++;
            }
            return y;
        }

        private sealed class Footer
        {
            public double ModeH { get; set; }
        }
    }
}
