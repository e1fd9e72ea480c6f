/*
 * Builds the visual tree for one row of a narrow test-results list in code and returns it as a
 * data template's content. LoadDataTemplate creates a GridItem and fills it with a title, a
 * not-enough-memory message, a throughput badge, a time-series graph, a histogram and a
 * min/mode/max stats panel, each bound to the row's binding context. StatLabel and GraphMargin
 * build the repeated pieces. Converters, styles and the graph color come from FindResource, which
 * searches parentValues before application resources, so those keys must exist when the template
 * loads.
 */
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrimex.CPDT.UICore
{
    public partial class TestResultsNarrow : Evrimex.CPDT.UICore.TestResultsBase
    {
        private sealed partial class ResultItemTemplate
        {
            /// <summary>
            /// Each call builds a fresh set of controls and bindings and keeps no state, so every
            /// row gets its own tree.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var item = new GridItem();

                // The title joins three spans into one wrapped label: the localized test name, the
                // block size number and its unit. The " [{0}" and "{0}]" formats split the
                // brackets between the last two spans, so converter outputs "4" and "MB" give
                // "TestName [4MB]".
                var titleText = new FormattedString();
                var testNameSpan = new Span();
                testNameSpan.SetBinding(Span.TextProperty, new Binding("Result.TestName", converter: (IValueConverter)FindResource("KeyToL11n")));
                titleText.Spans.Add(testNameSpan);
                var blockSizeSpan = new Span();
                blockSizeSpan.SetBinding(Span.TextProperty, new Binding("Result.BlockSizeBytes", converter: (IValueConverter)FindResource("BytesToAutoShort"), stringFormat: " [{0}"));
                titleText.Spans.Add(blockSizeSpan);
                var blockSizeUnitSpan = new Span();
                blockSizeUnitSpan.SetBinding(Span.TextProperty, new Binding("Result.BlockSizeBytes", converter: (IValueConverter)FindResource("BytesToAutoUnit"), stringFormat: "{0}]"));
                titleText.Spans.Add(blockSizeUnitSpan);
                var titleLabel = new Label();
                titleLabel.LineBreakMode = LineBreakMode.WordWrap;
                titleLabel.FormattedText = titleText;
                item.Children.Add(titleLabel);

                // This message and the throughput badge both key off NotEnoughMemory, one directly
                // and the other through BoolNot, and both sit in column 1. The message also spans
                // column 2, and its text comes from ViewModelContainer.L11n rather than the row.
                var notEnoughMemoryLabel = new Label();
                Grid.SetColumn(notEnoughMemoryLabel, 1);
                Grid.SetColumnSpan(notEnoughMemoryLabel, 2);
                notEnoughMemoryLabel.SetBinding(Label.TextProperty, new Binding("TestNotEnoughMemory", source: ViewModelContainer.L11n));
                notEnoughMemoryLabel.LineBreakMode = LineBreakMode.TailTruncation;
                notEnoughMemoryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotEnoughMemory"));
                notEnoughMemoryLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                item.Children.Add(notEnoughMemoryLabel);

                var throughputLabel = new Label();
                Grid.SetColumn(throughputLabel, 1);
                throughputLabel.Style = (Style)FindResource("AccentedLabel");
                throughputLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotEnoughMemory", converter: (IValueConverter)FindResource("BoolNot")));
                throughputLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                throughputLabel.BackgroundColor = Color.Blue;
                throughputLabel.TextColor = Color.White;
                var throughputText = new FormattedString();
                var throughputSpan = new Span();
                throughputSpan.SetBinding(Span.TextProperty, new Binding("Result.AvgThroughput", converter: (IValueConverter)FindResource("MbPerSecondToAuto")));
                throughputText.Spans.Add(throughputSpan);
                var throughputUnitSpan = new Span();
                // The "\n{0}" format puts the unit on its own line below the number inside the
                // badge.
                throughputUnitSpan.SetBinding(Span.TextProperty, new Binding("Result.AvgThroughput", converter: (IValueConverter)FindResource("MbPerSecondToAutoUnit"), stringFormat: "\n{0}"));
                throughputUnitSpan.Style = (Style)FindResource("AccentedItalicSpan");
                throughputText.Spans.Add(throughputUnitSpan);
                throughputLabel.FormattedText = throughputText;
                // OnPlatform resolves by platform name when it is assigned to WidthRequest: 60 on
                // macOS and WPF, 55 on Android and iOS. Any other platform gets the unset
                // OnPlatform default.
                var throughputWidth = new OnPlatform<double>();
                throughputWidth.Platforms.Add(new On { Platform = new List<string> { "macOS", "WPF" }, Value = 60d });
                throughputWidth.Platforms.Add(new On { Platform = new List<string> { "Android", "iOS" }, Value = 55d });
                throughputLabel.WidthRequest = throughputWidth;
                item.Children.Add(throughputLabel);

                var timeSeries = new TimeSeriesGraph();
                timeSeries.VerticalOptions = LayoutOptions.CenterAndExpand;
                // Results is read once when the context is set, while Trigger follows later change
                // notifications on the same Result path.
                timeSeries.SetBinding(TimeSeriesGraph.ResultsProperty, new Binding("Result", BindingMode.OneTime));
                timeSeries.SetBinding(TimeSeriesGraph.TriggerProperty, new Binding("Result"));
                timeSeries.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowTimeSeries"));
                timeSeries.SetBinding(TimeSeriesGraph.SmoothingProperty, new Binding("SmoothTimeSeries"));
                timeSeries.ClipMax = true;
                timeSeries.Color = (Color)FindResource("DefaultColor");
                // The time series, the histogram and the stats panel all occupy column 2 and
                // overlap there. Which of them appears depends on the ShowTimeSeries,
                // ShowHistogram and ShowMin bindings.
                Grid.SetColumn(timeSeries, 2);
                timeSeries.HeightRequest = 38d;
                timeSeries.Margin = GraphMargin();
                item.Children.Add(timeSeries);

                var histogram = new HistogramGraph();
                histogram.VerticalOptions = LayoutOptions.CenterAndExpand;
                // The histogram uses 12 bins and is never bound to Result. Its data comes from
                // cached results selected by HistogramCacheId.
                histogram.SetValue(HistogramGraph.BinsNumberProperty, 12);
                histogram.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHistogram"));
                histogram.UseCachedResults = true;
                histogram.SetBinding(HistogramGraph.CacheIdProperty, new Binding("HistogramCacheId"));
                histogram.Color = (Color)FindResource("DefaultColor");
                Grid.SetColumn(histogram, 2);
                histogram.HeightRequest = 38d;
                histogram.Margin = GraphMargin();
                item.Children.Add(histogram);

                var statsPanel = new StackLayout();
                Grid.SetColumn(statsPanel, 2);
                // Even when ShowMin makes the panel visible, it stays transparent and disabled as
                // far as this template goes, because opacity is 0 and nothing here raises it.
                statsPanel.Opacity = 0d;
                statsPanel.IsEnabled = false;
                statsPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMin"));
                statsPanel.Margin = new Thickness(6d, 0d, 0d, 0d);
                statsPanel.Orientation = StackOrientation.Horizontal;
                statsPanel.VerticalOptions = LayoutOptions.CenterAndExpand;
                statsPanel.HorizontalOptions = LayoutOptions.StartAndExpand;

                var minLabel = StatLabel("MinAdjusted", "Min", "{0}");
                statsPanel.Children.Add(minLabel);

                // ModeH has a second visibility switch, ShowModeH, on top of the panel's ShowMin.
                var modeLabel = StatLabel("ModeH", "ModeH", "{0}");
                modeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowModeH"));
                statsPanel.Children.Add(modeLabel);

                var maxLabel = StatLabel("MaxAdjusted", "Max", "{0}");
                statsPanel.Children.Add(maxLabel);

                item.Children.Add(statsPanel);
                return item;
            }

            /// <summary>
            /// Binds valuePath twice: once through MbPerSecondToAuto for the number and once
            /// through MbPerSecondToAutoUnit for the unit. captionPath is resolved against
            /// ViewModelContainer.L11n, not the row. StatLabel("MaxAdjusted", "Max", "{0}") renders
            /// the number, then a new line with the Max caption and a comma, then the unit.
            /// </summary>
            private Label StatLabel(string valuePath, string captionPath, string unitFormat)
            {
                var label = new Label();
                label.Style = (Style)FindResource("SmallLabel");
                label.HorizontalOptions = LayoutOptions.Start;
                var text = new FormattedString();
                var valueSpan = new Span();
                valueSpan.SetBinding(Span.TextProperty, new Binding(valuePath, converter: (IValueConverter)FindResource("MbPerSecondToAuto")));
                text.Spans.Add(valueSpan);
                var captionSpan = new Span();
                captionSpan.SetBinding(Span.TextProperty, new Binding(captionPath, stringFormat: "\n{0},", source: ViewModelContainer.L11n));
                captionSpan.Style = (Style)FindResource("SuperSmallSpan");
                text.Spans.Add(captionSpan);
                var unitSpan = new Span();
                unitSpan.SetBinding(Span.TextProperty, new Binding(valuePath, converter: (IValueConverter)FindResource("MbPerSecondToAutoUnit"), stringFormat: unitFormat));
                unitSpan.Style = (Style)FindResource("SuperSmallSpan");
                text.Spans.Add(unitSpan);
                label.FormattedText = text;
                return label;
            }

            /// <summary>
            /// Returns a Thickness resolved from a new OnPlatform at each call, given as left, top,
            /// right, bottom. macOS and WPF get (4,2,4,2), and Android and iOS get (4,3,4,4).
            /// </summary>
            private static Thickness GraphMargin()
            {
                var margin = new OnPlatform<Thickness>();
                margin.Platforms.Add(new On { Platform = new List<string> { "macOS", "WPF" }, Value = new Thickness(4, 2, 4, 2) });
                margin.Platforms.Add(new On { Platform = new List<string> { "Android", "iOS" }, Value = new Thickness(4, 3, 4, 4) });
                return margin;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match from a provider that has
            /// already created its resources. Checking IsResourcesCreated first means no dictionary
            /// is read before it exists.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                        return value;
                }

                // Application.Current and its Resources are null-checked, so a missing application
                // falls through to the KeyNotFoundException instead of a null dereference.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // The exception propagates out of LoadDataTemplate, so any missing key stops the
                // whole row from being built.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
