using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.Localization;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>
    /// The UI texts in the current language. Changing <see cref="_Locale"/> raises PropertyChanged
    /// with an empty name, so every binding to this object reads its text again.
    /// </summary>
    public class L11n : INotifyPropertyChanged
    {
        private string locale;
        private ImageSource localeIcon;
        private KeyValue[] onOff;

        public L11n()
        {
            locale = LocaleOf(CultureInfo.CurrentUICulture);
            _NextLocale = new Command(() =>
            {
                _Locale = Strings.Locales[(Strings.IndexOf(locale) + 1) % Strings.Locales.Length];
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>One of "en", "ru", "pl", "fr", "zh", "zht"; any other value is ignored.</summary>
        public string _Locale
        {
            get => locale;
            set
            {
                string v = value?.ToLowerInvariant();
                if (Strings.IndexOf(v) < 0 || v == locale)
                {
                    return;
                }
                locale = v;
                localeIcon = null;
                onOff = null;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>Moves to the next locale: en, ru, pl, fr, zh, zht, then en again.</summary>
        public ICommand _NextLocale { get; }

        /// <summary>The flag of the current locale; made on first read.</summary>
        public ImageSource _LocaleIcon => localeIcon ?? (localeIcon = ImageSource.FromResource(
            "Evrimex.CPDT.UICore.Localization.Flags." + locale + ".png", typeof(L11n).Assembly));

        /// <summary>Items for an on/off selector bound to a bool: "True" and "False".</summary>
        public KeyValue[] OnOff => onOff ?? (onOff = new[]
        {
            new KeyValue { Key = bool.TrueString, Value = On },
            new KeyValue { Key = bool.FalseString, Value = Off },
        });

        public string AvailableDrives => T();
        public string AndroidSameAliases => T();
        public string Close => T();
        public string DbNotAvailable => T();
        public string FileSizeOption => T();
        public string WriteBufferingOption => T();
        public string MemCacheOption => T();
        public string CsvOption => T();
        public string WhiteTheme => T();
        public string SimpleUIOption => T();
        public string Language => T();
        public string Block => T();
        public string TestNotEnoughMemory => T();
        public string Min => T();
        public string Max => T();
        public string ModeH => T();
        public string SeqWrite => T();
        public string SeqRead => T();
        public string RandWrite => T();
        public string RandRead => T();
        public string MemCopy => T();
        public string SeqWriteShort => T();
        public string SeqReadShort => T();
        public string RandWriteShort => T();
        public string RandReadShort => T();
        public string MemCopyShort => T();
        public string OptionsLink => T();
        public string SessionsLink => T();
        public string BreakTestLink => T();
        public string Share => T();
        public string On => T();
        public string Off => T();
        public string StatusTesting => T();
        public string StatusCompleted => T();
        public string StatusBroken => T();
        public string StatusFailed => T();
        public string PreparingFile => T();
        public string DriveFree => T();
        public string DriveNotEnoughSpace => T();

        /// <summary>The text for a key in the current language; an unknown key gives the key itself.</summary>
        public string Get(string key) => Strings.Get(locale, key) ?? key;

        /// <summary>The short text for a key (the key + "Short"); an unknown key gives the key itself.</summary>
        public string GetShort(string key) => key == null ? null : Strings.Get(locale, key + "Short") ?? key;

        /// <summary>
        /// The locale for a culture: Traditional Chinese (zh-Hant, zh-TW, zh-HK, zh-MO) gives "zht",
        /// other Chinese "zh", the other supported languages their code, anything else "en".
        /// </summary>
        internal static string LocaleOf(CultureInfo culture)
        {
            for (CultureInfo c = culture; c != null && !string.IsNullOrEmpty(c.Name); c = c.Parent)
            {
                string name = c.Name.ToLowerInvariant();
                if (name == "zh-hant" || name == "zh-tw" || name == "zh-hk" || name == "zh-mo" || name == "zh-cht")
                {
                    return "zht";
                }
                if (name == "zh-hans" || name == "zh-cn" || name == "zh-sg" || name == "zh-chs")
                {
                    return "zh";
                }
            }
            string lang = culture?.TwoLetterISOLanguageName;
            return Strings.IndexOf(lang) >= 0 ? lang : "en";
        }

        private string T([CallerMemberName] string key = null) => Get(key);
    }
}
