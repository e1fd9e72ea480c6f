/*
 * Builds one footer cell of the narrow test results view in code and returns it as a GridItem. The
 * cell holds a formatted summary label, a status message label, a speed label and two graphs, and
 * they get their data through bindings that resolve once the cell receives a binding context.
 * LoadDataTemplate first creates every element. It then wires them one at a time: each binding
 * extension gets its path, mode, converter and format before it is turned into a binding. Each
 * static resource is looked up through a service provider whose parent chain runs from the element
 * being set, out through the grid, and then through the parentValues entries. Sizes and margins
 * that differ by platform are chosen at run time through OnPlatform values.
 */
using System.Collections.Generic;
using System.Reflection;
using Evrimex.CPDT.UICore.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Evrimex.CPDT.UICore
{
    public partial class TestResultsNarrow : TestResultsBase
    {
        private sealed partial class ResultFooterTemplate
        {
            /// <summary>
            /// Returns a new GridItem on each call, and the grid shares no element with other
            /// calls, so every footer gets its own labels, graphs and bindings. The bindings carry
            /// only paths, so nothing is read from a source while the grid is built. If a static
            /// resource key cannot be found, the matching ProvideValue call throws and the build
            /// stops at that step.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Every element, markup extension and OnPlatform holder is created before any of
                // them is configured. This lets later steps put outer objects such as
                // formattedString, label and gridItem into parent arrays while those objects are
                // still empty.
                StaticResourceExtension staticResourceExtension = new StaticResourceExtension();
                BindingExtension bindingExtension = new BindingExtension();
                Span span = new Span();
                StaticResourceExtension staticResourceExtension2 = new StaticResourceExtension();
                BindingExtension bindingExtension2 = new BindingExtension();
                Span span2 = new Span();
                StaticResourceExtension staticResourceExtension3 = new StaticResourceExtension();
                BindingExtension bindingExtension3 = new BindingExtension();
                Span span3 = new Span();
                FormattedString formattedString = new FormattedString();
                Label label = new Label();
                BindingExtension bindingExtension4 = new BindingExtension();
                BindingExtension bindingExtension5 = new BindingExtension();
                StaticResourceExtension staticResourceExtension4 = new StaticResourceExtension();
                On on = new On();
                On on2 = new On();
                OnPlatform<double> onPlatform = new OnPlatform<double>();
                Label label2 = new Label();
                BindingExtension bindingExtension6 = new BindingExtension();
                StaticResourceExtension staticResourceExtension5 = new StaticResourceExtension();
                StaticResourceExtension staticResourceExtension6 = new StaticResourceExtension();
                BindingExtension bindingExtension7 = new BindingExtension();
                Span span4 = new Span();
                StaticResourceExtension staticResourceExtension7 = new StaticResourceExtension();
                BindingExtension bindingExtension8 = new BindingExtension();
                StaticResourceExtension staticResourceExtension8 = new StaticResourceExtension();
                Span span5 = new Span();
                FormattedString formattedString2 = new FormattedString();
                On on3 = new On();
                On on4 = new On();
                OnPlatform<double> onPlatform2 = new OnPlatform<double>();
                Label label3 = new Label();
                BindingExtension bindingExtension9 = new BindingExtension();
                BindingExtension bindingExtension10 = new BindingExtension();
                BindingExtension bindingExtension11 = new BindingExtension();
                StaticResourceExtension staticResourceExtension9 = new StaticResourceExtension();
                BindingExtension bindingExtension12 = new BindingExtension();
                BindingExtension bindingExtension13 = new BindingExtension();
                On on5 = new On();
                On on6 = new On();
                OnPlatform<Thickness> onPlatform3 = new OnPlatform<Thickness>();
                TimeSeriesGraph timeSeriesGraph = new TimeSeriesGraph();
                BindingExtension bindingExtension14 = new BindingExtension();
                BindingExtension bindingExtension15 = new BindingExtension();
                BindingExtension bindingExtension16 = new BindingExtension();
                StaticResourceExtension staticResourceExtension10 = new StaticResourceExtension();
                BindingExtension bindingExtension17 = new BindingExtension();
                BindingExtension bindingExtension18 = new BindingExtension();
                BindingExtension bindingExtension19 = new BindingExtension();
                On on7 = new On();
                On on8 = new On();
                OnPlatform<Thickness> onPlatform4 = new OnPlatform<Thickness>();
                HistogramGraph histogramGraph = new HistogramGraph();
                GridItem gridItem = new GridItem();
                // The name scope is attached to the root before any child is added. Every service
                // provider below passes this same scope, so a reference lookup from any element
                // resolves against the single scope of this footer instance.
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(gridItem, nameScope);
                // Word wrapping lets the summary, which is built from three spans, continue on
                // further lines instead of running past its column.
                label.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
                // The converter for the first span comes from the resource keyed KeyToL11n. That
                // key must be found through the parent chain built below or in the application
                // resources, or ProvideValue throws.
                staticResourceExtension.Key = "KeyToL11n";
                XamlServiceProvider xamlServiceProvider = new XamlServiceProvider();
                // Builds the parent chain for the lookup. The five local objects fill slots 0 to
                // 4, from the innermost (the binding extension) to the outermost (the grid), and
                // the parentValues entries are copied in after them. With 3 parentValues entries
                // the array has 8 slots, and those entries land at 5, 6 and 7. The order matters
                // because the resource search walks the chain from the front, so the nearest owner
                // is checked first.
                object[] array = new object[parentValues.Length + 5];
                System.Array.Copy(parentValues, 0, array, 5, parentValues.Length);
                array[0] = bindingExtension;
                array[1] = span;
                array[2] = formattedString;
                array[3] = label;
                array[4] = gridItem;
                // The target is the CLR Converter property of BindingExtension, found by
                // reflection, which tells the lookup what the value is being provided for. The
                // same provider object is registered as both the value target and the reference
                // provider.
                SimpleValueTargetProvider value2 = new SimpleValueTargetProvider(array, typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope);
                xamlServiceProvider.Add(typeof(IProvideValueTarget), value2);
                xamlServiceProvider.Add(typeof(IReferenceProvider), value2);
                // The resolver maps each prefix used by the markup to its namespace. The type
                // resolver searches the assembly that contains ResultFooterTemplate. The same
                // block is rebuilt for every lookup below, so a new prefix would have to be added
                // to each copy.
                XmlNamespaceResolver xmlNamespaceResolver = new XmlNamespaceResolver();
                xmlNamespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                // The recorded position is what an error raised by this lookup reports, so a
                // missing key can be traced to its place in the markup.
                xamlServiceProvider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(145, 35)));
                // The explicit cast throws an InvalidCastException if the resource under KeyToL11n
                // holds something other than an IValueConverter.
                bindingExtension.Converter = (IValueConverter)staticResourceExtension.ProvideValue(xamlServiceProvider);
                bindingExtension.Path = "CurrentTest";
                // ProvideValue turns the extension into a binding from the Path, Mode, Converter
                // and StringFormat set up to this point. Every property must therefore be assigned
                // before this call, because a value set on the extension afterwards would not
                // reach bindingBase.
                BindingBase bindingBase = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension).ProvideValue(null);
                // Span.Text now follows CurrentTest on the binding context, after that value
                // passes through the KeyToL11n converter.
                span.SetBinding(Span.TextProperty, bindingBase);
                // Spans are shown in the order they are added, so the CurrentTest span has to come
                // before the two block size spans.
                formattedString.Spans.Add(span);
                // The leading space and bracket open the block size part. The format is applied to
                // the converted value: if BytesToAutoShort returns A for this span and
                // BytesToAutoUnit returns B for the next one, the spans read " [A" and "B]". The
                // summary line therefore ends in " [AB]".
                bindingExtension2.StringFormat = " [{0}";
                staticResourceExtension2.Key = "BytesToAutoShort";
                // Follows the same lookup pattern as the first span. Only the extension, the span
                // and the key change, while the formatted string, label and grid stay in slots 2
                // to 4 ahead of parentValues.
                XamlServiceProvider xamlServiceProvider4 = new XamlServiceProvider();
                object[] array2 = new object[parentValues.Length + 5];
                System.Array.Copy(parentValues, 0, array2, 5, parentValues.Length);
                array2[0] = bindingExtension2;
                array2[1] = span2;
                array2[2] = formattedString;
                array2[3] = label;
                array2[4] = gridItem;
                SimpleValueTargetProvider value4 = new SimpleValueTargetProvider(array2, typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope);
                xamlServiceProvider4.Add(typeof(IProvideValueTarget), value4);
                xamlServiceProvider4.Add(typeof(IReferenceProvider), value4);
                XmlNamespaceResolver xmlNamespaceResolver2 = new XmlNamespaceResolver();
                xmlNamespaceResolver2.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver2.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver2.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver2.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver2.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver2.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver2.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider4.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver2, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider4.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(146, 35)));
                // The cast throws if the BytesToAutoShort resource is not an IValueConverter.
                bindingExtension2.Converter = (IValueConverter)staticResourceExtension2.ProvideValue(xamlServiceProvider4);
                // Both block size spans bind the same BlockSizeBytes value and differ only in
                // converter and format, so one change to that value updates both halves of the
                // bracket.
                bindingExtension2.Path = "BlockSizeBytes";
                BindingBase bindingBase2 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension2).ProvideValue(null);
                span2.SetBinding(Span.TextProperty, bindingBase2);
                formattedString.Spans.Add(span2);
                // The closing bracket pairs with the opening one set on the previous span.
                // Together the two formats wrap the size and its unit with no space between them.
                bindingExtension3.StringFormat = "{0}]";
                // BytesToAutoUnit supplies the converter for the closing span, and its lookup
                // chain puts span3 in slot 1.
                staticResourceExtension3.Key = "BytesToAutoUnit";
                XamlServiceProvider xamlServiceProvider7 = new XamlServiceProvider();
                object[] array3 = new object[parentValues.Length + 5];
                System.Array.Copy(parentValues, 0, array3, 5, parentValues.Length);
                array3[0] = bindingExtension3;
                array3[1] = span3;
                array3[2] = formattedString;
                array3[3] = label;
                array3[4] = gridItem;
                SimpleValueTargetProvider value6 = new SimpleValueTargetProvider(array3, typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope);
                xamlServiceProvider7.Add(typeof(IProvideValueTarget), value6);
                xamlServiceProvider7.Add(typeof(IReferenceProvider), value6);
                XmlNamespaceResolver xmlNamespaceResolver3 = new XmlNamespaceResolver();
                xmlNamespaceResolver3.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver3.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver3.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver3.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver3.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver3.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver3.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider7.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver3, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider7.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(147, 35)));
                bindingExtension3.Converter = (IValueConverter)staticResourceExtension3.ProvideValue(xamlServiceProvider7);
                bindingExtension3.Path = "BlockSizeBytes";
                BindingBase bindingBase3 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension3).ProvideValue(null);
                span3.SetBinding(Span.TextProperty, bindingBase3);
                formattedString.Spans.Add(span3);
                // The label shows this formatted string rather than a Text value. It has no
                // Grid.Column setting, so it stays in column 0, the default.
                label.SetValue(Label.FormattedTextProperty, formattedString);
                gridItem.Children.Add(label);
                // The status label takes its text from TestStatusMessage and its visibility from
                // ShowTestStatusMessage, so the message can be hidden without being cleared.
                bindingExtension4.Path = "TestStatusMessage";
                BindingBase bindingBase4 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension4).ProvideValue(null);
                label2.SetBinding(Label.TextProperty, bindingBase4);
                bindingExtension5.Path = "ShowTestStatusMessage";
                BindingBase bindingBase5 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension5).ProvideValue(null);
                label2.SetBinding(VisualElement.IsVisibleProperty, bindingBase5);
                // For a style lookup the chain has only two local slots, the label itself and the
                // grid, so parentValues starts at slot 2. The target is the Style bindable
                // property rather than a CLR property.
                staticResourceExtension4.Key = "GrayedLabel";
                XamlServiceProvider xamlServiceProvider10 = new XamlServiceProvider();
                object[] array4 = new object[parentValues.Length + 2];
                System.Array.Copy(parentValues, 0, array4, 2, parentValues.Length);
                array4[0] = label2;
                array4[1] = gridItem;
                SimpleValueTargetProvider value8 = new SimpleValueTargetProvider(array4, VisualElement.StyleProperty, nameScope);
                xamlServiceProvider10.Add(typeof(IProvideValueTarget), value8);
                xamlServiceProvider10.Add(typeof(IReferenceProvider), value8);
                XmlNamespaceResolver xmlNamespaceResolver4 = new XmlNamespaceResolver();
                xmlNamespaceResolver4.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver4.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver4.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver4.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver4.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver4.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver4.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider10.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver4, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider10.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(153, 103)));
                // The cast throws if the GrayedLabel resource is not a Style.
                label2.Style = (Style)staticResourceExtension4.ProvideValue(xamlServiceProvider10);
                label2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Fill);
                label2.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // "Start" is converted to a TextAlignment by the same converter the markup uses.
                // The text stays at the top of the label while the view itself is centred and
                // expands vertically.
                label2.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                // Column 1 with a span of 2 lets the status message cover both the speed column
                // and the graph column. The speed label and the graphs also sit in those columns,
                // so what can be seen there depends on the visibility flags bound on each element.
                label2.SetValue(Grid.ColumnProperty, 1);
                label2.SetValue(Grid.ColumnSpanProperty, 2);
                // The height is 24 on macOS and -1 on Android, WPF and iOS. The strings are
                // converted to double when the OnPlatform value is read. -1 is the default of
                // HeightRequest, so on those three platforms the layout sizes the label itself.
                on.Platform = new List<string>(1)
                {
                    "macOS"
                };
                on.Value = "24";
                onPlatform.Platforms.Add(on);
                on2.Platform = new List<string>(3)
                {
                    "Android",
                    "WPF",
                    "iOS"
                };
                on2.Value = "-1";
                onPlatform.Platforms.Add(on2);
                // Converting OnPlatform to a double picks the value for the current runtime
                // platform. On a platform listed in neither entry, the default for double is used,
                // which is 0.
                label2.SetValue(VisualElement.HeightRequestProperty, (double)onPlatform);
                gridItem.Children.Add(label2);
                // The speed label is shown only while ShowCurrentSpeed is true. It has no text
                // binding of its own, because its content comes from the two spans wired below.
                bindingExtension6.Path = "ShowCurrentSpeed";
                BindingBase bindingBase6 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension6).ProvideValue(null);
                label3.SetBinding(VisualElement.IsVisibleProperty, bindingBase6);
                // AccentedLabel styles the whole speed label. The second span is also given
                // AccentedItalicSpan further down, while the first span has no style of its own.
                staticResourceExtension5.Key = "AccentedLabel";
                XamlServiceProvider xamlServiceProvider13 = new XamlServiceProvider();
                object[] array5 = new object[parentValues.Length + 2];
                System.Array.Copy(parentValues, 0, array5, 2, parentValues.Length);
                array5[0] = label3;
                array5[1] = gridItem;
                SimpleValueTargetProvider value10 = new SimpleValueTargetProvider(array5, VisualElement.StyleProperty, nameScope);
                xamlServiceProvider13.Add(typeof(IProvideValueTarget), value10);
                xamlServiceProvider13.Add(typeof(IReferenceProvider), value10);
                XmlNamespaceResolver xmlNamespaceResolver5 = new XmlNamespaceResolver();
                xmlNamespaceResolver5.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver5.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver5.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver5.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver5.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver5.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver5.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider13.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver5, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider13.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(163, 63)));
                label3.Style = (Style)staticResourceExtension5.ProvideValue(xamlServiceProvider13);
                label3.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // Column 1 places the speed reading between the summary in column 0 and the graphs
                // in column 2.
                label3.SetValue(Grid.ColumnProperty, 1);
                // The first speed span converts RecentResultMbps with MbPerSecondToAuto. It has no
                // format string, so it shows the converter's output as returned.
                staticResourceExtension6.Key = "MbPerSecondToAuto";
                XamlServiceProvider xamlServiceProvider16 = new XamlServiceProvider();
                object[] array6 = new object[parentValues.Length + 5];
                System.Array.Copy(parentValues, 0, array6, 5, parentValues.Length);
                array6[0] = bindingExtension7;
                array6[1] = span4;
                array6[2] = formattedString2;
                array6[3] = label3;
                array6[4] = gridItem;
                // The chain mirrors the summary spans: binding extension, span, formatted string,
                // label, grid, and then parentValues from slot 5.
                SimpleValueTargetProvider value12 = new SimpleValueTargetProvider(array6, typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope);
                xamlServiceProvider16.Add(typeof(IProvideValueTarget), value12);
                xamlServiceProvider16.Add(typeof(IReferenceProvider), value12);
                XmlNamespaceResolver xmlNamespaceResolver6 = new XmlNamespaceResolver();
                xmlNamespaceResolver6.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver6.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver6.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver6.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver6.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver6.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver6.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider16.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver6, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider16.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(166, 35)));
                bindingExtension7.Converter = (IValueConverter)staticResourceExtension6.ProvideValue(xamlServiceProvider16);
                // Both speed spans read RecentResultMbps, one through MbPerSecondToAuto and one
                // through MbPerSecondToAutoUnit, in the same way as the block size pair.
                bindingExtension7.Path = "RecentResultMbps";
                BindingBase bindingBase7 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension7).ProvideValue(null);
                span4.SetBinding(Span.TextProperty, bindingBase7);
                formattedString2.Spans.Add(span4);
                // OneWay means this span only reads RecentResultMbps and never writes a value back
                // to the binding context.
                bindingExtension8.Mode = BindingMode.OneWay;
                staticResourceExtension7.Key = "MbPerSecondToAutoUnit";
                XamlServiceProvider xamlServiceProvider19 = new XamlServiceProvider();
                object[] array7 = new object[parentValues.Length + 5];
                System.Array.Copy(parentValues, 0, array7, 5, parentValues.Length);
                array7[0] = bindingExtension8;
                array7[1] = span5;
                array7[2] = formattedString2;
                array7[3] = label3;
                array7[4] = gridItem;
                SimpleValueTargetProvider value14 = new SimpleValueTargetProvider(array7, typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope);
                xamlServiceProvider19.Add(typeof(IProvideValueTarget), value14);
                xamlServiceProvider19.Add(typeof(IReferenceProvider), value14);
                XmlNamespaceResolver xmlNamespaceResolver7 = new XmlNamespaceResolver();
                xmlNamespaceResolver7.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver7.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver7.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver7.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver7.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver7.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver7.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider19.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver7, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider19.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(167, 35)));
                bindingExtension8.Converter = (IValueConverter)staticResourceExtension7.ProvideValue(xamlServiceProvider19);
                // The newline in the format puts the second span's output on its own line. A
                // converter result U is shown as a line break followed by U, so U appears under
                // the first span's text.
                bindingExtension8.StringFormat = "\n{0}";
                bindingExtension8.Path = "RecentResultMbps";
                BindingBase bindingBase8 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension8).ProvideValue(null);
                span5.SetBinding(Span.TextProperty, bindingBase8);
                // A span sits one level deeper than the label, so its style lookup uses a
                // four-slot chain: span, formatted string, label, grid, and then parentValues from
                // slot 4.
                staticResourceExtension8.Key = "AccentedItalicSpan";
                XamlServiceProvider xamlServiceProvider22 = new XamlServiceProvider();
                object[] array8 = new object[parentValues.Length + 4];
                System.Array.Copy(parentValues, 0, array8, 4, parentValues.Length);
                array8[0] = span5;
                array8[1] = formattedString2;
                array8[2] = label3;
                array8[3] = gridItem;
                // The target is Span.StyleProperty, so the resource is provided for the span and
                // not for the label that contains it.
                SimpleValueTargetProvider value16 = new SimpleValueTargetProvider(array8, Span.StyleProperty, nameScope);
                xamlServiceProvider22.Add(typeof(IProvideValueTarget), value16);
                xamlServiceProvider22.Add(typeof(IReferenceProvider), value16);
                XmlNamespaceResolver xmlNamespaceResolver8 = new XmlNamespaceResolver();
                xmlNamespaceResolver8.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver8.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver8.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver8.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver8.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver8.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver8.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider22.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver8, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider22.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(167, 159)));
                // The cast throws if AccentedItalicSpan is not a Style.
                span5.Style = (Style)staticResourceExtension8.ProvideValue(xamlServiceProvider22);
                formattedString2.Spans.Add(span5);
                // The formatted string is assigned once both spans are in it, and from then on the
                // label renders the spans instead of a Text value.
                label3.SetValue(Label.FormattedTextProperty, formattedString2);
                // The width is 60 on macOS and WPF and 55 on Android and iOS. The strings become
                // doubles when the explicit cast reads the value.
                on3.Platform = new List<string>(2)
                {
                    "macOS",
                    "WPF"
                };
                on3.Value = "60";
                onPlatform2.Platforms.Add(on3);
                on4.Platform = new List<string>(2)
                {
                    "Android",
                    "iOS"
                };
                on4.Value = "55";
                onPlatform2.Platforms.Add(on4);
                label3.SetValue(VisualElement.WidthRequestProperty, (double)onPlatform2);
                gridItem.Children.Add(label3);
                // The time series graph and the histogram share column 2, the same height and the
                // same margins. Each one is shown by its own flag, ShowTimeSeries or
                // ShowHistogram.
                timeSeriesGraph.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // Results receives RecentResults, while Trigger is bound to ProgressPercent.
                // TimeSeriesGraph decides for itself how it reacts when Trigger changes.
                bindingExtension9.Path = "RecentResults";
                BindingBase bindingBase9 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension9).ProvideValue(null);
                timeSeriesGraph.SetBinding(TimeSeriesGraph.ResultsProperty, bindingBase9);
                bindingExtension10.Path = "ProgressPercent";
                BindingBase bindingBase10 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension10).ProvideValue(null);
                timeSeriesGraph.SetBinding(TimeSeriesGraph.TriggerProperty, bindingBase10);
                bindingExtension11.Path = "ShowTimeSeries";
                BindingBase bindingBase11 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension11).ProvideValue(null);
                timeSeriesGraph.SetBinding(VisualElement.IsVisibleProperty, bindingBase11);
                // The graph color comes from the DefaultColor resource. The target is the CLR
                // Color property declared on Graph, and the unboxing cast throws unless the
                // resource holds a Color.
                staticResourceExtension9.Key = "DefaultColor";
                XamlServiceProvider xamlServiceProvider25 = new XamlServiceProvider();
                object[] array9 = new object[parentValues.Length + 2];
                System.Array.Copy(parentValues, 0, array9, 2, parentValues.Length);
                array9[0] = timeSeriesGraph;
                array9[1] = gridItem;
                SimpleValueTargetProvider value18 = new SimpleValueTargetProvider(array9, typeof(Graph).GetRuntimeProperty("Color"), nameScope);
                xamlServiceProvider25.Add(typeof(IProvideValueTarget), value18);
                xamlServiceProvider25.Add(typeof(IReferenceProvider), value18);
                XmlNamespaceResolver xmlNamespaceResolver9 = new XmlNamespaceResolver();
                xmlNamespaceResolver9.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver9.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver9.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver9.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver9.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver9.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver9.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider25.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver9, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider25.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(179, 181)));
                timeSeriesGraph.Color = (Color)staticResourceExtension9.ProvideValue(xamlServiceProvider25);
                // TotalPoints follows SeqTotalBlocks and Smoothing follows SmoothTimeSeries, while
                // ClipMax is a fixed true that no binding changes.
                bindingExtension12.Path = "SeqTotalBlocks";
                BindingBase bindingBase12 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension12).ProvideValue(null);
                timeSeriesGraph.SetBinding(TimeSeriesGraph.TotalPointsProperty, bindingBase12);
                timeSeriesGraph.ClipMax = true;
                bindingExtension13.Path = "SmoothTimeSeries";
                BindingBase bindingBase13 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension13).ProvideValue(null);
                timeSeriesGraph.SetBinding(TimeSeriesGraph.SmoothingProperty, bindingBase13);
                // Column 2 and a fixed HeightRequest of 38 give both graphs the same slot.
                // HeightRequest is only a request, so the layout may still assign a different
                // height.
                timeSeriesGraph.SetValue(Grid.ColumnProperty, 2);
                timeSeriesGraph.SetValue(VisualElement.HeightRequestProperty, 38.0);
                // A four-value Thickness string is read as left, top, right, bottom. Both lists
                // keep 4 units at each side, and Android and iOS get 1 more unit above and 2 more
                // below than macOS and WPF.
                on5.Platform = new List<string>(2)
                {
                    "macOS",
                    "WPF"
                };
                on5.Value = "4, 2, 4, 2";
                onPlatform3.Platforms.Add(on5);
                on6.Platform = new List<string>(2)
                {
                    "Android",
                    "iOS"
                };
                on6.Value = "4, 3, 4, 4";
                onPlatform3.Platforms.Add(on6);
                // The explicit cast selects the Thickness for the running platform. On a platform
                // in neither list the margin is the default Thickness, which is zero on every
                // side.
                timeSeriesGraph.SetValue(View.MarginProperty, (Thickness)onPlatform3);
                gridItem.Children.Add(timeSeriesGraph);
                // The histogram takes the same RecentResults and ProgressPercent bindings as the
                // time series graph, so both graphs get their updates from the same source values.
                histogramGraph.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                bindingExtension14.Path = "RecentResults";
                BindingBase bindingBase14 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension14).ProvideValue(null);
                histogramGraph.SetBinding(HistogramGraph.ResultsProperty, bindingBase14);
                bindingExtension15.Path = "ProgressPercent";
                BindingBase bindingBase15 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension15).ProvideValue(null);
                histogramGraph.SetBinding(HistogramGraph.TriggerProperty, bindingBase15);
                // The bin count is a fixed 12, set directly rather than bound, so it cannot change
                // at run time through the binding context.
                histogramGraph.SetValue(HistogramGraph.BinsNumberProperty, 12);
                bindingExtension16.Path = "ShowHistogram";
                BindingBase bindingBase16 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension16).ProvideValue(null);
                histogramGraph.SetBinding(VisualElement.IsVisibleProperty, bindingBase16);
                // Uses the same DefaultColor lookup as the time series graph, with the histogram
                // in slot 0 of its chain, so both graphs draw in one color.
                staticResourceExtension10.Key = "DefaultColor";
                XamlServiceProvider xamlServiceProvider28 = new XamlServiceProvider();
                object[] array10 = new object[parentValues.Length + 2];
                System.Array.Copy(parentValues, 0, array10, 2, parentValues.Length);
                array10[0] = histogramGraph;
                array10[1] = gridItem;
                SimpleValueTargetProvider value21 = new SimpleValueTargetProvider(array10, typeof(Graph).GetRuntimeProperty("Color"), nameScope);
                xamlServiceProvider28.Add(typeof(IProvideValueTarget), value21);
                xamlServiceProvider28.Add(typeof(IReferenceProvider), value21);
                XmlNamespaceResolver xmlNamespaceResolver10 = new XmlNamespaceResolver();
                xmlNamespaceResolver10.Add("", "http://xamarin.com/schemas/2014/forms");
                xmlNamespaceResolver10.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                xmlNamespaceResolver10.Add("ctrl", "clr-namespace:Evrimex.CPDT.UICore.Controls");
                xmlNamespaceResolver10.Add("ctrl2", "clr-namespace:Evrimex.CPDT.UICore.Controls;assembly=CPDT.Extra");
                xmlNamespaceResolver10.Add("anim", "clr-namespace:Evrimex.CPDT.UICore.Animations");
                xmlNamespaceResolver10.Add("vm", "clr-namespace:Evrimex.CPDT.UICore.ViewModels");
                xmlNamespaceResolver10.Add("local", "clr-namespace:Evrimex.CPDT.UICore");
                xamlServiceProvider28.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(xmlNamespaceResolver10, typeof(ResultFooterTemplate).GetTypeInfo().Assembly));
                xamlServiceProvider28.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(190, 38)));
                histogramGraph.Color = (Color)staticResourceExtension10.ProvideValue(xamlServiceProvider28);
                histogramGraph.SetValue(Grid.ColumnProperty, 2);
                histogramGraph.SetValue(VisualElement.HeightRequestProperty, 38.0);
                // CacheId follows RandTestCounterForHistogramCache on the binding context, so the
                // histogram receives a new value each time that counter changes.
                bindingExtension17.Path = "RandTestCounterForHistogramCache";
                BindingBase bindingBase17 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension17).ProvideValue(null);
                histogramGraph.SetBinding(HistogramGraph.CacheIdProperty, bindingBase17);
                // OneWayToSource reverses the direction: the histogram's ModeH and ModeHPercent
                // values are written into the binding context, and changes to those context
                // properties never reach the graph. The context needs writable ModeH and
                // ModeHPercent properties for the values to land there.
                bindingExtension18.Mode = BindingMode.OneWayToSource;
                bindingExtension18.Path = "ModeH";
                BindingBase bindingBase18 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension18).ProvideValue(null);
                histogramGraph.SetBinding(HistogramGraph.ModeHProperty, bindingBase18);
                bindingExtension19.Mode = BindingMode.OneWayToSource;
                bindingExtension19.Path = "ModeHPercent";
                BindingBase bindingBase19 = ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)bindingExtension19).ProvideValue(null);
                histogramGraph.SetBinding(HistogramGraph.ModeHPercentProperty, bindingBase19);
                // These are the same margins as the time series graph, so whichever graph is
                // visible occupies the same space in column 2.
                on7.Platform = new List<string>(2)
                {
                    "macOS",
                    "WPF"
                };
                on7.Value = "4, 2, 4, 2";
                onPlatform4.Platforms.Add(on7);
                on8.Platform = new List<string>(2)
                {
                    "Android",
                    "iOS"
                };
                on8.Value = "4, 3, 4, 4";
                onPlatform4.Platforms.Add(on8);
                histogramGraph.SetValue(View.MarginProperty, (Thickness)onPlatform4);
                // The histogram is added last, after the time series graph, in the same column and
                // at the same size.
                gridItem.Children.Add(histogramGraph);
                // Returns the grid with its five children: the summary label, the status label,
                // the speed label and the two graphs.
                return gridItem;
            }
        }
    }
}
