using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Dispatching;
using Universal.Models;
using Universal.Utilities;

namespace Universal.ViewModels;

/// <summary>
/// Details of a coupon (or a "for me" deal that is a coupon): whether it can still be used and, once used,
/// the countdown during which the barcode is shown to the cashier.
/// </summary>
public partial class CouponDetailsContentVM : BaseVM
{
    [ObservableProperty] private bool _isFavorite;
    [ObservableProperty] private bool _isRedeemed;
    [ObservableProperty] private string _errorMessage = string.Empty;
    [ObservableProperty] private int _minutesRemaining;
    [ObservableProperty] private int _secondsRemaining;

    /// <summary>
    /// How long a used coupon stays on screen.
    /// </summary>
    public readonly int timerDurationMinutes = 10;

    private readonly int _typeId;

    public CouponDetailsContentVM(Coupon coupon)
    {
        BaseDeal = coupon;

        Id = coupon.Id;
        Title = coupon.Title;
        Description = coupon.Description;
        ExpirationDate = (coupon.ExpirationDate == null || coupon.ExpirationDate == DateTime.MinValue) ? "No expiration date" : $"Expires: {coupon.ExpirationDate:MM/dd/yyyy} CST";
        IsCoupon = coupon.IsCoupon;
        _isFavorite = coupon.IsFavorite;
        _isRedeemed = coupon.IsRedeemed;
        ProductDescription = coupon.ProductDescription;
        Terms = coupon.Terms;
        UPC = coupon.UPC;
        ImageSource = Uri.TryCreate(coupon.ImageSource, UriKind.Absolute, out Uri uri) ? ImageSource.FromUri(uri) : ImageSource.FromFile(coupon.ImageSource);
        _typeId = coupon.TypeId;

        _minutesRemaining = timerDurationMinutes;
    }

    public BaseDeal BaseDeal { get; private set; }

    public int Id { get; set; }
    public ImageSource ImageSource { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string ExpirationDate { get; set; }
    public string Terms { get; set; }
    public string ProductDescription { get; set; }
    public string UPC { get; set; }

    public bool IsCoupon { get; set; }
    public bool IsNotCoupon => !IsCoupon;
    public bool HasTerms => !string.IsNullOrEmpty(Terms);
    public bool HasDescription => !string.IsNullOrEmpty(Description);
    public bool HasProductDescription => !string.IsNullOrEmpty(ProductDescription);

    public IDispatcherTimer Timer { get; set; }

    /// <summary>
    /// True when this device may still use the coupon (its type limits how often); otherwise <see cref="ErrorMessage"/> says why.
    /// </summary>
    public bool IsCouponAvailable()
    {
        if (!IsCoupon || IsRedeemed)
            return false;

        try
        {
            bool usable = StaticUtilities.IsCouponUsable(Id, _typeId, _currentShell?.DeviceId ?? 0, out string errorMessage);
            ErrorMessage = errorMessage;
            return usable;
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
            return false;
        }
    }

    protected override Task<bool> _LoadData() => Task.FromResult(false);
}
