// Stand-in for Microsoft.Maui.Controls' bindable objects (MAUI is not served here): values are kept by property
// name, PropertyChanged is raised when one changes.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public sealed class BindableProperty
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    BindableProperty(string propertyName, Type returnType, object defaultValue, BindingMode defaultBindingMode, BindingPropertyChangedDelegate propertyChanged)
    {
        PropertyName = propertyName;
        ReturnType = returnType;
        DefaultValue = defaultValue;
        DefaultBindingMode = defaultBindingMode;
        Changed = propertyChanged;
    }

    public string PropertyName { get; }
    public Type ReturnType { get; }
    public object DefaultValue { get; }
    public BindingMode DefaultBindingMode { get; }
    internal BindingPropertyChangedDelegate Changed { get; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null) =>
        new(propertyName, returnType, defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null), defaultBindingMode, propertyChanged);
}

public abstract class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<string, object> _values = new();

    public event PropertyChangedEventHandler PropertyChanged;

    public object GetValue(BindableProperty property) =>
        _values.TryGetValue(property.PropertyName, out var value) ? value : property.DefaultValue;

    public void SetValue(BindableProperty property, object value)
    {
        var old = GetValue(property);
        if (Store(property.PropertyName, value))
            property.Changed?.Invoke(this, old, value);
    }

    protected T Get<T>(T defaultValue = default, [CallerMemberName] string propertyName = null) =>
        _values.TryGetValue(propertyName, out var value) ? (T)value : defaultValue;

    protected void Set<T>(T value, [CallerMemberName] string propertyName = null) => Store(propertyName, value);

    bool Store(string propertyName, object value)
    {
        if (_values.TryGetValue(propertyName, out var old) && Equals(old, value))
            return false;
        _values[propertyName] = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
