// Stand-in for Microsoft.Maui.Controls' Element, ResourceDictionary, Style/Setter, DataTrigger, Behavior, DataTemplate and tap gestures.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Imitates MAUI's element tree, resource dictionaries, styles, data triggers, behaviors,
    /// templates and tap gestures. Setting an Element's Parent passes down the binding context and
    /// looks up its dynamic resources again. Every ResourceDictionary change raises one static
    /// event, which Element handles by re-applying the matching dynamic resources of each live
    /// element it holds by weak reference. Style and trigger setters apply values through
    /// SetOrigin.Style, and a DataTrigger holds those values while its binding matches and lets
    /// them go when it stops matching.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    public abstract class Element : BindableObject, IElement, IVisualTreeElement
    {
        static readonly List<WeakReference<Element>> DynamicUsers = new();

        Element _parent;
        Dictionary<BindableProperty, (string Key, SetOrigin Origin)> _dynamicResources;
        readonly List<BindableObject> _attachedChildren = new();

        static Element() => ResourceDictionary.ValueChanged += OnResourceChanged;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value))
                    return;
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                ParentChanged?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged(nameof(Parent));
                RefreshDynamicResources(this);
            }
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get => Get<string>(); set => Set(value); }
        public string AutomationId { get => Get<string>(); set => Set(value); }
        public string ClassId { get => Get<string>(); set => Set(value); }

        public event EventHandler ParentChanged;

        protected virtual void OnParentSet() { }

        /// <summary>The element registered under that name in the nearest name scope (the page's, or a template item's).</summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (NameScope.GetNameScope(e) is { } scope)
                    return scope.FindByName(name);
            throw new InvalidOperationException("This element is not in a namescope");
        }

        public void SetDynamicResource(BindableProperty property, string key) => SetDynamicResource(property, key, SetOrigin.Binding);

        /// <summary>A style's or trigger's setter sets its resource as that setter does (over the value a trigger holds).</summary>
        internal void SetDynamicResource(BindableProperty property, string key, SetOrigin origin)
        {
            _dynamicResources ??= new Dictionary<BindableProperty, (string, SetOrigin)>();
            if (_dynamicResources.Count == 0)
                lock (DynamicUsers)
                    DynamicUsers.Add(new WeakReference<Element>(this));
            _dynamicResources[property] = (key, origin);
            ApplyDynamicResource(property, key, origin);
        }

        public void RemoveDynamicResource(BindableProperty property) => _dynamicResources?.Remove(property);

        /// <summary>Looks a resource up in this element's resources, its parents', then the application's.</summary>
        internal bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.OwnResources is { } resources && resources.TryGetValue(key, out value))
                    return true;
            value = null;
            return Application.Current?.Resources.TryGetValue(key, out value) == true;
        }

        /// <summary>The element's own resources if it has any (VisualElement, Application).</summary>
        internal virtual ResourceDictionary OwnResources => null;

        /// <summary>The objects below this one in the tree: the BindingContext flows to them, resources are looked up from them.</summary>
        internal virtual IEnumerable<BindableObject> LogicalItems() => _attachedChildren;

        /// <summary>An object held by one of this element's attached properties (a page's TitleView, BackButtonBehavior).</summary>
        internal void AttachChild(BindableObject oldChild, BindableObject newChild)
        {
            if (oldChild != null)
            {
                _attachedChildren.Remove(oldChild);
                if (oldChild is Element oe && oe.Parent == this)
                    oe.Parent = null;
            }
            if (newChild == null)
                return;
            _attachedChildren.Add(newChild);
            if (newChild is Element ne)
                ne.Parent = this;
            else
                SetInheritedBindingContext(newChild, BindingContext);
        }

        internal void Adopt(Element child)
        {
            if (child != null)
                child.Parent = this;
        }

        internal void Release(Element child)
        {
            if (child != null && child.Parent == this)
                child.Parent = null;
        }

        internal override void PropagateBindingContext()
        {
            foreach (var child in LogicalItems().ToList())
                SetInheritedBindingContext(child, BindingContext);
        }

        internal override void OnManualSet(string key)
        {
            base.OnManualSet(key);
            if (_dynamicResources != null)
                foreach (var p in _dynamicResources.Keys.Where(p => p.Key == key).ToList())
                    _dynamicResources.Remove(p);
        }

        IReadOnlyList<IVisualTreeElement> IVisualTreeElement.GetVisualChildren() => LogicalItems().OfType<IVisualTreeElement>().ToList();

        IVisualTreeElement IVisualTreeElement.GetVisualParent() => Parent;

        void ApplyDynamicResource(BindableProperty property, string key, SetOrigin origin)
        {
            if (TryFindResource(key, out var value) && TypeConversion.TryConvert(value, property.ReturnType, out var converted))
                SetValueBy(property, converted, origin);
        }

        static void RefreshDynamicResources(BindableObject node)
        {
            if (node is not Element e)
                return;
            if (e._dynamicResources is { Count: > 0 })
                foreach (var (property, (key, origin)) in e._dynamicResources.ToList())
                    e.ApplyDynamicResource(property, key, origin);
            foreach (var child in e.LogicalItems().ToList())
                RefreshDynamicResources(child);
        }

        static void OnResourceChanged(string key)
        {
            List<Element> live = new();
            lock (DynamicUsers)
            {
                DynamicUsers.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in DynamicUsers)
                    if (w.TryGetTarget(out var e))
                        live.Add(e);
            }
            foreach (var e in live)
                if (e._dynamicResources != null)
                    foreach (var (property, (k, origin)) in e._dynamicResources.ToList())
                        if (key == null || k == key)
                            e.ApplyDynamicResource(property, k, origin);
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T t ? t : default;
    }

    /// <summary>Keyed resources; lookups also search the merged dictionaries. A change of a value reaches every DynamicResource on it.</summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        internal static event Action<string> ValueChanged;

        /// <summary>A dictionary was replaced (an element's or the application's Resources): every dynamic resource looks again.</summary>
        internal static void NotifyReplaced() => ValueChanged?.Invoke(null);

        readonly Dictionary<string, object> _inner = new();
        readonly ObservableCollection<ResourceDictionary> _merged = new();

        public ResourceDictionary() => _merged.CollectionChanged += (_, _) => ValueChanged?.Invoke(null);

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;
        /// <summary>
        /// Source only stores the Uri in this stub and loads nothing from it, unlike MAUI, where
        /// setting Source brings in the resources of the XAML dictionary it names.
        /// </summary>
        public Uri Source { get; set; }
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;

        public object this[string index]
        {
            get => TryGetValue(index, out var value) ? value : throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            set
            {
                _inner[index] = value;
                ValueChanged?.Invoke(index);
            }
        }

        public void Add(string key, object value)
        {
            _inner.Add(key, value);
            ValueChanged?.Invoke(key);
        }

        public void Add(Style style) => Add(style.TargetType.FullName!, style);

        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);

        public bool ContainsKey(string key) => _inner.ContainsKey(key);

        public bool Remove(string key) => _inner.Remove(key);

        public void Clear() => _inner.Clear();

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value))
                return true;
            for (var i = _merged.Count - 1; i >= 0; i--)
                if (_merged[i].TryGetValue(key, out value))
                    return true;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }

        IEnumerable<Setter> AllSetters => (BasedOn?.AllSetters ?? Enumerable.Empty<Setter>()).Concat(Setters);

        internal void Apply(BindableObject target)
        {
            foreach (var setter in AllSetters)
                setter.Apply(target);
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var setter in AllSetters)
                setter.Unapply(target);
        }
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// TargetName is stored but ignored by Apply and Unapply, which always act on the target
        /// itself, unlike MAUI, where a setter with a TargetName applies to the named element, as
        /// visual-state setters use.
        /// </summary>
        public string TargetName { get; set; }

        internal void Apply(BindableObject target)
        {
            if (Property == null)
                return;
            switch (Value)
            {
                case BindingBase binding:
                    target.SetBinding(Property, binding, SetOrigin.Style);
                    break;
                case DynamicResource dynamic when target is Element element:
                    element.SetDynamicResource(Property, dynamic.Key, SetOrigin.Style);
                    break;
                default:
                    if (TypeConversion.TryConvert(Value, Property.ReturnType, out var value))
                        target.SetValueBy(Property, value, SetOrigin.Style);
                    break;
            }
        }

        internal void Unapply(BindableObject target)
        {
            if (Property == null)
                return;
            if (Value is BindingBase)
                target.RemoveBinding(Property);
            if (Value is DynamicResource && target is Element element)
                element.RemoveDynamicResource(Property);
            target.ClearValue(Property);
        }
    }

    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    /// <summary>A list of triggers or behaviors that attaches each one to its owner as it is added.</summary>
    internal sealed class AttachedCollection<T> : Collection<T> where T : IAttachedObject
    {
        readonly BindableObject _owner;

        public AttachedCollection(BindableObject owner) => _owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.AttachTo(_owner);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.DetachFrom(_owner);
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
                RemoveItem(Count - 1);
        }
    }

    public abstract class TriggerBase : BindableObject, IAttachedObject
    {
        internal TriggerBase(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public bool IsSealed { get; set; }

        void IAttachedObject.AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        internal abstract void OnAttachedTo(BindableObject bindable);
        internal abstract void OnDetachingFrom(BindableObject bindable);
    }

    /// <summary>Applies its setters to the element while the binding's value equals Value, and takes them back after.</summary>
    [ContentProperty(nameof(Setters))]
    public sealed class DataTrigger : TriggerBase
    {
        sealed class State
        {
            public BindingExpression Expression;
            public bool Active;
        }

        readonly ConditionalWeakTable<BindableObject, State> _states = new();

        public DataTrigger(Type targetType) : base(targetType) { }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void OnAttachedTo(BindableObject bindable)
        {
            var state = new State();
            _states.AddOrUpdate(bindable, state);
            state.Expression = new BindingExpression(bindable, null, Binding, value => Evaluate(bindable, state, value));
            bindable.ContextObservers.Add(state.Expression);
            state.Expression.Apply();
        }

        internal override void OnDetachingFrom(BindableObject bindable)
        {
            if (!_states.TryGetValue(bindable, out var state))
                return;
            bindable.ContextObservers.Remove(state.Expression);
            state.Expression.Detach();
            Evaluate(bindable, state, new object());
            _states.Remove(bindable);
        }

        /// <summary>Evaluates the binding again on every element (after the XAML loader resolved an x:Reference source).</summary>
        internal void Refresh()
        {
            foreach (var (_, state) in _states)
                state.Expression.Apply();
        }

        void Evaluate(BindableObject target, State state, object value)
        {
            var match = Matches(value, Value);
            if (match == state.Active)
                return;
            state.Active = match;
            foreach (var setter in match ? Setters : Setters.Reverse())
            {
                if (setter.Property == null)
                    continue;
                if (match)
                {
                    target.HoldValue(setter.Property);
                    setter.Apply(target);
                }
                else
                {
                    if (setter.Value is BindingBase)
                        target.RemoveBinding(setter.Property);
                    if (setter.Value is DynamicResource && target is Element element)
                        element.RemoveDynamicResource(setter.Property);
                    target.LetGo(setter.Property);
                }
            }
        }

        static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected))
                return true;
            if (actual == null || expected == null)
                return false;
            if (TypeConversion.TryConvert(expected, actual.GetType(), out var converted) && Equals(actual, converted))
                return true;
            return string.Equals(actual.ToString(), expected.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        protected Behavior() : this(typeof(BindableObject)) { }

        internal Behavior(Type associatedType) => AssociatedType = associatedType;

        protected Type AssociatedType { get; }

        void IAttachedObject.AttachTo(BindableObject bindable)
        {
            if (!AssociatedType.IsInstanceOfType(bindable))
                throw new InvalidOperationException("bindable not an instance of AssociatedType");
            OnAttachedTo(bindable);
        }

        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable) { }

        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnAttachedTo(T bindable) { }

        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public abstract class ElementTemplate
    {
        readonly Func<object> _load;

        internal ElementTemplate() { }

        internal ElementTemplate(Type type) : this(() => CreateFromServices(type)) => Type = type;

        internal ElementTemplate(Func<object> loadTemplate) => _load = loadTemplate;

        internal Type Type { get; }

        /// <summary>Content made fresh each time; a template of a type is created through the app's services (so its
        /// constructor gets its view-model injected).</summary>
        public object CreateContent() => _load?.Invoke();

        internal static object CreateFromServices(Type type)
        {
            var services = MauiApp.CurrentServices;
            return services != null ? ActivatorUtilities.GetServiceOrCreateInstance(services, type) : Activator.CreateInstance(type);
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
        public ControlTemplate(Type type) : base(type) { }
        public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) => Parameter = parameter;

        public object Parameter { get; }

        /// <summary>
        /// Always gives null in this stub, unlike MAUI, which reports the tap point relative to the
        /// given element when the platform supplies one.
        /// </summary>
        public Point? GetPosition(Element relativeTo) => null;
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public int NumberOfTapsRequired { get => Get(1); set => Set(value); }

        public event EventHandler<TappedEventArgs> Tapped;

        /// <summary>What a tap on <paramref name="sender"/> does: runs Command with CommandParameter and raises Tapped.</summary>
        public void SendTapped(View sender)
        {
            var parameter = CommandParameter;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
            Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty =
            BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new();

        public object FindByName(string name) => _names.TryGetValue(name, out var element) ? element : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (!_names.TryAdd(name, scopedElement))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
        }

        public void UnregisterName(string name) => _names.Remove(name);

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }

    /// <summary>A {DynamicResource key} held by a Setter until the style or trigger applies it.</summary>
    public sealed class DynamicResource
    {
        public DynamicResource(string key) => Key = key;
        public string Key { get; }
    }
}
