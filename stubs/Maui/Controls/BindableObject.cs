// Stand-in for Microsoft.Maui.Controls' BindableObject and BindableProperty: values kept by name, PropertyChanged, BindingContext flowing to children.
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public sealed class BindableProperty
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    static readonly Dictionary<(Type, string), BindableProperty> Found = new();

    /// <summary>
    /// A null property name, return type or declaring type is accepted in this stub, unlike MAUI,
    /// whose constructor throws ArgumentNullException for each.
    /// </summary>
    BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode, bool attached)
    {
        PropertyName = propertyName;
        ReturnType = returnType;
        DeclaringType = declaringType;
        DefaultValue = defaultValue ?? (returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null ? Activator.CreateInstance(returnType) : null);
        DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
        Key = attached ? declaringType.Name + "." + propertyName : propertyName;
    }

    public string PropertyName { get; }
    public Type ReturnType { get; }
    public Type DeclaringType { get; }
    public object DefaultValue { get; }
    public BindingMode DefaultBindingMode { get; }
    /// <summary>
    /// Always false here, and no read-only property can be made, unlike MAUI, which reports true
    /// for a property made with CreateReadOnly.
    /// </summary>
    public bool IsReadOnly => false;

    /// <summary>Where the value is kept in a BindableObject: the property name, or Owner.Name for an attached property.</summary>
    internal string Key { get; }
    internal BindingPropertyChangedDelegate Changed { get; private init; }
    internal BindingPropertyChangingDelegate Changing { get; private init; }
    internal ValidateValueDelegate Validate { get; private init; }
    internal CoerceValueDelegate Coerce { get; private init; }
    internal CreateDefaultValueDelegate DefaultValueCreator { get; private init; }
    /// <summary>Set for a property found by name that has no static XxxProperty field: its value is the CLR property's.</summary>
    internal PropertyInfo ClrProperty { get; private init; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
        new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, false)
        {
            Changed = propertyChanged, Changing = propertyChanging, Validate = validateValue, Coerce = coerceValue, DefaultValueCreator = defaultValueCreator,
        };

    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
        new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, true)
        {
            Changed = propertyChanged, Changing = propertyChanging, Validate = validateValue, Coerce = coerceValue, DefaultValueCreator = defaultValueCreator,
        };

    /// <summary>The property named <paramref name="name"/> of <paramref name="type"/>: its static NameProperty field, else one made
    /// for its CLR property (null when the type has neither).</summary>
    internal static BindableProperty Lookup(Type type, string name)
    {
        lock (Found)
        {
            if (Found.TryGetValue((type, name), out var known))
                return known;
            BindableProperty found = null;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.GetValue(null) as BindableProperty;
            if (found == null)
            {
                var clr = FindClrProperty(type, name);
                if (clr != null)
                    found = new BindableProperty(name, clr.PropertyType, clr.DeclaringType, null, BindingMode.OneWay, false) { ClrProperty = clr };
            }
            return Found[(type, name)] = found;
        }
    }

    internal static PropertyInfo FindClrProperty(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (p != null && p.GetIndexParameters().Length == 0)
                return p;
        }
        return null;
    }

    internal object GetDefault(BindableObject bindable) => DefaultValueCreator != null ? DefaultValueCreator(bindable) : DefaultValue;

    public override string ToString() => Key;
}

/// <summary>Where a value comes from: code (which drops one-way bindings and dynamic resources on the property, as MAUI does),
/// a binding or dynamic resource, or a style or trigger.</summary>
internal enum SetOrigin { Manual, Binding, Style }

public abstract class BindableObject : INotifyPropertyChanged
{
    /// <summary>The property a binding (or style) is setting through its CLR setter right now: only that one counts as
    /// set by it; anything its change sets in turn is set as by code.</summary>
    [ThreadStatic] static (BindableObject Target, string Key, SetOrigin Origin)? t_pending;

    /// <summary>
    /// Values are kept by Key, not by property object as in MAUI. Two non-attached properties with
    /// the same name therefore share one slot on an object, so setting one changes what the other
    /// reads.
    /// </summary>
    readonly Dictionary<string, object> _values = new();
    internal readonly Dictionary<string, BindingExpression> Bindings = new();
    /// <summary>Expressions that follow this object's BindingContext without setting a property (DataTriggers).</summary>
    internal readonly List<BindingExpression> ContextObservers = new();
    object _context;
    bool _contextSet;
    /// <summary>Properties an active trigger holds, with the value underneath (what code and bindings set meanwhile).</summary>
    Dictionary<string, (bool WasSet, object Value)> _held;
    Dictionary<string, int> _holders; // how many triggers hold each property: the value underneath comes back when the last lets go

    public static readonly BindableProperty BindingContextProperty =
        BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

    public event PropertyChangedEventHandler PropertyChanged;
    public event PropertyChangingEventHandler PropertyChanging;
    public event EventHandler BindingContextChanged;

    public IDispatcher Dispatcher => Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();

    public object BindingContext
    {
        get => _context;
        set => SetBindingContext(value, true);
    }

    /// <summary>The BindingContext this object's parent hands down (a binding on BindingContext itself reads from it).</summary>
    internal object InheritedBindingContext { get; private set; }

    public object GetValue(BindableProperty property)
    {
        if (property == BindingContextProperty)
            return BindingContext;
        if (_values.TryGetValue(property.Key, out var value))
            return value;
        if (property.ClrProperty != null && property.ClrProperty.DeclaringType!.IsInstanceOfType(this))
            return property.ClrProperty.GetValue(this);
        return property.GetDefault(this);
    }

    public void SetValue(BindableProperty property, object value) => SetValueFrom(property, value, OriginFor(property.Key));

    public void ClearValue(BindableProperty property)
    {
        if (!_values.TryGetValue(property.Key, out var old))
            return;
        OnPropertyChanging(property.PropertyName);
        _values.Remove(property.Key);
        property.Changed?.Invoke(this, old, GetValue(property));
        OnPropertyChanged(property.PropertyName);
    }

    public bool IsSet(BindableProperty property) => _values.ContainsKey(property.Key);

    public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBinding(targetProperty, binding, SetOrigin.Binding);

    internal void SetBinding(BindableProperty targetProperty, BindingBase binding, SetOrigin origin)
    {
        RemoveBinding(targetProperty);
        var expression = new BindingExpression(this, targetProperty, binding, null) { Origin = origin };
        Bindings[targetProperty.Key] = expression;
        expression.Apply();
    }

    public void RemoveBinding(BindableProperty property)
    {
        if (Bindings.Remove(property.Key, out var old))
            old.Detach();
    }

    public BindingBase GetBinding(BindableProperty property) => Bindings.TryGetValue(property.Key, out var e) ? e.Binding : null;

    protected internal static void SetInheritedBindingContext(BindableObject bindable, object value) => bindable?.SetBindingContext(value, false);

    protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

    /// <summary>Hands the BindingContext down to the children (Element does).</summary>
    internal virtual void PropagateBindingContext() { }

    /// <summary>Called before code sets a property: drops what MAUI drops then (Element also drops a dynamic resource).</summary>
    internal virtual void OnManualSet(string key)
    {
        if (Bindings.TryGetValue(key, out var b) && b.Mode is BindingMode.OneWay or BindingMode.OneTime)
            RemoveBinding(b.Property);
    }

    private protected T Get<T>(T defaultValue = default, [CallerMemberName] string propertyName = null) =>
        _values.TryGetValue(propertyName!, out var value) && value is T typed ? typed : defaultValue;

    private protected void Set<T>(T value, [CallerMemberName] string propertyName = null) =>
        SetValueCore(propertyName, null, value, OriginFor(propertyName));

    SetOrigin OriginFor(string key) =>
        t_pending is { } pending && ReferenceEquals(pending.Target, this) && pending.Key == key ? pending.Origin : SetOrigin.Manual;

    internal void SetValueFrom(BindableProperty property, object value, SetOrigin origin)
    {
        if (property == BindingContextProperty)
        {
            SetBindingContext(value, true);
            return;
        }
        // A value that can't be converted throws ArgumentException here, unlike MAUI, which logs a
        // warning and leaves the property as it was.
        if (!TypeConversion.TryConvert(value, property.ReturnType, out var converted))
            throw new ArgumentException($"Value of type {value?.GetType().Name ?? "null"} is not valid for {property.PropertyName} ({property.ReturnType.Name})");
        if (property.ClrProperty is { CanWrite: true } clr && clr.SetMethod!.IsPublic && clr.DeclaringType!.IsInstanceOfType(this))
        {
            var previous = t_pending;
            t_pending = (this, property.Key, origin);
            try { clr.SetValue(this, converted); }
            finally { t_pending = previous; }
            return;
        }
        SetValueCore(property.Key, property, converted, origin);
    }

    internal bool SetValueCore(string key, BindableProperty property, object value, SetOrigin origin)
    {
        if (origin == SetOrigin.Manual)
            OnManualSet(key);
        if (origin != SetOrigin.Style && _held != null && _held.ContainsKey(key))
        {
            _held[key] = (true, value);
            return false;
        }
        var name = property?.PropertyName ?? key;
        var had = _values.TryGetValue(key, out var old);
        if (!had && property != null)
            old = GetValue(property);
        if (property?.Validate != null && !property.Validate(this, value))
            throw new ArgumentException($"Value is an invalid value for {name}", nameof(value));
        if (property?.Coerce != null)
            value = property.Coerce(this, value);
        if ((had || property != null) && Equals(old, value))
            return false;
        OnPropertyChanging(name);
        property?.Changing?.Invoke(this, old, value);
        _values[key] = value;
        property?.Changed?.Invoke(this, old, value);
        OnPropertyChanged(name);
        if (origin != SetOrigin.Binding && Bindings.TryGetValue(key, out var binding))
            binding.OnTargetChanged();
        return true;
    }

    /// <summary>Sets a value as a binding (or dynamic resource, or trigger) does, without dropping bindings.</summary>
    internal void SetValueBy(BindableProperty property, object value, SetOrigin origin) => SetValueFrom(property, value, origin);

    /// <summary>A trigger takes hold of a property: its value stays the trigger's until it lets go.</summary>
    internal void HoldValue(BindableProperty property)
    {
        _held ??= new Dictionary<string, (bool, object)>();
        _holders ??= new Dictionary<string, int>();
        if (!_held.ContainsKey(property.Key))
            _held[property.Key] = (IsSet(property), GetValue(property));
        _holders[property.Key] = _holders.GetValueOrDefault(property.Key) + 1;
    }

    /// <summary>The trigger lets go: the value underneath comes back.</summary>
    internal void LetGo(BindableProperty property)
    {
        if (_held == null || !_held.ContainsKey(property.Key) || --_holders[property.Key] > 0 || !_held.Remove(property.Key, out var under))
            return;
        if (under.WasSet)
            SetValueBy(property, under.Value, SetOrigin.Style);
        else
            ClearValue(property);
    }

    /// <summary>Back to the default value, as a binding does when its source is gone.</summary>
    internal void ResetValue(BindableProperty property)
    {
        if (_held != null && _held.ContainsKey(property.Key))
            _held[property.Key] = (false, null);
        else if (_values.ContainsKey(property.Key))
            ClearValue(property);
    }

    internal void SetBindingContext(object value, bool isExplicit)
    {
        if (!isExplicit)
        {
            InheritedBindingContext = value;
            if (Bindings.TryGetValue(BindingContextProperty.Key, out var ownBinding))
            {
                ownBinding.OnContextChanged();
                return;
            }
            if (_contextSet)
                return;
        }
        else
            _contextSet = true;
        if (ReferenceEquals(_context, value))
            return;
        _context = value;
        foreach (var binding in Bindings.Values.ToList())
            if (binding.Property != BindingContextProperty)
                binding.OnContextChanged();
        foreach (var observer in ContextObservers.ToList())
            observer.OnContextChanged();
        PropagateBindingContext();
        OnPropertyChanged(nameof(BindingContext));
        OnBindingContextChanged();
    }
}
