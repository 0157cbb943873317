/*
 * Two one-way WPF binding converters: one turns a bool into a Visibility with optional inversion,
 * the other turns a millisecond Unix timestamp into a local time string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalviTra
{
    /// <summary>
    /// true 显示；参数 "!" 时反过来
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool counts as false, and the "!" parameter flips the result. So true with
            // "!" gives Collapsed, and null with "!" gives Visible.
            return (value is bool shown && shown) != ("!".Equals(parameter)) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 毫秒时间戳显示为本地时间
    /// </summary>
    public class TimeStampConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed long. For example, 0 shows 1970-01-01 00:00 shifted into
            // the local time zone.
            return DateTimeOffset.FromUnixTimeMilliseconds((long)value).LocalDateTime.ToString("yyyy-MM-dd HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
