/*
 * Builds one result row in code. A GridItem holds the bullet, the localized test name with its
 * block size, a not-enough-memory notice, the average throughput with its time, a time series
 * graph and a histogram in the same column, and a transparent strip of min, mode and max. Row
 * values bind to the item's BindingContext, while captions bind to the L11n object read once at
 * the start. Every style, color and converter comes from FindResource, which searches the elements
 * in parentValues before the application's resources, and each lookup happens once, when the row
 * is built.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;

namespace Evrimex.CPDT.UICore
{
    public partial class TestResults : TestResultsBase
    {
        private sealed partial class ResultItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Read once, so every caption binding in this row keeps this instance even if
                // ViewModelContainer.L11n is replaced later.
                L11n l11n = ViewModelContainer.L11n;

                // Children are placed by Grid.ColumnProperty alone: the bullet in column 0, the
                // name in 1, the notice and the average in 2, and both graphs and the min/max
                // strip in 3. The notice also spans into column 3.
                GridItem item = new GridItem();

                Label bulletLabel = new Label();
                // Example: a BulletPoint of 3 shows "3.".
                bulletLabel.SetBinding(Label.TextProperty, new Binding("BulletPoint", stringFormat: "{0}."));
                bulletLabel.VerticalOptions = LayoutOptions.StartAndExpand;
                item.Children.Add(bulletLabel);

                Label nameLabel = new Label();
                nameLabel.SetValue(Grid.ColumnProperty, 1);
                nameLabel.VerticalOptions = LayoutOptions.Start;
                FormattedString nameText = new FormattedString();

                Span testNameSpan = new Span();
                // Converters and styles are cast from FindResource. A key found nowhere gives
                // null, which leaves the binding with no converter or the span with no style
                // rather than failing.
                testNameSpan.SetBinding(Span.TextProperty, new Binding("Result.TestName", converter: (IValueConverter)FindResource("KeyToL11n")));
                testNameSpan.Style = (Style)FindResource("SpanStyle");
                nameText.Spans.Add(testNameSpan);

                Span openBracketSpan = new Span();
                // Starts the grey second line of the name. With a BlockSizeBytes of 4096, the
                // spans give "\n(", then the Block caption, then " 4" and "KB)", so the number and
                // the unit meet without a space.
                openBracketSpan.SetValue(Span.TextProperty, "\n(");
                openBracketSpan.Style = (Style)FindResource("GrayedSpan");
                nameText.Spans.Add(openBracketSpan);

                Span blockSpan = new Span();
                blockSpan.SetBinding(Span.TextProperty, new Binding("Block", source: l11n));
                blockSpan.Style = (Style)FindResource("GrayedSpan");
                nameText.Spans.Add(blockSpan);

                Span blockSizeSpan = new Span();
                // BytesToAutoShort and BytesToAutoUnit both scale with UnitScale.Bytes, so the
                // number and its unit always agree.
                blockSizeSpan.SetBinding(Span.TextProperty, new Binding("Result.BlockSizeBytes", converter: (IValueConverter)FindResource("BytesToAutoShort"), stringFormat: " {0}"));
                blockSizeSpan.Style = (Style)FindResource("GrayedSpan");
                nameText.Spans.Add(blockSizeSpan);

                Span blockUnitSpan = new Span();
                blockUnitSpan.SetBinding(Span.TextProperty, new Binding("Result.BlockSizeBytes", converter: (IValueConverter)FindResource("BytesToAutoUnit"), stringFormat: "{0})"));
                blockUnitSpan.Style = (Style)FindResource("GrayedSpan");
                nameText.Spans.Add(blockUnitSpan);

                nameLabel.SetValue(Label.FormattedTextProperty, nameText);
                item.Children.Add(nameLabel);

                Label notEnoughMemoryLabel = new Label();
                // Spans columns 2 and 3, the same cells as the average label and the graphs. Which
                // of them is seen depends on the row's NotEnoughMemory, ShowAvg, ShowTimeSeries
                // and ShowHistogram bindings.
                notEnoughMemoryLabel.SetValue(Grid.ColumnProperty, 2);
                notEnoughMemoryLabel.SetValue(Grid.ColumnSpanProperty, 2);
                notEnoughMemoryLabel.SetBinding(Label.TextProperty, new Binding("TestNotEnoughMemory", source: l11n));
                notEnoughMemoryLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                notEnoughMemoryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotEnoughMemory"));
                notEnoughMemoryLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Fill);
                notEnoughMemoryLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                item.Children.Add(notEnoughMemoryLabel);

                Label avgLabel = new Label();
                avgLabel.SetValue(Grid.ColumnProperty, 2);
                avgLabel.Style = (Style)FindResource("AccentedLabel");
                avgLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAvg"));
                FormattedString avgText = new FormattedString();

                Span avgSpan = new Span();
                // Example: an AvgThroughput of 1240 MB/s shows "1.21" here and "GB/s" in the
                // accented span after it.
                avgSpan.SetBinding(Span.TextProperty, new Binding("Result.AvgThroughput", converter: (IValueConverter)FindResource("MbPerSecondToAuto")));
                avgText.Spans.Add(avgSpan);

                Span avgUnitSpan = new Span();
                avgUnitSpan.SetBinding(Span.TextProperty, new Binding("Result.AvgThroughput", converter: (IValueConverter)FindResource("MbPerSecondToAutoUnit")));
                avgUnitSpan.Style = (Style)FindResource("AccentedSmallSpan");
                avgText.Spans.Add(avgUnitSpan);

                Span timeSpan = new Span();
                // The time goes on its own grey line under the average.
                timeSpan.SetBinding(Span.TextProperty, new Binding("Time", stringFormat: "\n{0}"));
                timeSpan.Style = (Style)FindResource("GrayedSpan");
                avgText.Spans.Add(timeSpan);

                avgLabel.SetValue(Label.FormattedTextProperty, avgText);
                item.Children.Add(avgLabel);

                TimeSeriesGraph timeSeriesGraph = new TimeSeriesGraph();
                timeSeriesGraph.SetBinding(TimeSeriesGraph.ResultsProperty, new Binding("Result"));
                timeSeriesGraph.SetBinding(TimeSeriesGraph.TriggerProperty, new Binding("Result"));
                timeSeriesGraph.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowTimeSeries"));
                timeSeriesGraph.SetBinding(TimeSeriesGraph.SmoothingProperty, new Binding("SmoothTimeSeries"));
                timeSeriesGraph.SetValue(Grid.ColumnProperty, 3);
                timeSeriesGraph.ClipMax = true;
                // The cast unboxes a value type, so unlike the style lookups, a missing
                // DefaultColor resource throws here instead of giving null. The histogram below
                // needs the same key.
                timeSeriesGraph.Color = (Color)FindResource("DefaultColor");
                // Each graph gets its own margin from GraphMargin, chosen for the running platform
                // when the row is built.
                timeSeriesGraph.SetValue(View.MarginProperty, GraphMargin());
                item.Children.Add(timeSeriesGraph);

                HistogramGraph histogramGraph = new HistogramGraph();
                histogramGraph.SetValue(HistogramGraph.BinsNumberProperty, 21);
                histogramGraph.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHistogram"));
                // The histogram has no Result binding in this row; with UseCachedResults set, only
                // HistogramCacheId ties it to the row's data.
                histogramGraph.UseCachedResults = true;
                histogramGraph.SetBinding(HistogramGraph.CacheIdProperty, new Binding("HistogramCacheId"));
                histogramGraph.SetValue(Grid.ColumnProperty, 3);
                histogramGraph.Color = (Color)FindResource("DefaultColor");
                histogramGraph.SetValue(View.MarginProperty, GraphMargin());
                item.Children.Add(histogramGraph);

                StackLayout minMaxStack = new StackLayout();
                minMaxStack.SetValue(Grid.ColumnProperty, 3);
                // The strip starts at opacity 0 and disabled, while IsVisible still follows
                // ShowMin. When shown, it keeps its layout space in column 3 but draws nothing at
                // this opacity and takes no input while disabled.
                minMaxStack.SetValue(VisualElement.OpacityProperty, 0.0);
                minMaxStack.SetValue(VisualElement.IsEnabledProperty, false);
                minMaxStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMin"));
                minMaxStack.SetValue(View.MarginProperty, new Thickness(8, 0, 0, 0));
                minMaxStack.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                minMaxStack.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                minMaxStack.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);

                Label minLabel = new Label();
                minLabel.Style = (Style)FindResource("SmallLabel");
                minLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                FormattedString minText = new FormattedString();

                Span minValueSpan = new Span();
                // Min, mode and max each read as: the value, a line break, the caption with a
                // comma, then the unit. For a MinAdjusted of 52.3, the spans give "52.3", then
                // "\n" with the caption and ",", then "MB/s".
                minValueSpan.SetBinding(Span.TextProperty, new Binding("MinAdjusted", converter: (IValueConverter)FindResource("MbPerSecondToAuto")));
                minText.Spans.Add(minValueSpan);

                Span minCaptionSpan = new Span();
                minCaptionSpan.SetBinding(Span.TextProperty, new Binding("Min", stringFormat: "\n{0},", source: l11n));
                minText.Spans.Add(minCaptionSpan);

                Span minUnitSpan = new Span();
                minUnitSpan.SetBinding(Span.TextProperty, new Binding("MinAdjusted", converter: (IValueConverter)FindResource("MbPerSecondToAutoUnit")));
                minText.Spans.Add(minUnitSpan);

                minLabel.SetValue(Label.FormattedTextProperty, minText);
                minMaxStack.Children.Add(minLabel);

                Label modeLabel = new Label();
                modeLabel.Style = (Style)FindResource("SmallLabel");
                modeLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                modeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowModeH"));
                FormattedString modeText = new FormattedString();

                Span modeValueSpan = new Span();
                modeValueSpan.SetBinding(Span.TextProperty, new Binding("ModeH", converter: (IValueConverter)FindResource("MbPerSecondToAuto")));
                modeText.Spans.Add(modeValueSpan);

                Span modePercentSpan = new Span();
                // Example: a ModeH of 52.3 and a ModeHPercent of 18 read "52.3÷18%" before the
                // caption line.
                modePercentSpan.SetBinding(Span.TextProperty, new Binding("ModeHPercent", stringFormat: "÷{0}%"));
                modeText.Spans.Add(modePercentSpan);

                Span modeCaptionSpan = new Span();
                // Uses the same path name as the value binding above, but with l11n as the source
                // it reads the caption rather than the row's ModeH.
                modeCaptionSpan.SetBinding(Span.TextProperty, new Binding("ModeH", stringFormat: "\n{0},", source: l11n));
                modeText.Spans.Add(modeCaptionSpan);

                Span modeUnitSpan = new Span();
                modeUnitSpan.SetBinding(Span.TextProperty, new Binding("ModeH", converter: (IValueConverter)FindResource("MbPerSecondToAutoUnit")));
                modeText.Spans.Add(modeUnitSpan);

                modeLabel.SetValue(Label.FormattedTextProperty, modeText);
                minMaxStack.Children.Add(modeLabel);

                Label maxLabel = new Label();
                maxLabel.Style = (Style)FindResource("SmallLabel");
                maxLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                FormattedString maxText = new FormattedString();

                Span maxValueSpan = new Span();
                maxValueSpan.SetBinding(Span.TextProperty, new Binding("MaxAdjusted", converter: (IValueConverter)FindResource("MbPerSecondToAuto")));
                maxText.Spans.Add(maxValueSpan);

                Span maxCaptionSpan = new Span();
                maxCaptionSpan.SetBinding(Span.TextProperty, new Binding("Max", stringFormat: "\n{0},", source: l11n));
                maxText.Spans.Add(maxCaptionSpan);

                Span maxUnitSpan = new Span();
                maxUnitSpan.SetBinding(Span.TextProperty, new Binding("MaxAdjusted", converter: (IValueConverter)FindResource("MbPerSecondToAutoUnit"), stringFormat: "{0}"));
                maxText.Spans.Add(maxUnitSpan);

                maxLabel.SetValue(Label.FormattedTextProperty, maxText);
                minMaxStack.Children.Add(maxLabel);

                item.Children.Add(minMaxStack);

                return item;
            }

            /// <summary>
            /// Searches the elements of parentValues in order and returns the first hit in a
            /// VisualElement's own Resources; entries that are not VisualElements are skipped.
            /// Otherwise it falls back to Application.Current's resources, and returns null when
            /// neither has the key or there is no current application.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                object appValue = null;
                Application.Current?.Resources?.TryGetValue(key, out appValue);
                return appValue;
            }

            private static Thickness GraphMargin()
            {
                // macOS and WPF get a wider right margin than Android and iOS. The implicit
                // conversion to Thickness on return picks the entry for the platform that is
                // running.
                OnPlatform<Thickness> margin = new OnPlatform<Thickness>();
                margin.Platforms.Add(new On
                {
                    Platform = new List<string>(2) { "macOS", "WPF" },
                    Value = new Thickness(8, 2, 24, 2)
                });
                margin.Platforms.Add(new On
                {
                    Platform = new List<string>(2) { "Android", "iOS" },
                    Value = new Thickness(4, 3, 4, 4)
                });
                return margin;
            }
        }
    }
}
