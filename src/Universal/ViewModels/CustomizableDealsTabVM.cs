namespace Universal.ViewModels;

public class CustomizableDealsTabVM : CustomizableTabVM<TabTypes.Deals>
{
    public CustomizableDealsTabVM(TabTypes.Deals tabType) : base(tabType, GetDisplayText(tabType))
    {
    }

    /// <summary>
    /// The tab holds a row of sub tabs (Deals, Coupons, For Me) instead of a list of its own.
    /// </summary>
    public bool HasSubtabs { get; set; }

    // The Deals page selects the REWARDS (redemptions) and CLUBS tabs by these names.
    private static string GetDisplayText(TabTypes.Deals tabType) => tabType switch
    {
        TabTypes.Deals.AllDeals => "ALL DEALS",
        TabTypes.Deals.Clubs => "CLUBS",
        TabTypes.Deals.Redemptions => "REWARDS",
        TabTypes.Deals.Deals => "DEALS",
        TabTypes.Deals.Coupons => "COUPONS",
        TabTypes.Deals.ForMeDeals => "FOR ME",
        _ => tabType.ToString().ToUpper()
    };
}
