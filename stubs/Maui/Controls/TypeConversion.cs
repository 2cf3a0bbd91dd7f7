// Stand-in for MAUI's type converters: XAML attribute text and bound values turned into the type of their property.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

internal static class TypeConversion
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>Converts <paramref name="value"/> to <paramref name="type"/>; false when it cannot.</summary>
    public static bool TryConvert(object value, Type type, out object result)
    {
        result = value;
        if (type == null || type == typeof(object))
            return true;
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null)
        {
            result = type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            return true;
        }
        if (target.IsInstanceOfType(value))
            return true;
        if (target == typeof(string))
        {
            result = value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
            return true;
        }
        if (value is string s)
            return TryFromString(s, target, out result);
        if (target.IsEnum && IsNumeric(value))
        {
            result = Enum.ToObject(target, value);
            return true;
        }
        if (TryOperator(value, target, out result))
            return true;
        if (value is Color color && typeof(Brush).IsAssignableFrom(target) && target.IsAssignableFrom(typeof(SolidColorBrush)))
        {
            result = new SolidColorBrush(color);
            return true;
        }
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
        {
            try
            {
                result = Convert.ChangeType(value, target, Invariant);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException) { }
        }
        result = null;
        return false;
    }

    public static bool TryFromString(string text, Type type, out object result)
    {
        result = null;
        var s = text.Trim();
        try
        {
            if (type == typeof(string) || type == typeof(object))
                result = text;
            else if (type == typeof(bool))
                result = bool.Parse(s);
            else if (type.IsEnum)
                result = Enum.Parse(type, s.Replace('|', ','), true);
            else if (type.IsPrimitive || type == typeof(decimal))
                result = Convert.ChangeType(s, type, Invariant);
            else if (type == typeof(Color))
                result = ParseColor(s);
            else if (typeof(Brush).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(SolidColorBrush)))
                result = new SolidColorBrush(ParseColor(s));
            else if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                // Any count other than 1, 2 or 4 gives null here, so the text is skipped. MAUI's
                // ThicknessTypeConverter throws for such text.
                result = n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), 4 => new Thickness(n[0], n[1], n[2], n[3]), _ => null };
            }
            else if (type == typeof(CornerRadius))
            {
                var n = Numbers(s);
                result = n.Length switch { 1 => new CornerRadius(n[0]), 4 => new CornerRadius(n[0], n[1], n[2], n[3]), _ => null };
            }
            else if (type == typeof(GridLength))
                result = ParseGridLength(s);
            else if (type == typeof(RowDefinitionCollection))
                result = new RowDefinitionCollection(s.Split(',').Select(p => new RowDefinition(ParseGridLength(p.Trim()))).ToArray());
            else if (type == typeof(ColumnDefinitionCollection))
                result = new ColumnDefinitionCollection(s.Split(',').Select(p => new ColumnDefinition(ParseGridLength(p.Trim()))).ToArray());
            else if (type == typeof(Point))
            {
                var n = Numbers(s);
                result = new Point(n[0], n[1]);
            }
            else if (type == typeof(Size))
            {
                var n = Numbers(s);
                result = new Size(n[0], n[1]);
            }
            else if (type == typeof(Rect))
            {
                var n = Numbers(s);
                result = new Rect(n[0], n[1], n[2], n[3]);
            }
            else if (type == typeof(IShape) || type == typeof(Shape))
                result = ParseShape(s);
            else if (type == typeof(Geometry))
                result = new PathGeometryConverter().ConvertFromInvariantString(s);
            else if (type == typeof(IItemsLayout) || type == typeof(ItemsLayout))
                result = ParseItemsLayout(s);
            else if (type == typeof(Uri))
                result = new Uri(s, UriKind.RelativeOrAbsolute);
            else if (type == typeof(TimeSpan))
                result = TimeSpan.Parse(s, Invariant);
            else if (type == typeof(DateTime))
                result = DateTime.Parse(s, Invariant);
            else
                result = ByConvention(s, type);
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException or IndexOutOfRangeException)
        {
            result = null;
        }
        return result != null;
    }

    /// <summary>A static member of that name (Keyboard.Numeric, LayoutOptions.Center, Easing.CubicIn), a string operator,
    /// a static Parse, or the type's TypeConverter.</summary>
    static object ByConvention(string s, Type type)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
        var prop = type.GetProperty(s, flags);
        if (prop != null && type.IsAssignableFrom(prop.PropertyType))
            return prop.GetValue(null);
        var field = type.GetField(s, flags);
        if (field != null && type.IsAssignableFrom(field.FieldType))
            return field.GetValue(null);
        if (TryOperator(s, type, out var viaOperator))
            return viaOperator;
        var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string) });
        if (parse != null && type.IsAssignableFrom(parse.ReturnType))
            return parse.Invoke(null, new object[] { s });
        var converter = TypeDescriptor.GetConverter(type);
        return converter.CanConvertFrom(typeof(string)) ? converter.ConvertFromInvariantString(s) : null;
    }

    static bool TryOperator(object value, Type target, out object result)
    {
        foreach (var owner in new[] { target, value.GetType() })
            foreach (var m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
                if (m.Name is "op_Implicit" or "op_Explicit" && m.ReturnType == target
                    && m.GetParameters() is [var p] && p.ParameterType.IsInstanceOfType(value))
                {
                    result = m.Invoke(null, new[] { value });
                    return true;
                }
        result = null;
        return false;
    }

    static bool IsNumeric(object value) => value is sbyte or byte or short or ushort or int or uint or long or ulong;

    static double[] Numbers(string s) =>
        s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, Invariant)).ToArray();

    internal static Color ParseColor(string s)
    {
        if (!s.StartsWith('#') && s.Contains(','))
        {
            var n = Numbers(s);
            return new Color((float)n[0], (float)n[1], (float)n[2], n.Length > 3 ? (float)n[3] : 1f);
        }
        var colorsField = typeof(Colors).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
        if (colorsField != null)
            return (Color)colorsField.GetValue(null);
        return Color.TryParse(s, out var color) ? color : throw new FormatException($"'{s}' is not a color");
    }

    static GridLength ParseGridLength(string s)
    {
        if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            return GridLength.Auto;
        if (s.EndsWith('*'))
            return new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], Invariant), GridUnitType.Star);
        return new GridLength(double.Parse(s, Invariant));
    }

    static Shape ParseShape(string s)
    {
        var space = s.IndexOf(' ');
        var name = space < 0 ? s : s[..space];
        var args = space < 0 ? "" : s[(space + 1)..];
        switch (name)
        {
            case "RoundRectangle":
                return new RoundRectangle { CornerRadius = args.Length == 0 ? default : (CornerRadius)(TryFromString(args, typeof(CornerRadius), out var r) ? r : default(CornerRadius)) };
            case "Rectangle":
                return new Shapes.Rectangle();
            case "Ellipse":
                return new Ellipse();
            // Line, Polygon, Polyline and Path give null here, so that StrokeShape is left unset.
            // MAUI's StrokeShapeTypeConverter parses all of them.
            default:
                return null;
        }
    }

    static IItemsLayout ParseItemsLayout(string s)
    {
        var parts = s.Split(',').Select(p => p.Trim()).ToArray();
        return parts[0] switch
        {
            "VerticalList" => LinearItemsLayout.Vertical,
            "HorizontalList" => LinearItemsLayout.Horizontal,
            "VerticalGrid" => new GridItemsLayout(parts.Length > 1 ? int.Parse(parts[1], Invariant) : 1, ItemsLayoutOrientation.Vertical),
            "HorizontalGrid" => new GridItemsLayout(parts.Length > 1 ? int.Parse(parts[1], Invariant) : 1, ItemsLayoutOrientation.Horizontal),
            _ => null,
        };
    }
}
