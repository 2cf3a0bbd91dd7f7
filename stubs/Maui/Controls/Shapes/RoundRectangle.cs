// Stand-in for Microsoft.Maui.Controls.Shapes (MAUI is not served here).
namespace Microsoft.Maui.Controls.Shapes;

public class RoundRectangle : BindableObject
{
    public CornerRadius CornerRadius { get => Get<CornerRadius>(); set => Set(value); }
}
