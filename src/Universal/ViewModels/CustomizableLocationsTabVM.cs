namespace Universal.ViewModels;

public class CustomizableLocationsTabVM : CustomizableTabVM<TabTypes.Locations>
{
    // LocationHeaderContentView compares the selected tab's text with "DETAILS".
    public CustomizableLocationsTabVM(TabTypes.Locations tabType) : base(tabType, tabType.ToString().ToUpper())
    {
    }
}
