// Stand-in for the CommunityToolkit.Maui value converters that src/ uses (CommunityToolkit.Maui.Converters).
// They convert for real.
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b ? !b : false;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b ? !b : false;
    }

    /// <summary>True for a string that is neither null nor empty (one way).</summary>
    public class IsStringNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Image bytes to an image source (one way).</summary>
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public ImageSource ConvertFrom(byte[] value, CultureInfo culture = null) =>
            value == null ? null : ImageSource.FromStream(() => new MemoryStream(value));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ConvertFrom(value as byte[], culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
