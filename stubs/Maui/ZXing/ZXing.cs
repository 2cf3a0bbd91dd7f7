// Stand-in for ZXing.Net.Maui (BarcodeFormat) and ZXing.Net.Maui.Controls (BarcodeGeneratorView, UseBarcodeReader).
// A barcode view that holds the value and format it shows.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
    [Flags]
    public enum BarcodeFormat { Code128 = 16, Ean13 = 128, QrCode = 2048, UpcA = 16384 }
}

namespace ZXing.Net.Maui.Controls
{
    public class BarcodeGeneratorView : View
    {
        public BarcodeFormat Format { get => Get(BarcodeFormat.QrCode); set => Set(value); }
        public string Value { get => Get<string>(); set => Set(value); }
    }

    public static class AppHostBuilderExtensions
    {
        /// <summary>The barcode views need nothing registered here.</summary>
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }
}
