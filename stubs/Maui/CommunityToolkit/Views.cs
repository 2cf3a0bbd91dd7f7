// Stand-in for CommunityToolkit.Maui's Popup and ShowPopup (CommunityToolkit.Maui.Views).
// A popup shown prints one line with what it says and stays open, as StandIn.Popups.Current, until it is closed.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        public bool CanBeDismissedByTappingOutsideOfPopup { get => Get(true); set => Set(value); }

        public Task CloseAsync(CancellationToken token = default)
        {
            if (!ReferenceEquals(StandIn.Popups.Current, this))
                throw new InvalidOperationException($"Unable to close {GetType().Name}: it is not shown");
            StandIn.Popups.Current = null;
            StandIn.Log.Write($"[popup] close {GetType().Name}");
            return Task.CompletedTask;
        }

        /// <summary>Shown over the page, whose resources and BindingContext it shares.</summary>
        internal void Open(Page page)
        {
            Parent = page;
            StandIn.Popups.Current = this;
            StandIn.Log.Write($"[popup] {GetType().Name}: {StandIn.Popups.Describe(this)}");
        }
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page; it does not wait for it to close.</summary>
        public static void ShowPopup(this Page page, Popup popup) => popup.Open(page);
    }
}
