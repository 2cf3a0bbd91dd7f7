using Microsoft.Maui.Controls.Maps;

namespace Universal.Controls;

/// <summary>
/// A store's pin on the Locations map; its BindingContext is the store (SyrenoAppLocation).
/// </summary>
public class CustomMapPin : Pin
{
}
