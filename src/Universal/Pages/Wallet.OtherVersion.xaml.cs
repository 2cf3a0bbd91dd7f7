/*
 * Handles the loyalty card button and location changes for the wallet page. A tap shows an alert
 * when no loyalty account is linked; otherwise it navigates to AccountSettings with a
 * "FromWalletPage" parameter. A property change named "CurrentLocation" takes the selected
 * campaign's background brush and shows the progress tics only when there is no brush.
 */
namespace Universal.Pages;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using Universal;
using Universal.Models;
using Universal.ViewModels;
using CommunityToolkit.Maui.Core.Primitives;
using PatronPoints;
using Android.Views;

/// <summary>
/// The page that displays the Wallet to the user.
/// </summary>
public partial class Wallet : ContentPage
{

    /// <summary>
    /// Handles the Clicked event of the LoyaltyCardButton control.
    /// </summary>
    public async void LoyaltyCardButton_Clicked(object? sender, EventArgs e)
    {
        // The literal "Not Connected" in Settings.LoyaltyID marks an unlinked account, so the
        // alert is shown and the early return skips navigation.
        if (Settings.LoyaltyID == "Not Connected")
        {
            await DisplayAlert("Not Connected", "Please log in or ask for a loyalty card in the Account and Settings page", "OK");

            return;
        }
        // The parameter is passed as the string "false", not as a bool.
        await Shell.Current.GoToAsync(nameof(AccountSettings), new Dictionary<string, object>
           {
               {"FromWalletPage", "false" }
           });
    }

    async void LocationChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "CurrentLocation")
        {
            BackgroundBrush = CampaignService.SelectedCampaign?.BackgroundBrush;
            // The expression reduces to BackgroundBrush == null, so the tics show when no campaign
            // is selected or the campaign has no brush.
            ProgressBarTics.IsVisible = true ? BackgroundBrush == null : false;
        }
    }
}
