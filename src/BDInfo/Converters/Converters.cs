/*
 * Avalonia binding converters that format times, sizes and bit rates for display. ReportGenerator
 * reuses their static Format methods, so screen and report match. Only IntegerConverter converts
 * back; the others throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace BDInfo.Converters
{
    public class TimeSpanConverter : IValueConverter
    {
        /// <summary>
        /// Seconds as h:mm:ss.fff; for example, 3725.5 gives 1:02:05.500.
        /// </summary>
        public static string Format(double seconds) => TimeSpan.FromSeconds(seconds).ToString(@"h\:mm\:ss\.fff");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TimeSpan time ? time.ToString(@"h\:mm\:ss") : value is double seconds ? Format(seconds) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    public class FileSizeConverter : IValueConverter
    {
        public static string Format(ulong size)
        {
            double value = size;
            var unit = -1;
            // With StreamSizesHR off the loop never runs and the exact byte count is shown with
            // group separators. With it on, 1,572,864 divides twice to give 1.50 MB; units stop at
            // TB.
            while (BDInfoSettings.StreamSizesHR && value >= 1024 && unit < 3)
            {
                value /= 1024;
                unit++;
            }
            return unit < 0 ? size.ToString("N0") : value.ToString("0.00") + " " + "KMGT"[unit] + "B";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ulong size ? Format(size) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    public class IntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            int.TryParse(value as string, out var number) ? number : BindingOperations.DoNothing;
    }

    public class BitrateConverter : IValueConverter
    {
        /// <summary>
        /// Bits per second to whole kbps; for example, 1,234,567 gives 1,235 kbps.
        /// </summary>
        public static string Format(double bitrate) => Math.Round(bitrate / 1000).ToString("N0") + " kbps";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double bitrate ? Format(bitrate) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    public class IsEnabledConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture) =>
            values.All(v => v is bool b ? b : v is int or long or ulong or double && System.Convert.ToDouble(v) > 0);
    }
}
