// Stand-in for Microsoft.Maui.Controls' VisualElement, View and LayoutOptions: the common properties hold their values.
using System.Collections;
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
    public static LayoutOptions StartAndExpand => new(LayoutAlignment.Start, true);
    public static LayoutOptions CenterAndExpand => new(LayoutAlignment.Center, true);
    public static LayoutOptions EndAndExpand => new(LayoutAlignment.End, true);
    public static LayoutOptions FillAndExpand => new(LayoutAlignment.Fill, true);
}

/// <summary>A list of child elements that makes its owner their parent.</summary>
internal sealed class ElementCollection<T> : Collection<T>
{
    readonly Element _owner;
    readonly Action _changed;

    public ElementCollection(Element owner, Action changed = null)
    {
        _owner = owner;
        _changed = changed;
    }

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        _owner.Adopt(item as Element);
        _changed?.Invoke();
    }

    protected override void RemoveItem(int index)
    {
        var item = this[index];
        base.RemoveItem(index);
        _owner.Release(item as Element);
        _changed?.Invoke();
    }

    protected override void SetItem(int index, T item)
    {
        _owner.Release(this[index] as Element);
        base.SetItem(index, item);
        _owner.Adopt(item as Element);
        _changed?.Invoke();
    }

    protected override void ClearItems()
    {
        foreach (var item in this)
            _owner.Release(item as Element);
        base.ClearItems();
        _changed?.Invoke();
    }
}

public abstract class NavigableElement : Element
{
    /// <summary>The navigation of the Shell or NavigationPage this element is in.</summary>
    public INavigation Navigation => NavigationLookup.For(this);
}

public class VisualElement : NavigableElement, IView
{
    public static readonly BindableProperty BackgroundColorProperty =
        BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), null);
    public static readonly BindableProperty BackgroundProperty =
        BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
    public static readonly BindableProperty IsVisibleProperty =
        BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty IsEnabledProperty =
        BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);

    ResourceDictionary _resources;
    Style _style;
    AttachedCollection<TriggerBase> _triggers;
    AttachedCollection<Behavior> _behaviors;
    IViewHandler _handler;

    public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
    public double Opacity { get => Get(1d); set => Set(value); }
    public double HeightRequest { get => Get(-1d); set => Set(value); }
    public double WidthRequest { get => Get(-1d); set => Set(value); }
    public double MinimumHeightRequest { get => Get(-1d); set => Set(value); }
    public double MinimumWidthRequest { get => Get(-1d); set => Set(value); }
    public double MaximumHeightRequest { get => Get(double.PositiveInfinity); set => Set(value); }
    public double MaximumWidthRequest { get => Get(double.PositiveInfinity); set => Set(value); }
    /// <summary>-1 as in MAUI before layout: nothing is laid out here.</summary>
    public double Width => -1;
    public double Height => -1;
    public double Scale { get => Get(1d); set => Set(value); }
    public double ScaleX { get => Get(1d); set => Set(value); }
    public double ScaleY { get => Get(1d); set => Set(value); }
    public double Rotation { get => Get<double>(); set => Set(value); }
    public double RotationX { get => Get<double>(); set => Set(value); }
    public double RotationY { get => Get<double>(); set => Set(value); }
    public double TranslationX { get => Get<double>(); set => Set(value); }
    public double TranslationY { get => Get<double>(); set => Set(value); }
    public double AnchorX { get => Get(0.5d); set => Set(value); }
    public double AnchorY { get => Get(0.5d); set => Set(value); }
    public bool InputTransparent { get => Get<bool>(); set => Set(value); }
    public int ZIndex { get => Get<int>(); set => Set(value); }
    public bool IsFocused { get => Get<bool>(); private set => Set(value); }

    public Shadow Shadow
    {
        get => Get<Shadow>();
        set
        {
            Release(Shadow);
            Set(value);
            Adopt(value);
        }
    }

    public ResourceDictionary Resources
    {
        get => _resources ??= new ResourceDictionary();
        set
        {
            _resources = value;
            OnPropertyChanged();
            ResourceDictionary.NotifyReplaced();
        }
    }

    public Style Style
    {
        get => _style;
        set
        {
            _style?.Unapply(this);
            _style = value;
            value?.Apply(this);
            OnPropertyChanged();
        }
    }

    public IList<TriggerBase> Triggers => _triggers ??= new AttachedCollection<TriggerBase>(this);
    public IList<Behavior> Behaviors => _behaviors ??= new AttachedCollection<Behavior>(this);

    /// <summary>A stand-in handler: no platform view, the app's services as its MauiContext.</summary>
    public IViewHandler Handler => _handler ??= new StandInHandler(this);

    public event EventHandler Loaded;

    /// <summary>
    /// IsFocused is set to true and true is returned without a Focused event. MAUI asks the
    /// platform view to take focus and raises Focused when it does.
    /// </summary>
    public bool Focus() => IsFocused = true;

    public void Unfocus() => IsFocused = false;

    /// <summary>
    /// Empty in this stub. MAUI invalidates the measure and raises MeasureInvalidated.
    /// </summary>
    public void InvalidateMeasure() { }

    /// <summary>
    /// Both constraints are ignored here, and the size is just WidthRequest and HeightRequest with
    /// the default -1 taken as 0. MAUI measures the element through its handler within the given
    /// constraints.
    /// </summary>
    public Size Measure(double widthConstraint, double heightConstraint) => new(Math.Max(0, WidthRequest), Math.Max(0, HeightRequest));

    /// <summary>Never called here: nothing is laid out.</summary>
    protected virtual void OnSizeAllocated(double width, double height) { }

    internal void SendLoaded() => Loaded?.Invoke(this, EventArgs.Empty);

    internal override ResourceDictionary OwnResources => _resources;

    internal override IEnumerable<BindableObject> LogicalItems()
    {
        foreach (var item in base.LogicalItems())
            yield return item;
        if (Shadow != null)
            yield return Shadow;
    }

    sealed class StandInHandler : IViewHandler
    {
        readonly VisualElement _view;

        public StandInHandler(VisualElement view) => _view = view;

        public object PlatformView => null;
        public IView VirtualView => _view;
        IElement IElementHandler.VirtualView => _view;
        public IMauiContext MauiContext { get; } = new StandInMauiContext();
    }
}

public class View : VisualElement
{
    ElementCollection<IGestureRecognizer> _gestures;

    public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
    public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
    public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }

    public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new ElementCollection<IGestureRecognizer>(this);

    internal override IEnumerable<BindableObject> LogicalItems()
    {
        foreach (var item in base.LogicalItems())
            yield return item;
        if (_gestures != null)
            foreach (var g in _gestures.OfType<BindableObject>())
                yield return g;
    }
}

public static class VisualStateManager
{
    /// <summary>No visual state groups are kept: there is nothing to go to.</summary>
    public static bool GoToState(VisualElement visualElement, string name) => false;
}

public static class SemanticProperties
{
    public static readonly BindableProperty DescriptionProperty =
        BindableProperty.CreateAttached("Description", typeof(string), typeof(SemanticProperties), null);
    public static readonly BindableProperty HintProperty =
        BindableProperty.CreateAttached("Hint", typeof(string), typeof(SemanticProperties), null);

    public static string GetDescription(BindableObject bindable) => (string)bindable.GetValue(DescriptionProperty);
    public static void SetDescription(BindableObject bindable, string value) => bindable.SetValue(DescriptionProperty, value);
    public static string GetHint(BindableObject bindable) => (string)bindable.GetValue(HintProperty);
    public static void SetHint(BindableObject bindable, string value) => bindable.SetValue(HintProperty, value);
}
