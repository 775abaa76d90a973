/*
 * Binding converter that turns a signal value into a level from 1 for the highest readings to 4
 * for the lowest. It picks dBm or percent thresholds from Shared.DisplayUnit on every call, so
 * changing that setting affects the next conversion. ProvideValue returns the instance itself, so
 * XAML can use it inline as a markup extension without declaring a resource. ConvertBack throws,
 * so bindings that use it must be one-way.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;

namespace norvivia
{
    public class ProgressForegroundConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is formatted to text and parsed again, so a null value or non-numeric text
            // throws. Traced: in dBm, 25 gives 2 and 5 gives 4; in percent, 45 gives 2.
            double val = System.Convert.ToDouble(value.ToString());
            if (Shared.DisplayUnit == "dBm")
            {
                if (val >= 30)
                {
                    return 1;
                }
                else if (val >= 20)
                {
                    return 2;
                }
                else if (val >= 10)
                {
                    return 3;
                }
                return 4;
            }
            else //Percent
            {
                if (val >= 60)
                {
                    return 1;
                }
                else if (val >= 40)
                {
                    return 2;
                }
                else if (val >= 20)
                {
                    return 3;
                }
                return 4;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
