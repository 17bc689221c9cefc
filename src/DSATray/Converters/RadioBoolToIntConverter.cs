/*
 * Checks a radio button when the bound int equals the button's parameter; checking a button writes
 * that parameter back.
 */
using System;
using System.Windows.Data;

namespace DSATray
{
    public class RadioBoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            int checkValue = (int)value;
            return parameter != null && (checkValue == int.Parse(parameter.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unchecking returns Binding.DoNothing, which leaves the source unchanged.
            return (value == null || !value.Equals(true)) ? Binding.DoNothing : parameter;
        }
    }
}
