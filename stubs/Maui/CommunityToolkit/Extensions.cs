// Stand-in for CommunityToolkit.Maui's UseMauiCommunityToolkit and the CommunityToolkit.Maui.Core extensions src/ calls.
// ToObservableCollection, IsZeroOrNaN and HideKeyboardAsync.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>The toolkit needs nothing registered here.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable) => new(enumerable);
    }

    public static class DoubleExtensions
    {
        public static bool IsZeroOrNaN(this double value) => value == 0 || double.IsNaN(value);
    }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    public static class KeyboardExtensions
    {
        /// <summary>There is no soft keyboard here: it is hidden already.</summary>
        public static Task<bool> HideKeyboardAsync(this InputView targetView, CancellationToken token = default) => Task.FromResult(true);
    }
}
