// Stand-in for Microsoft.Maui.Controls' bindings (path on the BindingContext or Source, followed on the main thread, two-way), value
// converters and commands.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string StringFormat { get; set; }
    public object TargetNullValue { get; set; }
    public object FallbackValue { get; set; }
}

public sealed class Binding : BindingBase
{
    public const string SelfPath = ".";

    public Binding() { }

    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
        string stringFormat = null, object source = null)
    {
        Path = path;
        Mode = mode;
        Converter = converter;
        ConverterParameter = converterParameter;
        StringFormat = stringFormat;
        Source = source;
    }

    public string Path { get; set; } = SelfPath;
    public IValueConverter Converter { get; set; }
    public object ConverterParameter { get; set; }
    public object Source { get; set; }

    /// <summary>For a lambda that is not a plain member path: evaluated on the source, refreshed on any change of it.</summary>
    internal Func<object, object> Getter { get; init; }

    public static BindingBase Create<TSource, TProperty>(Expression<Func<TSource, TProperty>> getter, BindingMode mode = BindingMode.Default,
        IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null,
        object fallbackValue = null, object targetNullValue = null)
    {
        var path = PathOf(getter.Body, getter.Parameters[0]);
        Func<object, object> compiled = null;
        if (path == null)
        {
            var f = getter.Compile();
            compiled = o => o is TSource s ? f(s) : null;
        }
        return new Binding(path ?? SelfPath, mode, converter, converterParameter, stringFormat, source)
        {
            Getter = compiled, FallbackValue = fallbackValue, TargetNullValue = targetNullValue,
        };
    }

    static string PathOf(Expression e, ParameterExpression parameter)
    {
        var parts = new List<string>();
        while (true)
        {
            switch (e)
            {
                case UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u:
                    e = u.Operand;
                    continue;
                case MemberExpression m when m.Member is PropertyInfo or FieldInfo && m.Expression != null:
                    parts.Insert(0, m.Member.Name);
                    e = m.Expression;
                    continue;
                case MethodCallExpression { Method.Name: "get_Item", Arguments.Count: 1 } c when c.Arguments[0] is ConstantExpression k:
                    parts.Insert(0, $"[{k.Value}]");
                    e = c.Object;
                    continue;
                case ParameterExpression p when p == parameter:
                    return parts.Count == 0 ? SelfPath : string.Join(".", parts).Replace(".[", "[");
                default:
                    return null;
            }
        }
    }
}

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
        IValueConverter converter = null, string stringFormat = null) =>
        self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

    public static void SetBinding<TSource, TProperty>(this BindableObject self, BindableProperty targetProperty,
        Expression<Func<TSource, TProperty>> getter, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
        object converterParameter = null, string stringFormat = null, object source = null, object fallbackValue = null,
        object targetNullValue = null) =>
        self.SetBinding(targetProperty, Binding.Create(getter, mode, converter, converterParameter, stringFormat, source, fallbackValue, targetNullValue));

    /// <summary>
    /// The value is chosen once, from UserAppTheme alone. MAUI's SetAppTheme also follows the
    /// system theme when no user theme is set, and it updates the property when the theme changes.
    /// </summary>
    public static void SetAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark) =>
        self.SetValue(targetProperty, Application.Current?.UserAppTheme == ApplicationModel.AppTheme.Dark ? dark : light);

    public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark) =>
        self.SetAppTheme(targetProperty, light, dark);
}

public class Command : ICommand
{
    readonly Action<object> _execute;
    readonly Func<object, bool> _canExecute;

    public Command(Action<object> execute) : this(execute, null) { }
    /// <summary>
    /// A null execute is accepted here and fails only when Execute runs, unlike MAUI, whose
    /// constructor throws ArgumentNullException.
    /// </summary>
    public Command(Action execute) : this(_ => execute()) { }
    /// <summary>
    /// Null arguments pass here as well, unlike MAUI, which throws ArgumentNullException for a null
    /// execute or canExecute.
    /// </summary>
    public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute()) { }

    /// <summary>
    /// A null canExecute means always executable here, unlike MAUI, whose two-argument constructor
    /// throws ArgumentNullException for it.
    /// </summary>
    public Command(Action<object> execute, Func<object, bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void Execute(object parameter) => _execute(parameter);

    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

public sealed class Command<T> : Command
{
    public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
    public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }

    /// <summary>
    /// A parameter of another type is converted when possible and otherwise becomes default(T), so
    /// execute always runs. MAUI skips execute and reports CanExecute false for a parameter that
    /// isn't a T, or for null when T is a non-nullable value type.
    /// </summary>
    static T Cast(object o) => o is T t ? t : TypeConversion.TryConvert(o, typeof(T), out var c) && c is T ct ? ct : default;
}

/// <summary>A live binding: from its source along its path to a target property (or to an observer, for a DataTrigger),
/// and back when two-way.</summary>
internal sealed class BindingExpression
{
    readonly BindableObject _target;
    readonly Action<object> _observer;
    readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _subscriptions = new();
    readonly string[] _parts;
    object _leafOwner;
    string _leafPart;
    bool _writingBack;
    bool _detached;

    internal BindingExpression(BindableObject target, BindableProperty property, BindingBase binding, Action<object> observer)
    {
        _target = target;
        Property = property;
        Binding = binding as Binding ?? new Binding();
        _observer = observer;
        _parts = SplitPath(Binding.Path);
    }

    internal BindableProperty Property { get; }
    internal Binding Binding { get; }
    /// <summary>A binding set by a style or trigger setter delivers as that setter does.</summary>
    internal SetOrigin Origin { get; init; } = SetOrigin.Binding;

    internal BindingMode Mode => Binding.Mode != BindingMode.Default ? Binding.Mode : Property?.DefaultBindingMode ?? BindingMode.OneWay;

    Type TargetType => Property?.ReturnType ?? typeof(object);

    internal void OnContextChanged()
    {
        if (Binding.Source == null)
            Apply();
    }

    internal void Detach()
    {
        _detached = true;
        Unsubscribe();
    }

    internal void Apply()
    {
        if (_detached)
            return;
        Unsubscribe();
        _leafOwner = null;
        _leafPart = null;
        var source = Binding.Source ?? (Property == BindableObject.BindingContextProperty ? _target.InheritedBindingContext : _target.BindingContext);
        var follow = Mode != BindingMode.OneTime;
        var resolved = Resolve(source, follow, out var value);
        if (Mode == BindingMode.OneWayToSource)
        {
            OnTargetChanged();
            return;
        }
        Push(resolved, value);
    }

    /// <summary>The target changed: a two-way (or one-way-to-source) binding writes the value back to its source.</summary>
    internal void OnTargetChanged()
    {
        if (_detached || Property == null || Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource) || _leafOwner == null)
            return;
        var value = _target.GetValue(Property);
        var member = MemberOf(_leafOwner.GetType(), _leafPart);
        if (member is not PropertyInfo { CanWrite: true } prop || prop.SetMethod?.IsPublic != true)
            return;
        if (Binding.Converter != null)
            value = Binding.Converter.ConvertBack(value, prop.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
        if (!TypeConversion.TryConvert(value, prop.PropertyType, out var converted))
            return;
        _writingBack = true;
        try { prop.SetValue(_leafOwner, converted); }
        finally { _writingBack = false; }
    }

    bool Resolve(object source, bool follow, out object value)
    {
        value = null;
        var current = source;
        if (Binding.Getter != null)
        {
            if (current == null)
                return false;
            if (follow)
                Subscribe(current, null);
            try
            {
                value = Binding.Getter(current);
                return true;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }
        for (var i = 0; i < _parts.Length; i++)
        {
            if (current == null)
                return false;
            if (follow)
                Subscribe(current, _parts[i]);
            if (i == _parts.Length - 1)
            {
                _leafOwner = current;
                _leafPart = _parts[i];
            }
            if (!TryGetPart(current, _parts[i], out current))
                return false;
        }
        value = current;
        return source != null;
    }

    void Push(bool resolved, object value)
    {
        if (!resolved)
        {
            if (Binding.FallbackValue != null)
                Deliver(Binding.FallbackValue);
            else if (_observer != null)
                _observer(null);
            else
                _target.ResetValue(Property);
            return;
        }
        if (value == null && Binding.TargetNullValue != null)
            value = Binding.TargetNullValue;
        if (Binding.Converter != null)
            value = Binding.Converter.Convert(value, TargetType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
        if (Binding.StringFormat != null && (TargetType == typeof(string) || TargetType == typeof(object)))
            value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
        Deliver(value);
    }

    void Deliver(object value)
    {
        if (_observer != null)
        {
            _observer(value);
            return;
        }
        if (TypeConversion.TryConvert(value, TargetType, out var converted))
            _target.SetValueBy(Property, converted, Origin);
    }

    void Subscribe(object source, string part)
    {
        if (source is not INotifyPropertyChanged npc)
            return;
        var name = part == null ? null : part.StartsWith('[') ? "Item" : part;
        var weak = new WeakReference<BindingExpression>(this);
        PropertyChangedEventHandler handler = null;
        handler = (_, e) =>
        {
            if (!weak.TryGetTarget(out var expression) || expression._detached)
            {
                npc.PropertyChanged -= handler;
                return;
            }
            if (expression._writingBack && ReferenceEquals(npc, expression._leafOwner))
                return;
            if (name == null || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == "Item" && e.PropertyName == "Item[]"))
            {
                // A change raised on another thread is applied on the main thread.
                if (expression._target.Dispatcher.IsDispatchRequired)
                    expression._target.Dispatcher.Dispatch(expression.Apply);
                else
                    expression.Apply();
            }
        };
        npc.PropertyChanged += handler;
        _subscriptions.Add((npc, handler));
    }

    void Unsubscribe()
    {
        foreach (var (source, handler) in _subscriptions)
            source.PropertyChanged -= handler;
        _subscriptions.Clear();
    }

    static string[] SplitPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || path.Trim() == Binding.SelfPath)
            return Array.Empty<string>();
        var parts = new List<string>();
        foreach (var piece in path.Trim().Split('.'))
        {
            var rest = piece.Trim();
            while (rest.Length > 0)
            {
                var open = rest.IndexOf('[');
                if (open < 0) { parts.Add(rest); break; }
                if (open > 0) parts.Add(rest[..open]);
                var close = rest.IndexOf(']', open);
                parts.Add(rest[open..(close + 1)]);
                rest = rest[(close + 1)..];
            }
        }
        return parts.ToArray();
    }

    static MemberInfo MemberOf(Type type, string name) =>
        name.StartsWith('[') ? null : (MemberInfo)BindableProperty.FindClrProperty(type, name) ?? type.GetField(name, BindingFlags.Public | BindingFlags.Instance);

    static bool TryGetPart(object owner, string part, out object value)
    {
        value = null;
        if (part.StartsWith('['))
        {
            var index = part[1..^1];
            switch (owner)
            {
                case IList list when int.TryParse(index, out var i):
                    if (i < 0 || i >= list.Count) return false;
                    value = list[i];
                    return true;
                case IDictionary dict:
                    value = dict.Contains(index) ? dict[index] : null;
                    return true;
            }
            var indexer = owner.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
            if (indexer == null)
                return false;
            var parameterType = indexer.GetIndexParameters()[0].ParameterType;
            if (!TypeConversion.TryConvert(index, parameterType, out var key))
                return false;
            try { value = indexer.GetValue(owner, new[] { key }); return true; }
            catch (TargetInvocationException) { return false; }
        }
        switch (MemberOf(owner.GetType(), part))
        {
            case PropertyInfo p:
                value = p.GetValue(owner);
                return true;
            case FieldInfo f:
                value = f.GetValue(owner);
                return true;
            default:
                return false;
        }
    }
}
