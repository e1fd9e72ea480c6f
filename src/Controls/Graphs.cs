/*
 * Draws test throughputs with SkiaSharp, either as a line over time or as a histogram. Changing
 * Results or Trigger (or, for the histogram, its bin and cache settings) calls Compute with a
 * snapshot of the throughputs and then invalidates the surface, while display-only settings just
 * invalidate it. OnPaintSurface clears the canvas, builds a paint in Color and passes it to the
 * subclass's Draw, after which the base class raises PaintSurface. Histograms keep their bins in a
 * static dictionary shared by every instance, so one graph can draw bins that another computed
 * under the same CacheId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrimex.StorageSpeedMeter;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>Base of the graphs: draws in Color first, then raises PaintSurface.</summary>
    public abstract class Graph : SKCanvasView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(Color), typeof(Graph), Color.Black, propertyChanged: Redraw);

        public static readonly BindableProperty ResultsProperty = BindableProperty.Create(
            nameof(Results), typeof(TestResult), typeof(Graph), null, propertyChanged: Recompute);

        /// <summary>
        /// Its value is never read. Setting a new value reruns Compute, which lets a caller refresh
        /// the graph while the same TestResult keeps growing, because assigning the same Results
        /// again does not raise its property-changed callback.
        /// </summary>
        public static readonly BindableProperty TriggerProperty = BindableProperty.Create(
            nameof(Trigger), typeof(object), typeof(Graph), null, propertyChanged: Recompute);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public TestResult Results
        {
            get { return (TestResult)GetValue(ResultsProperty); }
            set { SetValue(ResultsProperty, value); }
        }

        public object Trigger
        {
            get { return GetValue(TriggerProperty); }
            set { SetValue(TriggerProperty, value); }
        }

        /// <summary>
        /// Used for settings that only change how the computed data looks.
        /// </summary>
        protected static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((Graph)bindable).InvalidateSurface();
        }

        protected static void Recompute(BindableObject bindable, object oldValue, object newValue)
        {
            Graph graph = (Graph)bindable;
            // The Throughputs getter returns a copy, so the subclass keeps a fixed snapshot. With
            // no result, it gets an empty array.
            graph.Compute(graph.Results?.Throughputs ?? new double[0]);
            graph.InvalidateSurface();
        }

        /// <summary>Takes a snapshot of the throughputs (MB/s per block, in order).</summary>
        protected abstract void Compute(double[] throughputs);

        protected abstract void Draw(SKCanvas canvas, SKImageInfo info, SKPaint paint);

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            // A Color that was never set falls back to black.
            Color c = Color.IsDefault ? Color.Black : Color;
            SKCanvas canvas = e.Surface.Canvas;
            // Clears to transparent so that nothing from the previous frame stays under the new
            // drawing.
            canvas.Clear(SKColors.Transparent);
            // Xamarin.Forms.Color keeps each channel within 0..1.
            using (SKPaint paint = new SKPaint { Color = new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255)), IsAntialias = true })
            {
                Draw(canvas, e.Info, paint);
            }
            // Raised after Draw, so PaintSurface subscribers paint on top of the graph.
            base.OnPaintSurface(e);
        }
    }

    /// <summary>
    /// The throughputs as a line on an x axis of max(TotalPoints, count) points; with ClipMax the
    /// y scale tops out at the 95th percentile, so a spike doesn't flatten the line.
    /// </summary>
    public class TimeSeriesGraph : Graph
    {
        public static readonly BindableProperty SmoothingProperty = BindableProperty.Create(
            nameof(Smoothing), typeof(bool), typeof(TimeSeriesGraph), false, propertyChanged: Redraw);

        public static readonly BindableProperty TotalPointsProperty = BindableProperty.Create(
            nameof(TotalPoints), typeof(long), typeof(TimeSeriesGraph), 0L, propertyChanged: Redraw);

        public static readonly BindableProperty ClipMaxProperty = BindableProperty.Create(
            nameof(ClipMax), typeof(bool), typeof(TimeSeriesGraph), false, propertyChanged: Redraw);

        private double[] points = new double[0];

        public bool Smoothing
        {
            get { return (bool)GetValue(SmoothingProperty); }
            set { SetValue(SmoothingProperty, value); }
        }

        public long TotalPoints
        {
            get { return (long)GetValue(TotalPointsProperty); }
            set { SetValue(TotalPointsProperty, value); }
        }

        public bool ClipMax
        {
            get { return (bool)GetValue(ClipMaxProperty); }
            set { SetValue(ClipMaxProperty, value); }
        }

        protected override void Compute(double[] throughputs)
        {
            // Keeps the snapshot as is; smoothing and scaling wait until Draw, so the Redraw-only
            // settings need no recompute.
            points = throughputs;
        }

        protected override void Draw(SKCanvas canvas, SKImageInfo info, SKPaint paint)
        {
            double[] values = Smoothing ? MovingAverage(points) : points;
            if (values.Length == 0)
            {
                return;
            }
            double[] sorted = values.OrderBy(v => v).ToArray();
            // With ClipMax, for 100 values the index is ceil(95) − 1 = 94, the 95th smallest
            // value; a single value gives index 0. Without it, the largest value is used.
            double top = ClipMax ? sorted[Math.Max(0, (int)Math.Ceiling(0.95 * sorted.Length) - 1)] : sorted[sorted.Length - 1];
            // Guards against division by zero when every value is 0 or the top value is negative.
            top = top > 0 ? top : 1;
            // TotalPoints reserves the x positions of the whole test, so a running test fills the
            // width from the left. For example, 64 of 256 points on an 801-pixel width gives a
            // step of 800 / 255 ≈ 3.14, and the line ends near x = 198.
            long slots = Math.Max(TotalPoints, values.Length);
            float stepX = slots > 1 ? (info.Width - 1f) / (slots - 1) : 0f;
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 1.5f;
            SKPoint[] line = new SKPoint[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Clamped, so values above the clipped top are drawn on the top edge.
                double share = Math.Max(0d, Math.Min(1d, values[i] / top));
                // Larger values sit higher, because y grows downward. The 0.5 puts the line on
                // pixel centres.
                line[i] = new SKPoint(i * stepX, (float)((info.Height - 1) * (1d - share)) + 0.5f);
            }
            // Polygon mode joins each point to the next, drawing a connected line.
            canvas.DrawPoints(SKPointMode.Polygon, line, paint);
        }

        /// <summary>The trailing mean over a twentieth of the points (3 at least).</summary>
        private static double[] MovingAverage(double[] values)
        {
            // For example, 100 values give a window of max(3, 5) = 5, and 40 values give 3.
            int window = Math.Max(3, values.Length / 20);
            double[] result = new double[values.Length];
            double sum = 0;
            for (int i = 0; i < values.Length; i++)
            {
                // A running sum: each new value is added, and the value that leaves the window is
                // taken away.
                sum += values[i] - (i >= window ? values[i - window] : 0);
                // The first points average over fewer values, only as many as they have.
                result[i] = sum / Math.Min(i + 1, window);
            }
            return result;
        }
    }

    /// <summary>
    /// BinsNumber equal bins between min and max as bars; sets ModeH (MB/s at the fullest bin's
    /// centre) and ModeHPercent, and caches the bins under CacheId for UseCachedResults.
    /// </summary>
    public class HistogramGraph : Graph
    {
        public static readonly BindableProperty BinsNumberProperty = BindableProperty.Create(
            nameof(BinsNumber), typeof(int), typeof(HistogramGraph), 21, propertyChanged: Recompute);

        public static readonly BindableProperty CacheIdProperty = BindableProperty.Create(
            nameof(CacheId), typeof(object), typeof(HistogramGraph), null, propertyChanged: Recompute);

        public static readonly BindableProperty UseCachedResultsProperty = BindableProperty.Create(
            nameof(UseCachedResults), typeof(bool), typeof(HistogramGraph), false, propertyChanged: Recompute);

        public static readonly BindableProperty ModeHProperty = BindableProperty.Create(
            nameof(ModeH), typeof(double), typeof(HistogramGraph), 0d);

        public static readonly BindableProperty ModeHPercentProperty = BindableProperty.Create(
            nameof(ModeHPercent), typeof(double), typeof(HistogramGraph), 0d);

        /// <summary>
        /// Static and locked, because every histogram instance reads and writes it.
        /// </summary>
        private static readonly Dictionary<object, int[]> Cache = new Dictionary<object, int[]>();

        private int[] bins;

        public int BinsNumber
        {
            get { return (int)GetValue(BinsNumberProperty); }
            set { SetValue(BinsNumberProperty, value); }
        }

        public object CacheId
        {
            get { return GetValue(CacheIdProperty); }
            set { SetValue(CacheIdProperty, value); }
        }

        public bool UseCachedResults
        {
            get { return (bool)GetValue(UseCachedResultsProperty); }
            set { SetValue(UseCachedResultsProperty, value); }
        }

        public double ModeH
        {
            get { return (double)GetValue(ModeHProperty); }
            set { SetValue(ModeHProperty, value); }
        }

        public double ModeHPercent
        {
            get { return (double)GetValue(ModeHPercentProperty); }
            set { SetValue(ModeHPercentProperty, value); }
        }

        protected override void Compute(double[] throughputs)
        {
            // In cached mode, or with no data, there are no own bins, and ModeH and ModeHPercent
            // keep their last values.
            if (UseCachedResults || throughputs.Length == 0)
            {
                bins = null;
                return;
            }
            double min = throughputs.Min();
            // A BinsNumber of 0 or less is treated as one bin.
            int count = Math.Max(1, BinsNumber);
            // The width is 0 when all values are equal; every value then goes to bin 0, and ModeH
            // becomes that value.
            double width = (throughputs.Max() - min) / count;
            int[] result = new int[count];
            foreach (double value in throughputs)
            {
                // For example, with min 100, max 200 and 21 bins, the width is about 4.76. The
                // value 200 gives index 21, which is clamped to the last bin, 20.
                result[width > 0 ? Math.Min(count - 1, (int)((value - min) / width)) : 0]++;
            }
            // On a tie, the first fullest bin, the one with the lowest values, is taken as the
            // mode.
            int mode = Array.IndexOf(result, result.Max());
            bins = result;
            // The centre of the mode bin. For example, with min 100, width 5 and bin 2, ModeH is
            // 100 + 2.5 × 5 = 112.5 MB/s.
            ModeH = min + (mode + 0.5) * width;
            // The share of all values that fall in the mode bin, rounded to a whole percent.
            ModeHPercent = Math.Round(100d * result[mode] / throughputs.Length);
            if (CacheId != null)
            {
                lock (Cache)
                {
                    Cache[CacheId] = result;
                }
            }
        }

        protected override void Draw(SKCanvas canvas, SKImageInfo info, SKPaint paint)
        {
            int[] shown = bins;
            // In cached mode, a graph draws whatever another graph with the same CacheId last
            // stored, and nothing when that key has no entry.
            if (UseCachedResults)
            {
                shown = null;
                lock (Cache)
                {
                    if (CacheId != null)
                    {
                        Cache.TryGetValue(CacheId, out shown);
                    }
                }
            }
            if (shown == null)
            {
                return;
            }
            // At least 1, so bins that are all zero don't cause a division by zero.
            float tallest = Math.Max(1, shown.Max());
            float barWidth = (float)info.Width / shown.Length;
            // Leaves a one-pixel gap between bars only when they are wider than 4 pixels.
            float gap = barWidth > 4 ? 1 : 0;
            paint.Style = SKPaintStyle.Fill;
            for (int i = 0; i < shown.Length; i++)
            {
                // The fullest bin reaches the top edge, and the others scale to it in proportion.
                float top = info.Height * (1f - shown[i] / tallest);
                canvas.DrawRect(new SKRect(i * barWidth, top, (i + 1) * barWidth - gap, info.Height), paint);
            }
        }
    }
}
