// Stand-in for Microsoft.Maui.Controls' layouts and content holders: they keep their children and attached properties; nothing is laid out.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Children and attached values are only stored: nothing is measured or arranged, so no child gets
/// a size or position, unlike MAUI's layouts, which place children through their layout managers.
/// </summary>
[ContentProperty(nameof(Children))]
public abstract class Layout : View, IList<IView>
{
    readonly ElementCollection<IView> _children;

    protected Layout() => _children = new ElementCollection<IView>(this);

    public IList<IView> Children => _children;
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    public bool IsClippedToBounds { get => Get<bool>(); set => Set(value); }
    public bool CascadeInputTransparent { get => Get(true); set => Set(value); }

    public int Count => _children.Count;
    public bool IsReadOnly => false;
    public IView this[int index] { get => _children[index]; set => _children[index] = value; }

    public void Add(IView child) => _children.Add(child);
    public void Clear() => _children.Clear();
    public bool Contains(IView item) => _children.Contains(item);
    public void CopyTo(IView[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);
    public int IndexOf(IView item) => _children.IndexOf(item);
    public void Insert(int index, IView child) => _children.Insert(index, child);
    public bool Remove(IView child) => _children.Remove(child);
    public void RemoveAt(int index) => _children.RemoveAt(index);
    public IEnumerator<IView> GetEnumerator() => _children.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal override IEnumerable<BindableObject> LogicalItems() => base.LogicalItems().Concat(_children.OfType<BindableObject>());
}

public abstract class StackBase : Layout
{
    public double Spacing { get => Get<double>(); set => Set(value); }
}

public class VerticalStackLayout : StackBase { }

public class HorizontalStackLayout : StackBase { }

public enum StackOrientation { Vertical, Horizontal }

public class StackLayout : StackBase
{
    public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
}

public sealed class RowDefinition : BindableObject
{
    public RowDefinition() { }
    public RowDefinition(GridLength height) => Height = height;

    public GridLength Height { get => Get(GridLength.Star); set => Set(value); }
}

public sealed class ColumnDefinition : BindableObject
{
    public ColumnDefinition() { }
    public ColumnDefinition(GridLength width) => Width = width;

    public GridLength Width { get => Get(GridLength.Star); set => Set(value); }
}

public class DefinitionCollection<T> : ObservableCollection<T> where T : BindableObject
{
    internal DefinitionCollection(T[] definitions) : base(definitions) { }
}

public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
{
    public RowDefinitionCollection() : base(Array.Empty<RowDefinition>()) { }
    public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions) { }
}

public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
{
    public ColumnDefinitionCollection() : base(Array.Empty<ColumnDefinition>()) { }
    public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions) { }
}

public class Grid : Layout
{
    public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
    public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
    public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
    public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

    RowDefinitionCollection _rows = new();
    ColumnDefinitionCollection _columns = new();

    public RowDefinitionCollection RowDefinitions
    {
        get => _rows;
        set
        {
            _rows = value ?? new RowDefinitionCollection();
            OnPropertyChanged();
        }
    }

    public ColumnDefinitionCollection ColumnDefinitions
    {
        get => _columns;
        set
        {
            _columns = value ?? new ColumnDefinitionCollection();
            OnPropertyChanged();
        }
    }

    public double RowSpacing { get => Get<double>(); set => Set(value); }
    public double ColumnSpacing { get => Get<double>(); set => Set(value); }

    public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
    public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
    public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
    public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
    public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
    public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
    public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
    public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

    public void SetRow(IView view, int row) => SetRow((BindableObject)view, row);
    public void SetColumn(IView view, int col) => SetColumn((BindableObject)view, col);
    public void SetRowSpan(IView view, int span) => SetRowSpan((BindableObject)view, span);
    public void SetColumnSpan(IView view, int span) => SetColumnSpan((BindableObject)view, span);
}

public static class GridExtensions
{
    public static void Add(this Grid grid, IView view, int column = 0, int row = 0)
    {
        Grid.SetColumn((BindableObject)view, column);
        Grid.SetRow((BindableObject)view, row);
        grid.Add(view);
    }
}

public class AbsoluteLayout : Layout
{
    public static readonly BindableProperty LayoutFlagsProperty =
        BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
    public static readonly BindableProperty LayoutBoundsProperty =
        BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout), new Rect(0, 0, -1, -1));

    public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
    public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    public static Rect GetLayoutBounds(BindableObject bindable) => (Rect)bindable.GetValue(LayoutBoundsProperty);
    public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
}

/// <summary>Makes a layout's children from ItemsSource and ItemTemplate (each item's view gets the item as BindingContext),
/// again whenever the source or its collection changes; EmptyView when there are no items.</summary>
public static class BindableLayout
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null, propertyChanged: OnItemsSourceChanged);
    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null, propertyChanged: (b, _, _) => Rebuild(b));
    public static readonly BindableProperty EmptyViewProperty =
        BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(BindableLayout), null, propertyChanged: (b, _, _) => Rebuild(b));

    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, NotifyCollectionChangedEventHandler> Handlers = new();

    public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
    public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
    public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
    public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
    public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);
    public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);

    static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (oldValue is INotifyCollectionChanged oldCollection && Handlers.TryGetValue(bindable, out var old))
            oldCollection.CollectionChanged -= old;
        if (newValue is INotifyCollectionChanged newCollection)
        {
            var weak = new WeakReference<BindableObject>(bindable);
            NotifyCollectionChangedEventHandler handler = (_, _) =>
            {
                if (weak.TryGetTarget(out var target))
                    Rebuild(target);
            };
            Handlers.AddOrUpdate(bindable, handler);
            newCollection.CollectionChanged += handler;
        }
        Rebuild(bindable);
    }

    /// <summary>
    /// Any change clears the layout and makes a view for every item again, so views of untouched
    /// items are replaced; MAUI's BindableLayout applies a collection change item by item and keeps
    /// the other views.
    /// </summary>
    static void Rebuild(BindableObject bindable)
    {
        if (bindable is not Layout layout)
            return;
        layout.Clear();
        var items = GetItemsSource(layout)?.Cast<object>().ToList() ?? new List<object>();
        var template = GetItemTemplate(layout);
        foreach (var item in items)
        {
            var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            layout.Add(view);
        }
        if (items.Count == 0 && GetEmptyView(layout) is { } empty)
            layout.Add(empty as View ?? new Label { Text = empty.ToString() });
    }
}

[ContentProperty(nameof(Content))]
public class ContentView : View
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
        propertyChanged: (b, o, n) => ((Element)b).Release(o as Element));

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set
        {
            SetValue(ContentProperty, value);
            Adopt(value);
        }
    }

    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    public bool IsClippedToBounds { get => Get<bool>(); set => Set(value); }
    public ControlTemplate ControlTemplate { get => Get<ControlTemplate>(); set => Set(value); }

    internal override IEnumerable<BindableObject> LogicalItems() =>
        Content == null ? base.LogicalItems() : base.LogicalItems().Append(Content);
}

public class Frame : ContentView
{
    public Color BorderColor { get => Get<Color>(); set => Set(value); }
    public float CornerRadius { get => Get(-1f); set => Set(value); }
    public bool HasShadow { get => Get(true); set => Set(value); }
}

[ContentProperty(nameof(Content))]
public class Border : View
{
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Border), null);
    public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Border), 1d);

    public View Content
    {
        get => Get<View>();
        set
        {
            Release(Content);
            Set(value);
            Adopt(value);
        }
    }

    public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
    public IShape StrokeShape { get => Get<IShape>(); set => Set(value); }
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }

    internal override IEnumerable<BindableObject> LogicalItems() =>
        Content == null ? base.LogicalItems() : base.LogicalItems().Append(Content);
}

[ContentProperty(nameof(Content))]
public class ScrollView : View
{
    public View Content
    {
        get => Get<View>();
        set
        {
            Release(Content);
            Set(value);
            Adopt(value);
        }
    }

    public ScrollOrientation Orientation { get => Get<ScrollOrientation>(); set => Set(value); }
    public ScrollBarVisibility HorizontalScrollBarVisibility { get => Get<ScrollBarVisibility>(); set => Set(value); }
    public ScrollBarVisibility VerticalScrollBarVisibility { get => Get<ScrollBarVisibility>(); set => Set(value); }
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    public double ScrollX { get => Get<double>(); private set => Set(value); }
    public double ScrollY { get => Get<double>(); private set => Set(value); }

    /// <summary>
    /// Only sets ScrollX and ScrollY and completes at once; MAUI scrolls the platform view and
    /// takes these offsets from it.
    /// </summary>
    public Task ScrollToAsync(double x, double y, bool animated)
    {
        ScrollX = x;
        ScrollY = y;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Completes without moving: ScrollX and ScrollY stay as they were, whereas MAUI scrolls to the
    /// element.
    /// </summary>
    public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;

    internal override IEnumerable<BindableObject> LogicalItems() =>
        Content == null ? base.LogicalItems() : base.LogicalItems().Append(Content);
}

/// <summary>Setting IsRefreshing to true (as a pull does) raises Refreshing and runs Command.</summary>
public class RefreshView : ContentView
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView), null);
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView), null);
    public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false,
        BindingMode.TwoWay, propertyChanged: (b, _, n) => ((RefreshView)b).OnIsRefreshingChanged((bool)n));

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
    public Color RefreshColor { get => Get<Color>(); set => Set(value); }

    public event EventHandler Refreshing;

    void OnIsRefreshingChanged(bool refreshing)
    {
        if (!refreshing)
            return;
        Refreshing?.Invoke(this, EventArgs.Empty);
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }
}
