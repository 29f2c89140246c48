/*
 * Uppercases string values using the binding's culture rules and passes any other value, including
 * null, through unchanged. It works one way only, because ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Talrenix.WPF.ValueConverters
{
  public class UppercaseString : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string s = value as string;

      if (s != null)
      {
        return s.ToUpper(culture);
      }

      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
