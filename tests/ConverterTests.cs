/*
 * Tests the converters that show byte counts and MB/s speeds as a number and a unit, and the
 * localized key converters. It also tests that bound labels are relabelled on a locale change and
 * that each translation keeps the English hotkey and {0} placeholder. xUnit builds a new instance
 * for each test, so the constructor resets the platform, the container and the locale to en before
 * each one.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Evrimex.CPDT.Host;
using Evrimex.CPDT.UICore;
using Evrimex.CPDT.UICore.Localization;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another. This stops the shared static container
    /// and its locale from being changed in the middle of a test.
    /// </summary>
    [Collection("ViewModelContainer")]
    public class ConverterTests
    {
        public ConverterTests()
        {
            HostPlatform.Install();
            ViewModelContainer.Init();
            ViewModelContainer.L11n._Locale = "en";
        }

        /// <summary>
        /// Converts for a string target with no parameter and no culture.
        /// </summary>
        private static object Conv(IValueConverter c, object v) => c.Convert(v, typeof(string), null, null);

        /// <summary>
        /// 1048575 bytes is just under 1 MB, about 1023.999 KB. It rounds to 1024 yet keeps the KB
        /// unit. Long, int and double inputs are all accepted.
        /// </summary>
        [Theory]
        [InlineData(1023L, "1023", "B")]
        [InlineData(1024, "1", "KB")]
        [InlineData(1536.0, "1.5", "KB")]
        [InlineData(1048575L, "1024", "KB")]
        [InlineData(1048576L, "1", "MB")]
        [InlineData(1073741824L, "1", "GB")]
        public void BytesPickTheLargestUnitReached(object bytes, string number, string unit)
        {
            Assert.Equal(number, Conv(new BytesToAutoShortConverter(), bytes));
            Assert.Equal(unit, Conv(new BytesToAutoUnitConverter(), bytes));
            Assert.Equal(number + " " + unit, Conv(new BytesToAutoConverter(), bytes));
        }

        /// <summary>
        /// 1234 / 1024 ≈ 1.205 GB/s, so the full form shows 1.21 and the short form 1.2. 1023.9
        /// stays in MB/s and rounds to 1024.
        /// </summary>
        [Theory]
        [InlineData(1023.9, "1024", "1024", "MB/s")]
        [InlineData(1024.0, "1", "1", "GB/s")]
        [InlineData(1234.0, "1.21", "1.2", "GB/s")]
        [InlineData(52.34, "52.3", "52", "MB/s")]
        [InlineData(5.234, "5.23", "5.2", "MB/s")]
        public void SpeedSwitchesToGbAt1024(double mbps, string number, string shortNumber, string unit)
        {
            Assert.Equal(number, Conv(new MbPerSecondToAutoConverter(), mbps));
            Assert.Equal(shortNumber, Conv(new MbPerSecondToAutoShortConverter(), mbps));
            Assert.Equal(unit, Conv(new MbPerSecondToAutoUnitConverter(), mbps));
            Assert.Equal(mbps < 1024 ? "MB" : "GB", Conv(new MbToAutoUnitConverter(), mbps));
        }

        [Fact]
        public void NumberAndUnitAgreeForTheSameValue()
        {
            // Gives about 95 values from 1 byte to nearly 10^13, each step 37% larger than the
            // last.
            for (double b = 1; b < 1e13; b *= 1.37)
            {
                string full = (string)Conv(new BytesToAutoConverter(), b);
                Assert.Equal(full, Conv(new BytesToAutoShortConverter(), b) + " " + Conv(new BytesToAutoUnitConverter(), b));
            }
        }

        [Fact]
        public void KeyToL11nFollowsTheLocale()
        {
            Assert.Equal("Seq W", Conv(new KeyToL11nShortConverter(), "SeqWrite"));
            ViewModelContainer.L11n._Locale = "ru";
            Assert.Equal("Последовательная запись", Conv(new KeyToL11nConverter(), "SeqWrite"));
            Assert.Equal("Посл. З", Conv(new KeyToL11nShortConverter(), "SeqWrite"));
            // A key with no text is returned unchanged.
            Assert.Equal("X", Conv(new KeyToL11nConverter(), "X"));
        }

        [Fact]
        public void LocaleChangeRelabelsABoundLabel()
        {
            L11n l11n = ViewModelContainer.L11n;
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding("Close", source: l11n));
            Assert.Equal("[Esc] close", label.Text);
            // Changing _Locale updates the bound label without rebinding.
            l11n._Locale = "pl";
            Assert.Equal("[Esc] zamknij", label.Text);
            // After zht, NextLocale brings the label back to the English text.
            l11n._Locale = "zht";
            l11n._NextLocale.Execute(null);
            Assert.Equal("[Esc] close", label.Text);
        }

        [Fact]
        public void TextsKeepHotkeysAndPlaceholders()
        {
            foreach (string key in Strings.Keys)
            {
                string en = Strings.Get("en", key);
                // The first locale is skipped as the English reference. An empty match on both
                // sides means neither text has a hotkey.
                foreach (string loc in Strings.Locales.Skip(1))
                {
                    string s = Strings.Get(loc, key);
                    Assert.False(string.IsNullOrWhiteSpace(s), key);
                    Assert.Equal(Regex.Match(en, @"\[\w+\]").Value, Regex.Match(s, @"\[\w+\]").Value);
                    Assert.Equal(en.Contains("{0}"), s.Contains("{0}"));
                }
            }
        }
    }
}
