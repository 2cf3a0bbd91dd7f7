using CommunityToolkit.Maui.Views;
using Universal.Utilities;

namespace Universal.Pages.Popups;

// The member's loyalty card, opened from Home's loyalty card button: the card images that AppShell.OnSignIn
// loaded into LoadedData.RewardCardBase64s, and the card number.
public partial class LoyaltyCard : Popup
{
    private static AppShell _currentShell => Shell.Current as AppShell;

    public LoyaltyCard(IMauiContext mauiContext)
    {
        InitializeComponent();

        var cardNumber = _currentShell?.CardMemberUser?.CardNumber;
        lblCardNumber.Text = string.IsNullOrEmpty(cardNumber) ? "Please sign in to view your loyalty card." : cardNumber;

        foreach (var base64 in LoadedData.RewardCardBase64s ?? [])
        {
            if (string.IsNullOrWhiteSpace(base64))
                continue;

            try
            {
                // Plain base64, or a data URL ("data:image/png;base64,...").
                var bytes = Convert.FromBase64String(base64[(base64.IndexOf(',') + 1)..]);

                vslCards.Add(new Image
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(bytes)),
                    WidthRequest = 280,
                    Aspect = Aspect.AspectFit
                });
            }
            catch (FormatException ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
        }
    }

    private async void Close_Clicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }
}
