/*
 * Negates a bool in both binding directions. Convert throws unless the target type is exactly
 * bool, while ConvertBack does not check it. A null or non-bool value fails the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Talrenix.WPF.ValueConverters
{
  public class BooleanInverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (targetType != typeof(bool))
      {
        throw new InvalidOperationException("Target type must be bool");
      }

      return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return !(bool)value;
    }
  }
}
