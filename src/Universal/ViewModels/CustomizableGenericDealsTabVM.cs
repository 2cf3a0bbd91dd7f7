/*
 * Customizable tab view model keyed by generic tab types; the constructor only forwards to the
 * base.
 */
using Universal.Enums.TabTypes;
using Universal.Models;

namespace Universal.ViewModels;
public class CustomizableGenericDealsTabVM : CustomizableTabVM<GenericTabs>
{
    public CustomizableGenericDealsTabVM(GenericTabs dealType, string displayText) : base(dealType, displayText)
    {
    }
}
