/*
 * Common base of Deal, Coupon and CardClub. It holds the shared display fields, three observable
 * flags the views bind to, and a DealType that each subclass stores. The subclass mappers fill
 * these from API DTOs and build the UPC through UpcFromPLUCode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Enums;
using Universal.Utilities;

namespace Universal.Models
{
    public abstract partial class BaseDeal : ObservableObject
    {
        /// <summary>
        /// The generated IsFavorite, IsEnabled and IsLoading properties raise PropertyChanged, so
        /// toggles such as the wallet button update any bound view.
        /// </summary>
        [ObservableProperty] private bool isFavorite;
        [ObservableProperty] private bool isEnabled;
        [ObservableProperty] private bool isLoading;

        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Subtext { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string ImageSource { get; set; }
        public bool IsRedeemed { get; set; }
        public string UPC { get; set; }
        public string UrlLink { get; set; }
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public bool WalletCompatibleFlag { get; set; }
        public bool[] ProgressBar { get; set; }
        /// <summary>
        /// False for both null and empty arrays.
        /// </summary>
        public bool HasProgressBar => ProgressBar is { Length: > 0 };

        public abstract DealTypes DealType { get; set; }

        // Scannable UPC-A from the 12-digit PLUCode (check digit recomputed, as LfpDeal does); other codes pass through.
        protected static string UpcFromPLUCode(string pluCode)
        {
            // Only a 12-character code is rebuilt. For example, an 11-character code comes back
            // unchanged, and null becomes an empty string.
            if (string.IsNullOrEmpty(pluCode) || pluCode.Length != 12)
                return pluCode ?? string.Empty;

            // The first 11 characters are kept and the twelfth is replaced, so a wrong check digit
            // in the source does not survive.
            var upcDataPart = pluCode.Substring(0, 11);
            return $"{upcDataPart}{StaticUtilities.GetCheckDigit(upcDataPart)}";
        }
    }
}
