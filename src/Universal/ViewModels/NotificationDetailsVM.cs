/*
 * Prepares a single notification for display. SetNotification supplies it; _LoadData then checks
 * whether it is a P+ notification and fetches its digital asset, looks up the linked deal when a
 * promotion id is present, and derives the coupon, promo, redeemed and expired flags and the user
 * message. The flags are set in order because SetNotificationMessage reads IsRedeemed, IsCoupon
 * and IsExpired. UseCoupon reports use of the loaded deal's coupon to the server.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Enums;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels;

public partial class NotificationDetailsVM: BaseVM
{
    [ObservableProperty]
    private Notification notification;

    [ObservableProperty]
    private Deal notificationDeal;

    [ObservableProperty]
    private string notificationMessage;

    [ObservableProperty]
    private bool isPPlus;

    [ObservableProperty]
    private bool isPromo;

    [ObservableProperty]
    private bool isCoupon;

    [ObservableProperty]
    private bool isRedeemed;

    [ObservableProperty]
    private bool isExpired;

    [ObservableProperty]
    private bool isRedeemedOrExpired;

    /// <summary>
    /// Replaced only when the loaded notification is a P+ one; an empty asset means there is
    /// nothing to show.
    /// </summary>
    public TalrizoDigitalAsset PPlus = new();

    public NotificationDetailsVM() : base()
    {

    }

    protected override async Task<bool> _LoadData()
    {
        // Cleared first so that a notification without a promotion never shows the previous deal.
        NotificationDeal = null;

        // This is a case-sensitive keyword match against both the title and the body.
        IsPPlus = Notification.Title.Contains(LoadedData.PPlusNotificationKeyword) || Notification.BodyText.Contains(LoadedData.PPlusNotificationKeyword);
        if (IsPPlus)
        {
            PPlus = await GetPPlusHtmlForDevice();
            StaticUtilities.RegisterDigitalDataEvent("Viewed", _currentShell, "", "NotificationDetails", $"{PPlus.TalrizoDigitalAssetId}", "P+");
        }

        var promotionId = Notification?.PromotionId ?? 0;
        if (promotionId > 0)
        {
            // A CardID that is not an integer is sent as 0.
            if (!int.TryParse(_currentShell.CardMemberUser.CardID, out int cardId))
            {
                cardId = 0;
            }
            var deviceId = _currentShell.DeviceId;
            var param = new DealDetailParam
            {
                AccountId = StaticUtilities.StaticAccountIdInt,
                CardId = cardId,
                DeviceId = deviceId,
                PromotionId = promotionId,
            };
            var result = await SharedClient.GetDealDetails(param);
            NotificationDeal = Deal.MapFromSyrenoAppDeal(result);
        }

        IsCoupon = NotificationDeal?.IsCoupon ?? false;
        // With no deal, both IsCoupon and IsPromo are false: the negated null-propagated value is
        // null and falls back to false.
        IsPromo = !NotificationDeal?.IsCoupon ?? false;
        IsRedeemed = NotificationDeal?.IsRedeemed ?? false;
        // A P+ notification for a user without 21+ access is treated as redeemed, which produces
        // the "not available" message.
        if (IsPPlus && !StaticUtilities.Has21Plus())
        {
            IsRedeemed = true;
        }
        IsExpired = GetIsExpired();
        IsRedeemedOrExpired = IsRedeemed || IsExpired;

        NotificationMessage = SetNotificationMessage();

        return true;
    }

    private bool GetIsExpired()
    {
        // A missing or MinValue expiration counts as never expiring; otherwise it is compared with
        // the local current time.
        if (NotificationDeal?.ExpirationDate is not null && NotificationDeal.ExpirationDate != DateTime.MinValue)
        {
            var now = DateTime.Now;
            return now > NotificationDeal.ExpirationDate;
        }
        return false;
    }

    /// <summary>
    /// async void cannot be awaited by callers, so every failure, including a missing deal, is
    /// caught and logged here.
    /// </summary>
    public async void UseCoupon()
    {
        try
        {
            var deviceId = _currentShell.DeviceId;
            if (!int.TryParse(_currentShell.CardMemberUser.CardID, out int cardId))
            {
                cardId = 0;
            }

            var usage = new CouponUsageProprietary
            {
                CardId = cardId,
                DeviceId = deviceId,
                PromotionId = NotificationDeal.Id,
                AccountId = StaticUtilities.StaticAccountIdInt,
                UsedDate = DateTime.Now,
            };

            await SharedClient.ProprietaryUseCoupon(usage);
        }
        catch (Exception e)
        {
            StaticUtilities.DebugMessage(e);
        }
    }

    public void SetNotification(Notification notification)
    {
        // A null notification leaves the current state unchanged.
        if(notification is null)
        {
            return;
        }

        ResetParameters();
        Notification = notification;
        // Clearing _isLoaded makes the next load rebuild the view; IsRedeemed and IsExpired are
        // not reset here because _LoadData recomputes them.
        _isLoaded = false; 
    }

    private void ResetParameters()
    {
        IsCoupon = false;
        IsPromo = false;
        IsPPlus = false;
        NotificationMessage = string.Empty;
    }


    private string SetNotificationMessage()
    {
        var message = string.Empty;
        // Redeemed takes priority over expiry; promos and notifications without a deal get an
        // empty message.
        if (IsRedeemed)
        {
            message = "This coupon is not available at this time.";
        }
        else if (NotificationDeal is not null && IsCoupon)
        {
            if (IsExpired)
            {
                var date = NotificationDeal!.ExpirationDate!.Value.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
                var time = NotificationDeal!.ExpirationDate!.Value.ToString("h:mm tt");
                message = $"This coupon has expired on {date} at {time}.";
            }
            else
            {
                message = "Once you press 'USE COUPON', you must present this coupon to the cashier, and cannot redeem it again.";
            }
        }

        return message;
    }

    public async Task<TalrizoDigitalAsset> GetPPlusHtmlForDevice()
    {
        // An empty asset is returned unless a card member exists, LoadedData.ShowTobacco is true
        // and the EAIV status is Authenticated.
        if ( _currentShell.CardMemberUser is null
            || !LoadedData.ShowTobacco
            || await StaticUtilities.GetTalrizoEaivStatus(_currentShell.CardMemberUser) !=  TalrizoEaivStatuses.Authenticated)
        {
            return new TalrizoDigitalAsset();
        }

        var asset = await GetModalHtml();
        if(String.IsNullOrEmpty(asset.NonmodalHtml))
        {
            return new TalrizoDigitalAsset();
        }

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS the HTML fragment is wrapped in a full page with a fixed-scale viewport.
            asset.NonmodalHtml = "<!DOCTYPE html><html><head> "+
                "<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/> " +
                "<title>Talrizo Deals</title>"+
                "</head><body>" +
                asset.NonmodalHtml +
                "</body></html>";
        }

        return asset;
    }

    private async Task<TalrizoDigitalAsset> GetModalHtml()
    {
        // A signed-out user, an empty NonmodalHtml or any request failure all result in an empty
        // asset.
        if (!_currentShell.SignedIn)
        {
            return new TalrizoDigitalAsset();
        }

        var cardNumber = _currentShell.CardMemberUser.CardNumber;
        try
        {
            var retVal = await WebClients.SharedClient.GetTalrizoDigitalAssetByCardNumber(cardNumber);
            if(string.IsNullOrEmpty(retVal.NonmodalHtml))
            {
                return new TalrizoDigitalAsset();
            }
            return retVal;
        } 
        catch (Exception e)
        {
            StaticUtilities.DebugMessage(e.Message);
            return new TalrizoDigitalAsset();
        }
    }
}
