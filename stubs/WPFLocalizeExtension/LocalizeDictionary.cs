// Stand-in for WPFLocalizeExtension (not served by a registry here): the dictionary that holds the culture
// of a WPF application's localized resources. Only the member DSATray calls: the culture.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }
}
