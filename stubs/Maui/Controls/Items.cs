// Stand-in for Microsoft.Maui.Controls' items views (CollectionView, CarouselView, IndicatorView) and items layouts.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Nothing here draws or scrolls: ScrollTo does nothing, and the carousel and indicator values are
/// plain stored values that no view keeps in step, unlike MAUI's items views, whose platform
/// handlers drive them.
/// </summary>
public enum ItemsLayoutOrientation { Vertical, Horizontal }

public enum SnapPointsType { None, Mandatory, MandatorySingle }

public enum SnapPointsAlignment { Start, Center, End }

public enum ScrollToPosition { MakeVisible, Start, Center, End }

public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }

public enum ItemsUpdatingScrollMode { KeepItemsInView, KeepScrollOffset, KeepLastItemInView }

public enum SelectionMode { None, Single, Multiple }

public enum IndicatorShape { Circle, Square }

public interface IItemsLayout { }

public abstract class ItemsLayout : BindableObject, IItemsLayout
{
    protected ItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;

    public ItemsLayoutOrientation Orientation { get; }
    public SnapPointsAlignment SnapPointsAlignment { get => Get<SnapPointsAlignment>(); set => Set(value); }
    public SnapPointsType SnapPointsType { get => Get<SnapPointsType>(); set => Set(value); }
}

public class LinearItemsLayout : ItemsLayout
{
    public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }

    public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
    public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);

    public double ItemSpacing { get => Get<double>(); set => Set(value); }
}

public class GridItemsLayout : ItemsLayout
{
    public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }

    public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) => Span = span;

    public int Span { get => Get(1); set => Set(value); }
    public double HorizontalItemSpacing { get => Get<double>(); set => Set(value); }
    public double VerticalItemSpacing { get => Get<double>(); set => Set(value); }
}

public abstract class ItemsView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
        propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));
    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
        propertyChanged: (b, _, _) => ((ItemsView)b).Realize());
    public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
        propertyChanged: (b, _, _) => ((ItemsView)b).ShowEmptyView());

    readonly List<View> _itemViews = new();
    View _emptyView; // on screen only while the list has no items: EmptyView, a string one as a Label
    NotifyCollectionChangedEventHandler _collectionHandler;

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
    public DataTemplate EmptyViewTemplate { get => Get<DataTemplate>(); set => Set(value); }
    public int RemainingItemsThreshold { get => Get(-1); set => Set(value); }
    public ICommand RemainingItemsThresholdReachedCommand { get => Get<ICommand>(); set => Set(value); }
    public ScrollBarVisibility HorizontalScrollBarVisibility { get => Get<ScrollBarVisibility>(); set => Set(value); }
    public ScrollBarVisibility VerticalScrollBarVisibility { get => Get<ScrollBarVisibility>(); set => Set(value); }
    public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get => Get<ItemsUpdatingScrollMode>(); set => Set(value); }

    public event EventHandler RemainingItemsThresholdReached;

    /// <summary>
    /// Does nothing in this stub; in MAUI, ScrollTo asks the platform view to scroll by raising
    /// ScrollToRequested.
    /// </summary>
    public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }

    public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }

    /// <summary>What scrolling near the end does: raises RemainingItemsThresholdReached and runs its command.</summary>
    public void SendRemainingItemsThresholdReached()
    {
        RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
        if (RemainingItemsThresholdReachedCommand?.CanExecute(null) == true)
            RemainingItemsThresholdReachedCommand.Execute(null);
    }

    void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
    {
        if (oldSource is INotifyCollectionChanged oldCollection && _collectionHandler != null)
            oldCollection.CollectionChanged -= _collectionHandler;
        if (newSource is INotifyCollectionChanged newCollection)
        {
            var weak = new WeakReference<ItemsView>(this);
            _collectionHandler = (_, _) =>
            {
                if (weak.TryGetTarget(out var view))
                    view.Realize();
            };
            newCollection.CollectionChanged += _collectionHandler;
        }
        Realize();
    }

    void Realize()
    {
        foreach (var old in _itemViews)
            Release(old);
        _itemViews.Clear();
        foreach (var item in ItemsSource?.Cast<object>().ToList() ?? [])
        {
            var view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            _itemViews.Add(view);
            Adopt(view);
        }
        ShowEmptyView();
    }

    void ShowEmptyView()
    {
        var shown = _itemViews.Count > 0 || EmptyView == null ? null : EmptyView as View ?? new Label { Text = EmptyView.ToString() };
        if (ReferenceEquals(shown, _emptyView))
            return;
        Release(_emptyView);
        _emptyView = shown;
        Adopt(shown);
    }

    internal override IEnumerable<BindableObject> LogicalItems()
    {
        var items = base.LogicalItems().Concat(_itemViews);
        return _emptyView != null ? items.Append(_emptyView) : items;
    }
}

public class SelectionChangedEventArgs : EventArgs
{
    public SelectionChangedEventArgs(object previousSelection, object currentSelection)
    {
        PreviousSelection = previousSelection == null ? Array.Empty<object>() : new[] { previousSelection };
        CurrentSelection = currentSelection == null ? Array.Empty<object>() : new[] { currentSelection };
    }

    public IReadOnlyList<object> PreviousSelection { get; }
    public IReadOnlyList<object> CurrentSelection { get; }
}

public abstract class StructuredItemsView : ItemsView
{
    public IItemsLayout ItemsLayout { get => Get(LinearItemsLayout.Vertical); set => Set(value); }
    public ItemSizingStrategy ItemSizingStrategy { get => Get<ItemSizingStrategy>(); set => Set(value); }
    public object Header { get => Get<object>(); set => Set(value); }
    public object Footer { get => Get<object>(); set => Set(value); }

    /// <summary>A layout of its own (not the shared Vertical/Horizontal ones) gets the BindingContext too ({Binding} on Span).</summary>
    internal override IEnumerable<BindableObject> LogicalItems() =>
        ItemsLayout is ItemsLayout own && own != LinearItemsLayout.Vertical && own != LinearItemsLayout.Horizontal
            ? base.LogicalItems().Append(own) : base.LogicalItems();
}

/// <summary>Setting SelectedItem (as a tap on an item does) raises SelectionChanged and runs SelectionChangedCommand.</summary>
public abstract class SelectableItemsView : StructuredItemsView
{
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null,
        BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelectedItemChanged(o, n));

    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public SelectionMode SelectionMode { get => Get<SelectionMode>(); set => Set(value); }
    public ICommand SelectionChangedCommand { get => Get<ICommand>(); set => Set(value); }
    public object SelectionChangedCommandParameter { get => Get<object>(); set => Set(value); }

    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

    void OnSelectedItemChanged(object previous, object current)
    {
        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, current));
        if (SelectionChangedCommand?.CanExecute(SelectionChangedCommandParameter) == true)
            SelectionChangedCommand.Execute(SelectionChangedCommandParameter);
    }
}

public class CollectionView : SelectableItemsView { }

public class CarouselView : ItemsView
{
    LinearItemsLayout _itemsLayout = new(ItemsLayoutOrientation.Horizontal);

    public LinearItemsLayout ItemsLayout
    {
        get => _itemsLayout;
        set
        {
            _itemsLayout = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Setting IndicatorView links nothing here; MAUI binds the indicator's Position and
    /// ItemsSource to this carousel.
    /// </summary>
    public IndicatorView IndicatorView { get => Get<IndicatorView>(); set => Set(value); }
    public bool Loop { get => Get(true); set => Set(value); }
    public bool IsBounceEnabled { get => Get(true); set => Set(value); }
    public bool IsSwipeEnabled { get => Get(true); set => Set(value); }
    public bool IsScrollAnimated { get => Get(true); set => Set(value); }
    public Thickness PeekAreaInsets { get => Get<Thickness>(); set => Set(value); }
    /// <summary>
    /// Position and CurrentItem are independent in this stub: setting one leaves the other as it
    /// was and raises neither PositionChanged nor CurrentItemChanged, whereas MAUI keeps the two in
    /// step.
    /// </summary>
    public int Position { get => Get<int>(); set => Set(value); }
    public object CurrentItem { get => Get<object>(); set => Set(value); }
}

public class IndicatorView : View
{
    public static readonly BindableProperty SelectedIndicatorColorProperty =
        BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), null);

    public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
    public Color IndicatorColor { get => Get<Color>(); set => Set(value); }
    public double IndicatorSize { get => Get(6d); set => Set(value); }
    public IndicatorShape IndicatorsShape { get => Get<IndicatorShape>(); set => Set(value); }
    public int Count { get => Get<int>(); set => Set(value); }
    public int Position { get => Get<int>(); set => Set(value); }
    public int MaximumVisible { get => Get(int.MaxValue); set => Set(value); }
    /// <summary>
    /// Setting ItemsSource leaves Count unchanged here; MAUI's IndicatorView takes Count from the
    /// number of items.
    /// </summary>
    public IEnumerable ItemsSource { get => Get<IEnumerable>(); set => Set(value); }
}
