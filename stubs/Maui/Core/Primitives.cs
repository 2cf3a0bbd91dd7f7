// Stand-in for the value types and enums of Microsoft.Maui (Core) that src/ uses (MAUI is not served here).
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public enum TextAlignment { Start, Center, End, Justify }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

    public enum ScrollBarVisibility { Default, Always, Never }

    public enum ReturnType { Default, Done, Go, Next, Search, Send }

    public enum Aspect { AspectFit, AspectFill, Fill, Center }

    public enum TextTransform { None, Default, Lowercase, Uppercase }

    [Flags]
    public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }

    public enum FlyoutBehavior { Disabled, Flyout, Locked }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly record struct GridLength(double Value, GridUnitType GridUnitType = GridUnitType.Absolute)
    {
        public static GridLength Auto => new(1, GridUnitType.Auto);
        public static GridLength Star => new(1, GridUnitType.Star);
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static implicit operator GridLength(double value) => new(value);
    }

    public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public static Thickness Zero => new(0);
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public bool IsEmpty => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    }

    public readonly record struct CornerRadius(double TopLeft, double TopRight, double BottomLeft, double BottomRight)
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
    }

    [Flags]
    public enum KeyboardFlags
    {
        CapitalizeSentence = 1,
        Spellcheck = 2,
        Suggestions = 4,
        CapitalizeWord = 8,
        CapitalizeCharacter = 16,
        CapitalizeNone = 32,
        All = -1,
    }

    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) => _name = name;

        public static Keyboard Default { get; } = new(nameof(Default));
        public static Keyboard Chat { get; } = new(nameof(Chat));
        public static Keyboard Email { get; } = new(nameof(Email));
        public static Keyboard Numeric { get; } = new(nameof(Numeric));
        public static Keyboard Plain { get; } = new(nameof(Plain));
        public static Keyboard Telephone { get; } = new(nameof(Telephone));
        public static Keyboard Text { get; } = new(nameof(Text));
        public static Keyboard Url { get; } = new(nameof(Url));

        public KeyboardFlags Flags { get; private init; }

        public static Keyboard Create(KeyboardFlags flags) => new("Custom") { Flags = flags };

        public override string ToString() => _name;
    }

    public class Easing
    {
        readonly Func<double, double> _function;

        public Easing(Func<double, double> easingFunc) => _function = easingFunc;

        public double Ease(double v) => _function(v);

        public static readonly Easing Linear = new(x => x);
        public static readonly Easing SinIn = new(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new(x => Math.Sin(x * Math.PI / 2));
        public static readonly Easing SinInOut = new(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicIn = new(x => x * x * x);
        public static readonly Easing CubicOut = new(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing CubicInOut = new(x => x < 0.5 ? Math.Pow(x * 2, 3) / 2 : (Math.Pow((x - 1) * 2, 3) + 2) / 2);
        /// <summary>
        /// The bounce and spring easings are plain linear here (the output equals the input).
        /// MAUI's curves overshoot or bounce before settling.
        /// </summary>
        public static readonly Easing BounceIn = new(x => x);
        public static readonly Easing BounceOut = new(x => x);
        public static readonly Easing SpringIn = new(x => x);
        public static readonly Easing SpringOut = new(x => x);

        public static implicit operator Easing(Func<double, double> func) => new(func);
    }
}

namespace Microsoft.Maui.Layouts
{
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = 15,
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public enum AppTheme { Unspecified, Light, Dark }
}

namespace Microsoft.Maui.Graphics
{
    /// <summary>Stand-in for MAUI Core's IShape (the shape of a Border's stroke).</summary>
    public interface IShape
    {
        PathF PathForBounds(Rect bounds);
    }
}

namespace Microsoft.Maui.Platform
{
    /// <summary>The namespace of MAUI's platform extensions: src/ imports it and calls none of them.</summary>
    public static class ElementExtensions { }
}
