// Stand-in for the MAUI elements and layouts that src/ builds (MAUI is not served here): each property holds its value.
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

[Flags]
public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

public enum LayoutAlignment { Start, Center, End, Fill }

public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
{
    public static LayoutOptions Start => new(LayoutAlignment.Start, false);
    public static LayoutOptions Center => new(LayoutAlignment.Center, false);
    public static LayoutOptions End => new(LayoutAlignment.End, false);
    public static LayoutOptions Fill => new(LayoutAlignment.Fill, false);
}

public abstract class Element : BindableObject
{
    public Element Parent { get => Get<Element>(); set => Set(value); }
}

public abstract class VisualElement : Element
{
    public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
    public double HeightRequest { get => Get(-1d); set => Set(value); }
    public double WidthRequest { get => Get(-1d); set => Set(value); }
    public bool IsVisible { get => Get(true); set => Set(value); }
}

public abstract class View : VisualElement
{
    public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
    public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
    public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
}

public abstract class Layout : View
{
    public IList<View> Children { get; } = new List<View>();

    public void Add(View child)
    {
        child.Parent = this;
        Children.Add(child);
    }
}

public class VerticalStackLayout : Layout { }

public class ColumnDefinition
{
    public GridLength Width { get; set; } = GridLength.Star;
}

public class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition> { }

public class Grid : Layout
{
    readonly Dictionary<View, int> _columns = new();

    public ColumnDefinitionCollection ColumnDefinitions { get; } = new();

    public void SetColumn(View view, int column) => _columns[view] = column;
}

public class ScrollView : View { }

public class Border : View
{
    public View Content { get => Get<View>(); set { value.Parent = this; Set(value); } }
    public object StrokeShape { get => Get<object>(); set => Set(value); }
}

public class Label : View
{
    public string Text { get => Get<string>(); set => Set(value); }
    public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
}

public class Picker : View
{
    public IList<string> Items { get; } = new List<string>();
    public double FontSize { get => Get<double>(); set => Set(value); }
    public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
    public object SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

    public event EventHandler SelectedIndexChanged;

    public int SelectedIndex
    {
        get => Get(-1);
        set
        {
            if (value == SelectedIndex) return;
            Set(value);
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
