using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Utilities;

namespace Universal.ViewModels;

/// <summary>
/// One tab of a header tab row (Deals, Locations, generic deal categories).
/// <br/>The selected tab is drawn in the primary colour; an unselected tab shows its own <see cref="Background"/>.
/// </summary>
public abstract partial class CustomizableTabVM<TEnum> : ObservableObject where TEnum : Enum
{
    private Color _background = Colors.White;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Background))]
    [NotifyPropertyChangedFor(nameof(TextColor))]
    private bool _isSelected;

    /// <summary>
    /// Text shown under the tab row while the tab is selected (e.g. the points available).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTextRow))]
    private string _subtext;

    protected CustomizableTabVM(TEnum tabType, string displayText)
    {
        TabType = tabType;
        DisplayText = displayText;
    }

    public TEnum TabType { get; }

    public string DisplayText { get; }

    public Color Background
    {
        get => IsSelected ? StaticUtilities.ppDark : _background;
        set => SetProperty(ref _background, value);
    }

    public Color TextColor => IsSelected ? Colors.White : StaticUtilities.ppDark;

    public ImageSource ImageSource { get; set; }

    public bool HasImage => ImageSource is not null;

    public bool HasNoImage => !HasImage;

    public bool HasTextRow => !string.IsNullOrEmpty(Subtext);
}
