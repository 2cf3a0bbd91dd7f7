/*
 * Copies a rebate's fields into display properties once, in the constructor, and adds computed
 * flags such as HasTerms and IsNotCoupon for bindings. The deal's UrlLink field carries both the
 * external link and an optional button label. NavigateToUrl opens that link in the system browser.
 * Nothing is loaded afterwards.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Universal.ViewModels
{
    public partial class RebateDetailsContentVM : BaseVM
    {
        public bool WalletCompatibleFlag { get; set; } = true;
        [ObservableProperty] private bool _isFavorite;

        public RebateDetailsContentVM(Rebate deal)
        {
            BaseDeal = deal;

            Title = deal.Title;
            Description = deal.Description;
            Subtext = deal.Subtext;
            // A null or DateTime.MinValue date shows "No expiration date"; otherwise the date is
            // formatted month/day/year with "CST" appended as text, with no time zone conversion.
            ExpirationDate = (deal.ExpirationDate == null || deal.ExpirationDate == DateTime.MinValue) ? "No expiration date" : $"Expires: {deal.ExpirationDate:MM/dd/yyyy} CST";
            IsCoupon = deal.IsCoupon;
            // Set through the backing field, so no change notification fires during construction.
            _isFavorite = deal.IsFavorite;
            IsLocal = deal.IsLocal;
            IsRedeemed = deal.IsRedeemed;
            ProductDescription = deal.ProductDescription;
            Terms = deal.Terms;
            UPC = deal.UPC;
            // An absolute URI is passed as a Uri and any other value as a plain string, each
            // converted to ImageSource implicitly.
            ImageSource = Uri.TryCreate(deal.TopPromoImageFile, UriKind.Absolute, out _) ? new Uri(deal.TopPromoImageFile) : deal.TopPromoImageFile;

            WalletCompatibleFlag = deal.WalletCompatibleFlag;

            NavigateButtonText = "NAVIGATE TO EXTERNAL OFFER";

            // Split always yields at least one element. A value "u|Shop now" sets UrlLink to "u"
            // and the button text to "Shop now". Without a '|', the default text stays, and an
            // empty first part leaves UrlLink null.
            var externalLinks = deal.UrlLink.Split('|');

            if (externalLinks.Length > 0 && !string.IsNullOrEmpty(externalLinks[0]))
            { UrlLink = externalLinks[0]; }

            if (externalLinks.Length > 1 && !string.IsNullOrEmpty(externalLinks[1]))
            { NavigateButtonText = externalLinks[1]; }

        }

        public BaseDeal BaseDeal { get; private set; }

        public string NavigateButtonText { get; set; }
        public ImageSource ImageSource { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Subtext { get; set; }
        public string ExpirationDate { get; set; }
        public string Terms { get; set; }
        public string ProductDescription { get; set; }
        public string UPC { get; set; }
        public string UrlLink { get; set; }

        public bool IsLocal { get; set; }
        public bool IsRedeemed { get; set; }

        public bool IsCoupon { get; set; }
        /// <summary>
        /// Computed from plain auto-properties, which raise no change notifications when set later.
        /// </summary>
        public bool IsNotCoupon => !IsCoupon;
        public bool HasTerms => !string.IsNullOrEmpty(Terms);
        public bool HasDescription => !string.IsNullOrEmpty(Description);
        public bool HasProductDescription => !string.IsNullOrEmpty(ProductDescription);
        public bool IsNotRedeemed => !IsRedeemed;

        public async void NavigateToUrl()
        {
            await Browser.Default.OpenAsync(UrlLink);
        }


        protected override async Task<bool> _LoadData()
        { return false; }
    }
}
