using CommunityToolkit.Maui.Core.Extensions;
using Mopups.Pages;
using Mopups.Services;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages.Popups;

public partial class QueuedRedemptionPopup : PopupPage
{
    private int _selectedQuantity;

    public Deal RedemptionDeal { get; private set; }

    public int SelectedQuantity
    {
        get { return _selectedQuantity; }
        set 
        { 
            _selectedQuantity = value; 
            OnPropertyChanged(nameof(SelectedQuantity));
        }
    }

    public ObservableCollection<int> Quantities
    {
        get { return _quantities; }
        set
        {
            _quantities = value;
            OnPropertyChanged(nameof(Quantities));
        }
    }


    [AllowNull]
    public Func<QueuedRedemptionPopup, Task> OnMopupCallbackComplete { get; set; }


    private ObservableCollection<int> _quantities = [];


    public QueuedRedemptionPopup(RedemptionDetailsContentVM vm, Deal redemptionDeal)
    {
        InitializeComponent();

        //Title
        lblTitle.Text = vm.Title;

        //Determine how many redemptions the user can afford
        int pointsNeeded = vm.PointsNeeded;
        // Non-numeric point balances count as 0, which leaves the quantity picker empty.
        int currentPoints = int.TryParse(vm.CurrentPoints, out int value) ? value : 0;

        //Get redemption constraints
        int maxRedemptions = LoadedData.MaxNonFuelRedemptionCount;
        // Instant fuel redemptions have their own cap; a cap of 0 means no limit.
        if (vm.IsInstantFuelRedemption)
        {
            maxRedemptions = LoadedData.MaxFuelRedemptionCount;
        }

        //Calculate max the user can buy
        int affordableRedemptions = currentPoints / pointsNeeded;

        //If maxRedemptions is greater than 0, it means there is a hardlimit on the number of redemptions a user can have
        //In that circumstance, calculate the available amount the user is able to buy, then limit it by the maxRedemptions setting for the promotion
        //Alternatively, if maxRedemptions is 0, that means there is no limit, so we can just buy the maximum amount the user can afford
        int quantity = maxRedemptions > 0 ? Math.Min(maxRedemptions, affordableRedemptions) : affordableRedemptions;

        RedemptionDeal = redemptionDeal;

        //Build T&Cs based on what the user can buy
        StringBuilder termsBuilder = new StringBuilder($"By clicking OK, you are agreeing to redeem {pointsNeeded} points to receive an instant discount ");

        //First line is different depending on whether this is a fuel redemption or not
        if (vm.IsInstantFuelRedemption)
        {
            termsBuilder.Append($"at the fuel pump ");
        }

        //Second line is different if the user is allowed to buy more than 1 redemption
        if (quantity == 1)
        {
            termsBuilder.Append("on your next visit.");
        }
        else
        {
            termsBuilder.Append("on your next visit. You may request multiple redemptions to stack this offer.");
        }

        // Two line breaks set the question apart from the terms.
        termsBuilder.AppendLine();
        termsBuilder.AppendLine();
        termsBuilder.AppendLine($"How many redemptions would you like to use? (Max: {quantity})");

        lblTerms.Text = termsBuilder.ToString();

        //Add amounts affordable to the picker list
        Quantities = Enumerable.Range(1, quantity).ToObservableCollection();
        // Quantities runs 1..quantity, e.g. 950 points, 300 needed and a cap of 2 give 3
        // affordable, limited to [1, 2].
        SelectedQuantity = 1;

        // The page is its own binding source, so the picker reads Quantities and SelectedQuantity
        // through the change notifications above.
        BindingContext = this;
    }


    //Default Ok / Cancel Buttons
    private async void OkButton_Clicked(object sender, EventArgs e)
    {
        // OK leaves the popup open; the callback gets this page to read SelectedQuantity and
        // RedemptionDeal and handle closing.
        await OnMopupCallbackComplete.Invoke(this);
    }

    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        // 0 is never in Quantities, so a reader of SelectedQuantity after the pop can tell a
        // cancel from a choice.
        SelectedQuantity = 0;
        await MopupService.Instance.PopAsync(true);
    }
}
