using System;
using System.Globalization;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore
{
    /// <summary>Scaling shared by number and unit converters; numbers in the invariant culture.</summary>
    internal static class UnitScale
    {
        private static readonly string[] byteUnits = { "B", "KB", "MB", "GB" };

        /// <summary>Any numeric type as a double; null for anything else, NaN or infinity.</summary>
        public static double? ToDouble(object value)
        {
            // Type codes SByte through Decimal cover the numeric types. Boolean and Char fall
            // below that range, and DateTime and String fall above it; these give NaN, which is
            // then returned as null.
            TypeCode code = value == null ? TypeCode.Empty : Type.GetTypeCode(value.GetType());
            double d = code >= TypeCode.SByte && code <= TypeCode.Decimal ? System.Convert.ToDouble(value, CultureInfo.InvariantCulture) : double.NaN;
            return double.IsNaN(d) || double.IsInfinity(d) ? (double?)null : d;
        }

        /// <summary>Bytes in the largest 1024-based unit they reach, B to GB.</summary>
        public static (double Value, string Unit) Bytes(double bytes)
        {
            int i = 0;
            // Scaling stops at GB, so larger sizes stay in GB. Example: 1536000 bytes becomes 1500
            // KB, then 1.46484375 MB. Math.Abs lets negative values scale too.
            for (; Math.Abs(bytes) >= 1024 && i < byteUnits.Length - 1; i++)
            {
                bytes /= 1024;
            }
            return (bytes, byteUnits[i]);
        }

        /// <summary>A speed in MB/s: MB/s below 1024, GB/s from 1024.</summary>
        public static (double Value, string Unit) Mbps(double mbps) => Math.Abs(mbps) >= 1024 ? (mbps / 1024, "GB/s") : (mbps, "MB/s");

        /// <summary>About three significant digits: 523, 52.3, 5.23; short: 523, 52, 5.2.</summary>
        public static string Speed(double v, bool isShort)
        {
            // Long form: 523.4 gives "523", 52.34 gives "52.3" and 5.234 gives "5.23". Short form
            // uses "0" from 10 up, so 52.34 gives "52" and 5.234 gives "5.2".
            double a = Math.Abs(v);
            return Number(v, a >= 100 || (isShort && a >= 10) ? "0" : a >= 10 || isShort ? "0.#" : "0.##");
        }

        public static string Number(double v, string format) => v.ToString(format, CultureInfo.InvariantCulture);
    }

    public abstract class OneWayConverterBase : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Formats a number; anything else gives "".</summary>
    public abstract class NumberConverterBase : OneWayConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? d = UnitScale.ToDouble(value);
            // Non-numeric values, NaN and infinities give an empty string, so Format is never
            // called with them.
            return d.HasValue ? Format(d.Value) : string.Empty;
        }

        protected abstract string Format(double value);
    }

    public class BoolNotConverter : IValueConverter
    {
        /// <summary>
        /// Anything other than a boxed true, including null, gives true. ConvertBack applies the
        /// same negation.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class StringNotEmptyConverter : OneWayConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
    }

    public class DoubleIsPositiveConverter : OneWayConverterBase
    {
        /// <summary>
        /// A non-numeric value gives a null double, and the lifted comparison with 0 then yields
        /// false.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => UnitScale.ToDouble(value) > 0;
    }

    public class BytesToAutoConverter : NumberConverterBase
    {
        protected override string Format(double value)
        {
            var s = UnitScale.Bytes(value);
            // Example: 1536000 scales to 1.46484375 MB and is shown as "1.5 MB".
            return UnitScale.Number(s.Value, "0.#") + " " + s.Unit;
        }
    }

    public class BytesToAutoShortConverter : NumberConverterBase
    {
        /// <summary>
        /// The number and the unit, both taken from Bytes, go to separate spans so each can have
        /// its own style while still agreeing.
        /// </summary>
        protected override string Format(double value) => UnitScale.Number(UnitScale.Bytes(value).Value, "0.#");
    }

    public class BytesToAutoUnitConverter : NumberConverterBase
    {
        protected override string Format(double value) => UnitScale.Bytes(value).Unit;
    }

    /// <summary>A speed in MB/s as the number alone, in MB/s or GB/s: "52.3", "1.21".</summary>
    public class MbPerSecondToAutoConverter : NumberConverterBase
    {
        /// <summary>
        /// Example: 1240 MB/s scales to 1.2109375 GB/s and formats as "1.21".
        /// </summary>
        protected override string Format(double value) => UnitScale.Speed(UnitScale.Mbps(value).Value, false);
    }

    /// <summary>As MbPerSecondToAuto with fewer digits: "52", "1.2".</summary>
    public class MbPerSecondToAutoShortConverter : NumberConverterBase
    {
        protected override string Format(double value) => UnitScale.Speed(UnitScale.Mbps(value).Value, true);
    }

    public class MbPerSecondToAutoUnitConverter : NumberConverterBase
    {
        protected override string Format(double value) => UnitScale.Mbps(value).Unit;
    }

    public class MbToAutoUnitConverter : NumberConverterBase
    {
        /// <summary>
        /// Takes a size in MB and uses the same 1024 threshold as Mbps.
        /// </summary>
        protected override string Format(double value) => Math.Abs(value) >= 1024 ? "GB" : "MB";
    }

    /// <summary>A test's key ("SeqWrite") to its text in the current language.</summary>
    public class KeyToL11nConverter : OneWayConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value?.ToString();
            // Falls back to the key itself when L11n is null or returns null for it.
            return string.IsNullOrEmpty(key) ? string.Empty : ViewModelContainer.L11n?.Get(key) ?? key;
        }
    }

    public class KeyToL11nShortConverter : OneWayConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value?.ToString();
            return string.IsNullOrEmpty(key) ? string.Empty : ViewModelContainer.L11n?.GetShort(key) ?? key;
        }
    }
}
