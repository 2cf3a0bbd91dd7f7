// Stand-in for the Microsoft.Maui.Controls views, brushes and shapes that src/ builds: properties hold values, events are raised when acted on.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [ContentProperty(nameof(Text))]
    public class Label : View, ILabel
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), null);
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(Label), -1);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Center); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
        public TextTransform TextTransform { get => Get<TextTransform>(); set => Set(value); }

        public FormattedString FormattedText
        {
            get => Get<FormattedString>();
            set
            {
                Release(FormattedText);
                Set(value);
                Adopt(value);
            }
        }

        internal override IEnumerable<BindableObject> LogicalItems()
        {
            foreach (var item in base.LogicalItems())
                yield return item;
            if (FormattedText != null)
                yield return FormattedText;
        }
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        public FormattedString() => Spans = new ElementCollection<Span>(this);

        public IList<Span> Spans { get; }

        public override string ToString() => string.Concat(Spans.Select(s => s.Text));

        internal override IEnumerable<BindableObject> LogicalItems() => base.LogicalItems().Concat(Spans);
    }

    [ContentProperty(nameof(Text))]
    public class Span : Element
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
        public double BorderWidth { get => Get(-1d); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.NoWrap); set => Set(value); }
        public TextTransform TextTransform { get => Get<TextTransform>(); set => Set(value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        /// <summary>What a click does: runs Command with CommandParameter, then raises Clicked, as MAUI does.</summary>
        public void SendClicked()
        {
            // This stub checks CanExecute only at click time and never listens to
            // CanExecuteChanged, so Command leaves IsEnabled as it is, unlike MAUI, where a
            // command that cannot execute also disables the button.
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);

        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton), null);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
        public double BorderWidth { get => Get(-1d); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public bool IsOpaque { get => Get<bool>(); set => Set(value); }
        public bool IsClippedToBounds { get => Get<bool>(); set => Set(value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        /// <summary>What a click does: runs Command with CommandParameter, then raises Clicked, as MAUI does.</summary>
        public void SendClicked()
        {
            // As with Button, CanExecute here does not change IsEnabled, unlike MAUI, which
            // disables the image button while its command cannot execute.
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);

        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image), null);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
        public bool IsOpaque { get => Get<bool>(); set => Set(value); }
    }

    public abstract class ImageSource : Element
    {
        public virtual bool IsEmpty => false;

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };

        public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream) => new StreamImageSource { Stream = stream };

        public static implicit operator ImageSource(string source) =>
            source == null ? null
            : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" ? FromUri(uri) : FromFile(source);

        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get => Get<string>(); set => Set(value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public override string ToString() => $"File: {File}";
        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get => Get<Uri>(); set => Set(value); }
        public override bool IsEmpty => Uri == null;
        public override string ToString() => $"Uri: {Uri}";
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get => Get<Func<CancellationToken, Task<Stream>>>(); set => Set(value); }
        public override bool IsEmpty => Stream == null;
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Color PlaceholderColor { get => Get<Color>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }
        public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
        public int MaxLength { get => Get(int.MaxValue); set => Set(value); }
        public bool IsReadOnly { get => Get<bool>(); set => Set(value); }
        public bool IsSpellCheckEnabled { get => Get(true); set => Set(value); }
        public bool IsTextPredictionEnabled { get => Get(true); set => Set(value); }
        public TextTransform TextTransform { get => Get(TextTransform.Default); set => Set(value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public sealed class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry), null);
        public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.Create(nameof(ReturnCommandParameter), typeof(object), typeof(Entry), null);

        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public bool IsPassword { get => Get<bool>(); set => Set(value); }
        public ReturnType ReturnType { get => Get<ReturnType>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Center); set => Set(value); }

        public event EventHandler Completed;

        /// <summary>What the return key does: raises Completed and runs ReturnCommand.</summary>
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
            if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true)
                ReturnCommand.Execute(ReturnCommandParameter);
        }
    }

    public enum EditorAutoSizeOption { Disabled, TextChanges }

    public class Editor : InputView
    {
        public EditorAutoSizeOption AutoSize { get => Get<EditorAutoSizeOption>(); set => Set(value); }

        public event EventHandler Completed;

        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public sealed class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false,
            BindingMode.TwoWay, propertyChanged: (b, _, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => Get<Color>(); set => Set(value); }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    /// <summary>Checking one radio button unchecks the others of its group (its GroupName, or else its parent's buttons).</summary>
    public class RadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false,
            BindingMode.TwoWay, propertyChanged: (b, _, n) => ((RadioButton)b).OnIsCheckedChanged((bool)n));

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Content { get => Get<object>(); set => Set(value); }
        public object Value { get => Get<object>(); set => Set(value); }
        public string GroupName { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        void OnIsCheckedChanged(bool isChecked)
        {
            // In this stub only buttons that sit directly in the same parent Layout are unchecked,
            // and only if their GroupName matches, so a button whose parent is not a Layout
            // unchecks nothing. MAUI's named groups are not confined to one parent in this way.
            if (isChecked && Parent is Layout layout)
                foreach (var other in layout.Children.OfType<RadioButton>())
                    if (other != this && other.GroupName == GroupName)
                        other.IsChecked = false;
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(isChecked));
        }
    }

    /// <summary>Keeps SelectedIndex and SelectedItem in step over Items (or ItemsSource) and raises SelectedIndexChanged.</summary>
    public class Picker : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1,
            BindingMode.TwoWay, propertyChanged: (b, _, _) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null,
            BindingMode.TwoWay, propertyChanged: (b, _, n) => ((Picker)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
            propertyChanged: (b, _, _) => ((Picker)b).OnItemsSourceChanged());

        public Picker() => Items = new ObservableCollection<string>();

        public IList<string> Items { get; }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public BindingBase ItemDisplayBinding { get => Get<BindingBase>(); set => Set(value); }
        public string Title { get => Get<string>(); set => Set(value); }
        public Color TitleColor { get => Get<Color>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Center); set => Set(value); }

        public event EventHandler SelectedIndexChanged;

        IList Choices => ItemsSource ?? (IList)Items;

        void OnSelectedIndexChanged()
        {
            var i = SelectedIndex;
            SelectedItem = i >= 0 && i < Choices.Count ? Choices[i] : null;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged(object item) => SelectedIndex = item == null ? -1 : Choices.IndexOf(item);

        void OnItemsSourceChanged()
        {
            Items.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                    Items.Add(DisplayOf(item));
        }

        string DisplayOf(object item)
        {
            // This stub follows only a path that names one CLR property of the item, applying no
            // converter or string format. MAUI evaluates ItemDisplayBinding as a full binding.
            if (ItemDisplayBinding is Binding { Path: { } path } && item != null && path != Binding.SelfPath)
                return BindableProperty.FindClrProperty(item.GetType(), path)?.GetValue(item)?.ToString();
            return item?.ToString();
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), null);

        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0d,
            coerceValue: (_, v) => Math.Clamp((double)v, 0, 1));
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBar), null);

        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }

        /// <summary>
        /// Progress is set at once and the task is already complete, so length and easing are
        /// ignored, unlike MAUI, which animates Progress from its current value to the target over
        /// length milliseconds.
        /// </summary>
        public Task<bool> ProgressTo(double value, uint length, Easing easing)
        {
            Progress = value;
            return Task.FromResult(true);
        }
    }

    public class BoxView : View
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public CornerRadius CornerRadius { get => Get<CornerRadius>(); set => Set(value); }
    }

    public enum WebNavigationEvent { Back = 1, Forward = 2, NewPage = 3, Refresh = 4 }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get => Get<string>(); set => Set(value); }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get => Get<string>(); set => Set(value); }
        public string BaseUrl { get => Get<string>(); set => Set(value); }
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
    }

    /// <summary>Loads nothing: setting a URL source prints it and raises Navigating (and Navigated unless cancelled).</summary>
    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null,
            propertyChanged: (b, _, n) => ((WebView)b).OnSourceChanged(n as WebViewSource));

        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        /// <summary>
        /// Fixed at false in this stub because no history is kept, whereas MAUI reports the
        /// platform web view's back and forward state.
        /// </summary>
        public bool CanGoBack => false;
        public bool CanGoForward => false;

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        /// <summary>
        /// Empty in this stub, so neither call raises Navigating. MAUI moves through the web view's
        /// history.
        /// </summary>
        public void GoBack() { }
        public void GoForward() { }
        public void Reload() => OnSourceChanged(Source);

        /// <summary>
        /// The script is not run and the task always yields null, unlike MAUI, which runs it in the
        /// loaded page and returns its result.
        /// </summary>
        public Task<string> EvaluateJavaScriptAsync(string script) => Task.FromResult<string>(null);

        /// <summary>What the page does when it follows a link to <paramref name="url"/>.</summary>
        public void SendNavigating(string url)
        {
            StandIn.Log.Write($"[webview] {url}");
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, Source, url);
            Navigating?.Invoke(this, args);
            if (!args.Cancel)
                Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, Source, url));
        }

        void OnSourceChanged(WebViewSource source)
        {
            if (source is UrlWebViewSource { Url: { } url })
                SendNavigating(url);
        }
    }

    public abstract class Brush : Element
    {
        public virtual bool IsEmpty => false;

        public static implicit operator Brush(Color color) => color == null ? null : new SolidColorBrush(color);
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) => Color = color;

        public Color Color { get => Get<Color>(); set => Set(value); }
        public override bool IsEmpty => Color == null;
    }

    public sealed class GradientStop : Element
    {
        public GradientStop() { }
        public GradientStop(Color color, float offset)
        {
            Color = color;
            Offset = offset;
        }

        public Color Color { get => Get<Color>(); set => Set(value); }
        public float Offset { get => Get<float>(); set => Set(value); }
    }

    public sealed class GradientStopCollection : ObservableCollection<GradientStop> { }

    [ContentProperty(nameof(GradientStops))]
    public abstract class GradientBrush : Brush
    {
        GradientStopCollection _stops = new();

        public GradientStopCollection GradientStops
        {
            get => _stops;
            set
            {
                _stops = value ?? new GradientStopCollection();
                OnPropertyChanged();
            }
        }
        public override bool IsEmpty => GradientStops.Count == 0;
    }

    public class LinearGradientBrush : GradientBrush
    {
        public Point StartPoint { get => Get<Point>(); set => Set(value); }
        public Point EndPoint { get => Get(new Point(1, 1)); set => Set(value); }
    }

    public class Shadow : Element
    {
        public static readonly BindableProperty BrushProperty = BindableProperty.Create(nameof(Brush), typeof(Brush), typeof(Shadow), null);

        public Brush Brush { get => (Brush)GetValue(BrushProperty); set => SetValue(BrushProperty, value); }
        public Point Offset { get => Get<Point>(); set => Set(value); }
        public float Opacity { get => Get(1f); set => Set(value); }
        public float Radius { get => Get(10f); set => Set(value); }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    using System.ComponentModel;
    using System.Globalization;

    public abstract class Shape : View, IShape
    {
        public Brush Fill { get => Get<Brush>(); set => Set(value); }
        public Brush Stroke { get => Get<Brush>(); set => Set(value); }
        public double StrokeThickness { get => Get(1d); set => Set(value); }

        /// <summary>
        /// Every shape gives an empty path for any bounds in this stub, unlike MAUI, where shapes
        /// such as Rectangle and Ellipse build their outline within the bounds.
        /// </summary>
        public virtual PathF PathForBounds(Rect bounds) => new();
    }

    public sealed class Rectangle : Shape
    {
        public double RadiusX { get => Get<double>(); set => Set(value); }
        public double RadiusY { get => Get<double>(); set => Set(value); }
    }

    public sealed class RoundRectangle : Shape
    {
        public CornerRadius CornerRadius { get => Get<CornerRadius>(); set => Set(value); }
    }

    public sealed class Ellipse : Shape { }

    public sealed class Path : Shape
    {
        public Geometry Data { get => Get<Geometry>(); set => Set(value); }
    }

    public abstract class Geometry : BindableObject { }

    /// <summary>Keeps the path markup it was made from; nothing is drawn.</summary>
    public sealed class PathGeometry : Geometry
    {
        public string Figures { get; init; }
    }

    public sealed class PathGeometryConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        /// <summary>
        /// The markup is stored as given and not parsed, so malformed path data is accepted here,
        /// unlike MAUI, which parses the string into path figures.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string s ? new PathGeometry { Figures = s } : base.ConvertFrom(context, culture, value);
    }
}
