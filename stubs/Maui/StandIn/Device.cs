// Stand-in only (no MAUI counterpart): what a test reaches or changes on the phone beyond a tap.
// The toolkit popup on screen, and the network state that Connectivity reports.
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;

namespace StandIn;

public static class Popups
{
    /// <summary>The CommunityToolkit popup on screen (ShowPopup), null once it is closed.</summary>
    public static Popup Current { get; internal set; }

    /// <summary>What a popup says: the texts of the labels and buttons it shows, in order.</summary>
    internal static string Describe(Element popup)
    {
        var texts = new List<string>();
        void Walk(IVisualTreeElement element)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            var text = element switch
            {
                Label { FormattedText: { } formatted } => formatted.ToString(),
                Label label => label.Text,
                Button button => button.Text,
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(text))
                texts.Add(text.Trim());
            foreach (var child in element.GetVisualChildren())
                Walk(child);
        }
        Walk(popup);
        return string.Join(" | ", texts);
    }
}

public static class Network
{
    /// <summary>The phone loses or regains the network: Connectivity reports it and raises ConnectivityChanged.</summary>
    public static void SetAccess(NetworkAccess access) => Connectivity.Implementation.Change(access);
}
