/*
 * Copies a BaseDeal's fields into bindable properties for a details view, all at once in the
 * constructor. The coupon flag, terms and product description are read only from the Deal, Coupon
 * and LfpDeal types; any other deal gets false and nulls. The Has and IsNot properties are
 * computed from plain auto-properties that raise no change notice, so they only reflect values set
 * before binding. _LoadData fetches nothing and reports false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Models;

namespace Universal.ViewModels;

/// <summary>
/// Details of a promo deal, a "for me" deal that is not a coupon, a queued deal or an LFP deal.
/// </summary>
public partial class DealDetailsContentVM : BaseVM
{
    [ObservableProperty] private bool _isFavorite;

    public DealDetailsContentVM(BaseDeal deal)
    {
        BaseDeal = deal;

        Title = deal.Title;
        Description = deal.Description;
        // A null date and DateTime.MinValue both mean no expiry. Otherwise the stored value is
        // shown as month/day/four-digit year with "CST" appended and no time-zone conversion; the
        // "/" in the format is the current culture's date separator.
        ExpirationDate = (deal.ExpirationDate == null || deal.ExpirationDate == DateTime.MinValue) ? "No expiration date" : $"Expires: {deal.ExpirationDate:MM/dd/yyyy} CST";
        // Setting the backing field rather than IsFavorite skips the generated PropertyChanged
        // call during construction.
        _isFavorite = deal.IsFavorite;
        IsRedeemed = deal.IsRedeemed;
        UPC = deal.UPC;
        // A string that parses as an absolute URI loads from that address; anything else, such as
        // a bare file name, is treated as a local file.
        ImageSource = Uri.TryCreate(deal.ImageSource, UriKind.Absolute, out Uri uri) ? ImageSource.FromUri(uri) : ImageSource.FromFile(deal.ImageSource);

        (IsCoupon, Terms, ProductDescription) = deal switch
        {
            Deal d => (d.IsCoupon, d.Terms, d.ProductDescription),
            Coupon c => (c.IsCoupon, c.Terms, c.ProductDescription),
            LfpDeal l => (l.IsCoupon, l.Terms, l.ProductDescription),
            _ => (false, null, null)
        };
    }

    public BaseDeal BaseDeal { get; private set; }

    public ImageSource ImageSource { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string ExpirationDate { get; set; }
    public string Terms { get; set; }
    public string ProductDescription { get; set; }
    public string UPC { get; set; }

    public bool IsRedeemed { get; set; }
    public bool IsCoupon { get; set; }

    public bool HasTerms => !string.IsNullOrEmpty(Terms);
    public bool HasDescription => !string.IsNullOrEmpty(Description);
    public bool HasProductDescription => !string.IsNullOrEmpty(ProductDescription);
    public bool IsNotRedeemed => !IsRedeemed;

    protected override Task<bool> _LoadData() => Task.FromResult(false);
}
