/*
 * WPF converter that divides by the binding parameter for display and multiplies back, truncating
 * toward zero: 250 with parameter 100 shows as 2.5, and 2.567 goes back as 256. A parameter of 0
 * makes Convert throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ASX_Config.ValueConverters
{
    public class IntToDecimalScaled : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            var input = System.Convert.ToDecimal( value );
            var scale = System.Convert.ToDecimal( parameter );

            return input / scale;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            var input = System.Convert.ToDecimal( value );
            var scale = System.Convert.ToDecimal( parameter );

            return (int)( input * scale );
        }
    }
}
