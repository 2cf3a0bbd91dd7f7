/*
 * Backs the home screen by fetching two deal lists, top deals and deals for me, from the shared
 * web client and mapping each raw deal to a ForMeDeal, Coupon, Rebate or Deal. Every full load
 * (_LoadData, LoadDataSynchronously, RefreshData) runs both list loaders concurrently and only
 * then calls SyncFavoriteDeals, which marks each shown deal against the shell's wallet deals. The
 * other methods set the points, notifications, greeting, alternate-logo and P+ properties from the
 * shared _currentShell and Utilities.LoadedData state. An AgeVerifiedMessage triggers a fresh
 * load.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Enums;
using Universal.Events;
using Universal.Models;
using Universal.Services;
using Universal.Utilities;
using Platform = Microsoft.Maui.ApplicationModel.Platform;

namespace Universal.ViewModels
{
public partial class HomeVM : BaseVM
{
	/// <summary>
	/// TestMode is read once here. Both lists start empty so the loaders can Clear and refill them
	/// in place, and the view keeps the same collection instances.
	/// </summary>
	public HomeVM()
	{
        TestMode = Utilities.LoadedData.TestUserLogin;

		_myTopDeals = [];
        _dealsForMe = [];

		// The default WeakReferenceMessenger holds this recipient weakly, so the registration
		// alone does not keep the view model alive.
		WeakReferenceMessenger.Default.Register<AgeVerifiedMessage>(this, HandleAgeVerifiedMessage);
    }

    #region Observable fields
    [ObservableProperty]
	private ObservableCollection<BaseDeal> _myTopDeals;

	[ObservableProperty]
	private ObservableCollection<BaseDeal> _dealsForMe;

	[ObservableProperty]
	private bool _hasNotifications;

	[ObservableProperty]
	private bool userSignedIn;

	[ObservableProperty]
	private bool _refreshBusy;

	[ObservableProperty]
	private bool _has21Plus;

	[ObservableProperty]
	public int _currentPoints;

	[ObservableProperty]
	private bool _displayPoints;

	[ObservableProperty]
	private bool _displayGreeting;

    /// <summary>
    /// The initializer reads the greeting only once, when the object is constructed, so later
    /// changes to LoadedData.GreetingSubtext do not reach this property.
    /// </summary>
    [ObservableProperty]
    private string _greetingSubtext = Utilities.LoadedData.GreetingSubtext;

    [ObservableProperty]
	private ImageSource _alternateHomeLogo;

	[ObservableProperty]
	private bool _useAltHomeLogo;

	[ObservableProperty]
	private bool _testMode;

	[ObservableProperty]
	private bool _showPPlus;

	[ObservableProperty]
	private TalrizoDigitalAsset _pPlus = new();
	#endregion

	/// <summary>
	/// Returns false instead of throwing when any loader fails. SyncFavoriteDeals must run after
	/// WhenAll because both loaders replace their list contents with newly mapped objects, and
	/// those start without favorite flags.
	/// </summary>
	protected override async Task<bool> _LoadData()
	{
		try
        {
			Has21Plus = Utilities.StaticUtilities.Has21Plus();

			Task[] tasks = [LoadTopDeals(), LoadDealsForMe()];

			// The location fetch is added only when no initial locations are cached. For example,
			// a null list or a count of 0 gives three concurrent tasks, and a count of 2 gives
			// two.
			if (Utilities.LoadedData.initialLocations == null || Utilities.LoadedData.initialLocations.Count == 0)
				tasks = tasks.Append(_currentShell.GetUserLocationData()).ToArray();

			await Task.WhenAll(tasks);

			SyncFavoriteDeals();

			return true;
		}
		catch (Exception ex)
		{
			Utilities.StaticUtilities.DebugMessage(ex);

			return false;
        }
	}

    private void HandleAgeVerifiedMessage(object recipient, AgeVerifiedMessage message)
    {
		// The task is discarded. _LoadData catches its own exceptions, so nothing surfaces here.
		_ = _LoadData();
    }

    /// <summary>
    /// Fire-and-forget variant with no location fetch. It marks the view loaded before awaiting and
    /// resets the flag only if loading throws.
    /// </summary>
    public async void LoadDataSynchronously()
    {
		_isLoaded = true;

		try
        {
			Has21Plus = Utilities.StaticUtilities.Has21Plus();
			await Task.WhenAll(LoadTopDeals(), LoadDealsForMe());
			SyncFavoriteDeals();
		}
		catch (Exception ex)
		{
			Utilities.StaticUtilities.DebugMessage(ex);

			_isLoaded = false;
		}
	}

	public async Task RefreshData()
	{
		// _isLoaded stays false for the whole refresh and becomes true only after both lists load.
		// RefreshBusy is cleared even on failure because the catch swallows the exception.
		_isLoaded = false;
		RefreshBusy = true;

		// Forces the method to yield after RefreshBusy is set, so the caller resumes before the
		// network calls begin.
		await Task.Delay(1);

		try
		{
			await Task.WhenAll(LoadTopDeals(), LoadDealsForMe());

			SyncFavoriteDeals();
			_isLoaded = true;
		}
		catch (Exception ex)
		{
			Utilities.StaticUtilities.DebugMessage(ex);
		}

		RefreshBusy = false;
	}

	public async Task UpdatePointsAndNotifications(bool signedIn)
	{
		if (signedIn)
		{
			if (Utilities.LoadedData.ShowPoints)
			{
				await _currentShell.UpdateCurrentPoints();

				// A missing user, missing points or a non-numeric string such as "abc" all give 0
				// points.
				CurrentPoints = int.TryParse(_currentShell.CardMemberUser?.CurrentPoints ?? string.Empty, out int points) ? points : 0;
			}

			await _currentShell.HandleNotifications();

			HasNotifications = true;
			DisplayPoints = Utilities.LoadedData.ShowPoints;
		}
		else
		{
			HasNotifications = false;
			CurrentPoints = 0;
			DisplayPoints = false;
		}

		// A non-blank greeting overrides the points display in every branch, so it is checked
		// after the signed-in logic.
		if (!string.IsNullOrWhiteSpace(Utilities.LoadedData.GreetingSubtext))
		{
			DisplayGreeting = true;
			DisplayPoints = false;
		}
	}

	public void HandleNewLogo()
	{
		// Only the first stored base64 logo is used. An empty list clears the logo and hides it.
		if (Utilities.LoadedData.AlternateHomeLogoBase64s.Count > 0)
		{
			byte[] imageBytes = Convert.FromBase64String(Utilities.LoadedData.AlternateHomeLogoBase64s.First());

			var converter = new ByteArrayToImageSourceConverter();

			AlternateHomeLogo = (ImageSource)converter.ConvertFrom(imageBytes, null);
			UseAltHomeLogo = true;
		}
		else
		{
			AlternateHomeLogo = null;
			UseAltHomeLogo = false;
		}
	}

	public async Task HandlePPlus()
	{

		TalrizoDigitalAsset pPlusHtml;

		// P+ needs a card member, tobacco content turned on, and an EAIV status of Authenticated.
		// If any check fails, the asset is reset and hidden.
		bool isEligible = _currentShell.CardMemberUser != null && Utilities.LoadedData.ShowTobacco && await Utilities.StaticUtilities.GetTalrizoEaivStatus(_currentShell.CardMemberUser) == TalrizoEaivStatuses.Authenticated;

		if (!isEligible)
		{
			PPlus = new TalrizoDigitalAsset();
			ShowPPlus = false;
			return;
		}

		pPlusHtml = await GetModalHtml();

		// GetModalHtml returns an empty asset on every failure path, so an empty NonmodalHtml
		// means there is nothing to show.
		if (string.IsNullOrEmpty(pPlusHtml.NonmodalHtml))
		{
			PPlus = new TalrizoDigitalAsset();
			ShowPPlus = false;
			return;
		}

		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			// On iOS the HTML fragment is wrapped in a full document with a fixed-scale viewport.
			pPlusHtml.NonmodalHtml = "<!DOCTYPE html>" +
                "<html><head> <meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/> <title>Talrizo Deals</title></head><body>" +
                pPlusHtml.NonmodalHtml +
                "</body></html>";
		}

		ShowPPlus = true;
		PPlus = pPlusHtml;

        // The impression event is recorded only after the asset is actually shown.
        Utilities.StaticUtilities.RegisterDigitalDataEvent("Impression", _currentShell, "", "Home", $"{pPlusHtml.TalrizoDigitalAssetId}", "P+");
    }

	/// <summary>
	/// Returns an empty asset when signed out, when the response has no NonmodalHtml, or when the
	/// call throws. Callers therefore never get null from this method.
	/// </summary>
	private async Task<TalrizoDigitalAsset> GetModalHtml()
	{
		if (!_currentShell.SignedIn)
			return new TalrizoDigitalAsset();

		string cardNumber = _currentShell.CardMemberUser.CardNumber;

		try
		{
			var modal = await WebClients.SharedClient.GetTalrizoDigitalAssetByCardNumber(cardNumber);

			if (string.IsNullOrEmpty(modal.NonmodalHtml))
			{
				return new TalrizoDigitalAsset();
			}
			else
			{
				return modal;
			}
		}
		catch (Exception e)
		{
			Utilities.StaticUtilities.DebugMessage(e.Message);

			return new TalrizoDigitalAsset();
		}
	}

	public void ToggleSavedDeal(int? id, DealTypes dealType, bool isFavorite)
	{
		// Null, zero and negative ids are ignored.
		if (id == null || id <= 0)
			return;

		// A deal matches only when both Id and DealType are equal, and a deal appearing in both
		// lists is updated in both.
		var dealReference = DealsForMe.SingleOrDefault(x => x.Id == id && x.DealType == dealType);

		if (dealReference != null)
			dealReference.IsFavorite = isFavorite;

		dealReference = MyTopDeals.SingleOrDefault(x => x.Id == id && x.DealType == dealType);

		if (dealReference != null)
			dealReference.IsFavorite = isFavorite;

	}

	#region Deal list data
	public async Task LoadTopDeals()
	{
		int accountId = Utilities.StaticUtilities.StaticAccountIdInt;

		// A missing user or a non-numeric CardID becomes card id 0.
		if (!int.TryParse(_currentShell.CardMemberUser?.CardID, out int cardId))
            cardId = 0;

        var tobaccoVerified = _currentShell.CardMemberUser != null && Utilities.LoadedData.ShowTobacco && await Utilities.StaticUtilities.GetTalrizoEaivStatus(_currentShell.CardMemberUser) == TalrizoEaivStatuses.Authenticated;
        App.DeviceSpecRepo.TryGetDeviceSpecValue("AlcoholAgeVerified", out var alcoholAgeVerified);
        // Alcohol counts as verified through the device flag "YES" or through tobacco
        // verification. For example, with ShowAlcohol on, a flag of "NO" and an Authenticated
        // tobacco status, the result is true.
        var alcoholVerified = _currentShell.CardMemberUser != null && Utilities.LoadedData.ShowAlcohol && (alcoholAgeVerified == "YES" || tobaccoVerified);

        var deals = await WebClients.SharedClient.GetTopDeals(cardId, accountId, tobaccoVerified, alcoholVerified);

		// The list is cleared before the empty check, so an empty or null response empties the
		// list.
		MyTopDeals.Clear();

		if (deals == null || !deals.Any()) return;

        foreach (var deal in deals)
		{
            if (deal.RemoveFromWallet)
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.PromotionId, DealTypes.PromoDeal));

            // Rebates are reclassified first so the type dispatch below maps them with Rebate.
            if (deal.IsRebate())
                deal.DealType = DealTypes.RebateDeal;

            // Later deals whose PromotionId is already in the list are skipped.
            if (MyTopDeals.FirstOrDefault(x => x.Id == deal.PromotionId) is not null) continue;

            if (deal.DealType is DealTypes.ForMeDeal)
                MyTopDeals.Add(ForMeDeal.MapFromSyrenoAppDeal(deal));
            else if (deal.DealType is DealTypes.Coupons)
                MyTopDeals.Add(Coupon.MapFromSyrenoAppDeal(deal));
            else if (deal.DealType is DealTypes.RebateDeal)
                MyTopDeals.Add(Rebate.MapFromSyrenoAppDeal(deal));
            else
                MyTopDeals.Add(Deal.MapFromSyrenoAppDeal(deal));
        }
    }

	/// <summary>
	/// Same verification flow as LoadTopDeals, but the call takes no account id.
	/// </summary>
	public async Task LoadDealsForMe()
	{
		if (!int.TryParse(_currentShell.CardMemberUser?.CardID, out int cardId))
			cardId = 0;

        var tobaccoVerified = _currentShell.CardMemberUser != null && Utilities.LoadedData.ShowTobacco && await Utilities.StaticUtilities.GetTalrizoEaivStatus(_currentShell.CardMemberUser) == TalrizoEaivStatuses.Authenticated;
        App.DeviceSpecRepo.TryGetDeviceSpecValue("AlcoholAgeVerified", out var alcoholAgeVerified);
        var alcoholVerified = _currentShell.CardMemberUser != null && Utilities.LoadedData.ShowAlcohol && (alcoholAgeVerified == "YES" || tobaccoVerified);

        var homeScreenPromotions = await WebClients.SharedClient.GetHomePromotions(cardId, tobaccoVerified, alcoholVerified);
		
		DealsForMe.Clear();

        if (homeScreenPromotions == null || !homeScreenPromotions.Any()) return;

        foreach (var deal in homeScreenPromotions)
		{
			if (deal.RemoveFromWallet)
				WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.PromotionId, deal.DealType != default ? deal.DealType : DealTypes.PromoDeal));

            if (deal.IsRebate())
                deal.DealType = DealTypes.RebateDeal;

			BaseDeal mappedDeal = deal.DealType switch
			{
				DealTypes.ForMeDeal => ForMeDeal.MapFromSyrenoAppDeal(deal),
				DealTypes.Coupons => Coupon.MapFromSyrenoAppDeal(deal),
				DealTypes.RebateDeal => Rebate.MapFromSyrenoAppDeal(deal),
				_ => Deal.MapFromSyrenoAppDeal(deal),
			};

			// Queued deals are dropped, and a later deal with an Id already in the list is
			// skipped.
			if (mappedDeal is not null && mappedDeal.DealType != DealTypes.QueuedDeal && DealsForMe.FirstOrDefault(x => x.Id == mappedDeal.Id) is null)
				DealsForMe.Add(mappedDeal);
        }
    }

    public void SyncFavoriteDeals()
    {
        // When signed out or the wallet is null or empty, every shown deal is unmarked.
        if (!_currentShell.SignedIn || _currentShell.WalletDeals == null || !_currentShell.WalletDeals.Any())
        {
            foreach (var deal in MyTopDeals)
                deal.IsFavorite = false;

            foreach (var deal in DealsForMe)
                deal.IsFavorite = false;
        }
        else
        {
            foreach (var deal in MyTopDeals)
                deal.IsFavorite = _currentShell.WalletDeals.Exists(x => x.Id == deal.Id && x.DealType == deal.DealType);

            foreach (var deal in DealsForMe)
                deal.IsFavorite = _currentShell.WalletDeals.Exists(x => x.Id == deal.Id && x.DealType == deal.DealType);
        }
    }
    #endregion


}
}
