// Stand-in for the value types of Microsoft.Maui (MAUI is not served here), as plain structs and enums.
namespace Microsoft.Maui;

public enum TextAlignment { Start, Center, End }

public enum GridUnitType { Absolute, Star, Auto }

public readonly record struct GridLength(double Value, GridUnitType GridUnitType = GridUnitType.Absolute)
{
    public static GridLength Auto => new(1, GridUnitType.Auto);
    public static GridLength Star => new(1, GridUnitType.Star);
    public static implicit operator GridLength(double value) => new(value);
}

public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
{
    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
    public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
    public static implicit operator Thickness(double uniformSize) => new(uniformSize);
}

public readonly record struct CornerRadius(double TopLeft, double TopRight, double BottomLeft, double BottomRight)
{
    public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
    public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
}
