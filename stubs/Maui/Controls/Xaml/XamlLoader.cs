// Stand-in for MAUI's XAML loading (Microsoft.Maui.Controls.Xaml): a reflection-based loader that InitializeComponent() calls.
using System.Collections;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml
{
    public static class Extensions
    {
        /// <summary>Builds the tree of <paramref name="xaml"/> onto <paramref name="view"/> (a merged ResourceDictionary Source
        /// cannot be found this way: use StandIn.XamlLoader.Load with the texts of the dictionaries).</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            StandIn.XamlLoader.Load(view, "", xaml);
            return view;
        }
    }

    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    /// <summary>One load of a XAML text (or of one DataTemplate's content): creates the elements, sets their attributes and
    /// property elements, adds their children, wires events to the root object's methods, registers x:Name in its name
    /// scope, resolves resources, references and templates, and applies bindings.</summary>
    internal sealed class XamlReader
    {
        internal const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        internal const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string ToolkitNs = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";

        static readonly string[] MauiNamespaces = { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui" };
        static readonly string[] ToolkitNamespaces =
        {
            "CommunityToolkit.Maui.Behaviors", "CommunityToolkit.Maui.Converters", "CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Layouts",
            "CommunityToolkit.Maui.ImageSources", "CommunityToolkit.Maui.Core", "CommunityToolkit.Maui.Animations", "CommunityToolkit.Maui",
        };
        static readonly Dictionary<string, Type> XTypes = new()
        {
            ["String"] = typeof(string), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Double"] = typeof(double),
            ["Single"] = typeof(float), ["Boolean"] = typeof(bool), ["Char"] = typeof(char), ["Byte"] = typeof(byte),
            ["Decimal"] = typeof(decimal), ["TimeSpan"] = typeof(TimeSpan), ["Uri"] = typeof(Uri), ["Object"] = typeof(object),
        };
        static readonly Dictionary<(string, string), Type> TypeCache = new();
        static readonly HashSet<string> Logged = new();

        readonly object _root;
        readonly IReadOnlyDictionary<string, string> _sources;
        readonly INameScope _names;
        readonly INameScope _outerNames;
        readonly List<Action> _deferred = new();

        XamlReader(object root, IReadOnlyDictionary<string, string> sources, INameScope names, INameScope outerNames)
        {
            _root = root;
            _sources = sources;
            _names = names;
            _outerNames = outerNames;
        }

        /// <summary>A link of the chain of objects being built, innermost first: where StaticResource looks.</summary>
        sealed record Chain(object Value, Chain Parent);

        sealed record Reference(string Name);

        sealed record NotFound;

        internal static void Load(object root, string path, string xaml, IReadOnlyDictionary<string, string> sources)
        {
            var document = XDocument.Parse(xaml);
            var names = root is BindableObject b ? NameScope.GetNameScope(b) ?? new NameScope() : new NameScope();
            if (root is BindableObject bindable)
                NameScope.SetNameScope(bindable, names);
            var reader = new XamlReader(root, sources, names, null);
            reader.Populate(root, document.Root!, null, path, null);
            reader.Finish();
        }

        void Finish()
        {
            foreach (var action in _deferred)
                action();
            _deferred.Clear();
        }

        // ---- objects ----

        object CreateObject(XElement element, Chain chain, string path)
        {
            if (element.Name.NamespaceName == XNs && element.Name.LocalName == "Null")
                return null;
            // x:TypeArguments is never read, so a generic element is found only if a type of that
            // bare name exists. MAUI closes the generic type with the given arguments.
            var type = ResolveType(element.Name);
            if (type == null)
            {
                // An unknown element is logged and dropped, and loading goes on with its siblings.
                // MAUI's loader throws a XamlParseException when a type cannot be found.
                LogOnce($"[xaml] skipped <{Display(element)}>: type not found");
                return new NotFound();
            }
            if (type == typeof(DataTemplate) || type == typeof(ControlTemplate))
                return CreateTemplate(type, element, chain, path);

            var consumed = new HashSet<string>();
            var arguments = element.Element(XName.Get("Arguments", XNs))?.Elements().Select(e => CreateObject(e, chain, path)).ToArray();
            var factory = element.Attribute(XName.Get("FactoryMethod", XNs))?.Value;
            object instance;
            if (factory != null)
                instance = Invoke(type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == factory), arguments ?? Array.Empty<object>(), null);
            else if (arguments != null)
                instance = Invoke(type.GetConstructors(), arguments, null);
            else if (type.GetCustomAttribute<ContentPropertyAttribute>(true) == null && !element.HasElements
                     && !element.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != XNs)
                     && element.Value.Trim().Length > 0)
                return TypeConversion.TryFromString(element.Value, type, out var converted) ? converted : new NotFound();
            else if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
                instance = Activator.CreateInstance(type);
            else
                instance = ConstructFromAttributes(type, element, consumed);
            if (instance == null)
            {
                LogOnce($"[xaml] skipped <{Display(element)}>: cannot be created");
                return new NotFound();
            }
            Populate(instance, element, chain, path, consumed);
            return instance;
        }

        /// <summary>A type without a parameterless constructor (Style, DataTrigger, GridItemsLayout) takes the attributes named
        /// like its constructor's parameters.</summary>
        object ConstructFromAttributes(Type type, XElement element, HashSet<string> consumed)
        {
            var attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None).ToList();
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var values = new object[parameters.Length];
                var ok = true;
                for (var i = 0; i < parameters.Length && ok; i++)
                {
                    var attribute = attributes.FirstOrDefault(a => string.Equals(a.Name.LocalName, parameters[i].Name, StringComparison.OrdinalIgnoreCase));
                    ok = attribute != null && TryConvertText(attribute.Value, parameters[i].ParameterType, element, null, out values[i]);
                }
                if (!ok)
                    continue;
                foreach (var p in parameters)
                    consumed.Add(attributes.First(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase)).Name.LocalName);
                return ctor.Invoke(values);
            }
            return null;
        }

        static object Invoke(IEnumerable<MethodBase> candidates, object[] arguments, object target)
        {
            foreach (var m in candidates)
            {
                var parameters = m.GetParameters();
                if (parameters.Length != arguments.Length)
                    continue;
                var values = new object[arguments.Length];
                var ok = true;
                for (var i = 0; i < arguments.Length && ok; i++)
                    ok = TypeConversion.TryConvert(arguments[i], parameters[i].ParameterType, out values[i]);
                if (ok)
                    return m is ConstructorInfo c ? c.Invoke(values) : m.Invoke(target, values);
            }
            return null;
        }

        /// <summary>A template's content is built anew each time it is used, in a name scope of its own (which falls back to
        /// the page's for x:Reference).</summary>
        object CreateTemplate(Type type, XElement element, Chain chain, string path)
        {
            var content = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.'));
            if (content == null)
                return Activator.CreateInstance(type);
            Func<object> load = () =>
            {
                var scope = new NameScope();
                var reader = new XamlReader(_root, _sources, scope, _names);
                var made = reader.CreateObject(content, chain, path);
                if (made is NotFound)
                    return null;
                if (made is BindableObject b)
                    NameScope.SetNameScope(b, scope);
                reader.Finish();
                return made;
            };
            return type == typeof(DataTemplate) ? new DataTemplate(load) : new ControlTemplate(load);
        }

        void Populate(object instance, XElement element, Chain outer, string path, HashSet<string> consumed)
        {
            var chain = new Chain(instance, outer);
            if (element.Attribute(XName.Get("Name", XNs))?.Value is { } name)
            {
                // The duplicate name is caught and logged, and the later element is left
                // unregistered. In MAUI a name registered twice stops the load with an exception.
                try { _names.RegisterName(name, instance); }
                catch (ArgumentException) { LogOnce($"[xaml] {path}: x:Name {name} used twice"); }
            }
            if (instance is ResourceDictionary dictionary && element.Attribute("Source")?.Value is { } source)
                LoadSource(dictionary, source, outer, path);

            var children = element.Elements().ToList();
            foreach (var child in children.Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
                ApplyPropertyElement(instance, child, chain, path);
            foreach (var attribute in element.Attributes())
            {
                // Every attribute in a namespace is skipped here, including x: ones such as
                // x:DataType. MAUI reads x:DataType to compile the bindings beneath it against
                // that type.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || consumed?.Contains(attribute.Name.LocalName) == true)
                    continue;
                if (instance is ResourceDictionary && attribute.Name.LocalName == "Source")
                    continue;
                ApplyAttribute(instance, element, attribute.Name.LocalName, attribute.Value, chain, path);
            }
            foreach (var node in element.Nodes())
            {
                switch (node)
                {
                    case XElement child when child.Name.NamespaceName == XNs && child.Name.LocalName == "Arguments":
                        break;
                    case XElement child when IsPropertyElement(child):
                        if (!child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal))
                            ApplyPropertyElement(instance, child, chain, path);
                        break;
                    case XElement child:
                        AddContent(instance, child, chain, path);
                        break;
                    case XText text when text.Value.Trim().Length > 0 && ContentPropertyOf(instance.GetType()) is { } content:
                        SetMember(instance, content, text.Value.Trim(), element, chain);
                        break;
                }
            }
            // The implicit style is applied once, during load, and only when its TargetType is
            // exactly the element's type. MAUI keeps implicit styles live as resources change, and
            // also applies a style with ApplyToDerivedTypes to subclasses.
            if (instance is VisualElement visual && visual.Style == null
                && FindResource(outer, visual.GetType().FullName!, out var implicitStyle) && implicitStyle is Style style && style.TargetType == visual.GetType())
                visual.Style = style;
        }

        /// <summary>A merged dictionary's Source: the text of that .xaml (handed over by the compiler, keyed by its path
        /// relative to the first file's folder) is loaded into this dictionary.</summary>
        void LoadSource(ResourceDictionary dictionary, string source, Chain outer, string path)
        {
            var key = Resolve(path, source);
            var text = _sources?.FirstOrDefault(s => s.Key == key || (source.StartsWith('/') && s.Key.EndsWith(source, StringComparison.Ordinal))).Value;
            if (text == null)
            {
                LogOnce($"[xaml] {path}: resource dictionary {source} not found");
                return;
            }
            dictionary.Source = new Uri(source, UriKind.Relative);
            var root = XDocument.Parse(text).Root!;
            Populate(dictionary, root, outer, key, null);
        }

        internal static string Resolve(string fromPath, string relative)
        {
            var parts = new List<string>();
            var folder = fromPath.Contains('/') ? fromPath[..fromPath.LastIndexOf('/')] : "";
            foreach (var part in (relative.StartsWith('/') ? relative : folder + "/" + relative).Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == "..")
                {
                    if (parts.Count > 0 && parts[^1] != "..")
                        parts.RemoveAt(parts.Count - 1);
                    else
                        parts.Add(part);
                }
                else if (part != ".")
                    parts.Add(part);
            }
            return string.Join("/", parts);
        }

        // ---- attributes and property elements ----

        void ApplyAttribute(object instance, XElement element, string name, string value, Chain chain, string path)
        {
            var type = instance.GetType();
            var dot = name.LastIndexOf('.');
            if (dot >= 0)
            {
                var owner = ResolveTypeName(name[..dot], element);
                var member = name[(dot + 1)..];
                if (owner != null && owner.IsInstanceOfType(instance) && (type.GetEvent(member) != null || BindableProperty.FindClrProperty(type, member) != null))
                    name = member;
                else
                {
                    if (owner != null && AttachedProperty(owner, member) is { } attached && instance is BindableObject target)
                        SetBindable(target, attached, value, element, chain);
                    return;
                }
            }
            if (type.GetEvent(name) is { } ev)
            {
                WireEvent(instance, ev, value, path);
                return;
            }
            SetMember(instance, name, value, element, chain);
        }

        void ApplyPropertyElement(object instance, XElement propertyElement, Chain chain, string path)
        {
            var local = propertyElement.Name.LocalName;
            var dot = local.LastIndexOf('.');
            var owner = ResolveType(XName.Get(local[..dot], propertyElement.Name.NamespaceName));
            var name = local[(dot + 1)..];
            var children = propertyElement.Elements().ToList();
            var text = children.Count == 0 ? propertyElement.Value.Trim() : "";
            var type = instance.GetType();
            var clr = BindableProperty.FindClrProperty(type, name);

            if (owner != null && owner.IsInstanceOfType(instance) && clr != null)
            {
                if (clr.PropertyType == typeof(ResourceDictionary))
                {
                    if (children.Count == 1 && ResolveType(children[0].Name) == typeof(ResourceDictionary) && children[0].Attribute(XName.Get("Key", XNs)) == null)
                        Assign(instance, name, CreateObject(children[0], chain, path));
                    else
                    {
                        var dictionary = (ResourceDictionary)clr.GetValue(instance)!;
                        var inner = new Chain(dictionary, chain);
                        foreach (var child in children)
                            AddContent(dictionary, child, inner, path);
                    }
                    return;
                }
                if (IsCollection(clr.PropertyType) && clr.GetValue(instance) is { } collection)
                {
                    foreach (var child in children)
                    {
                        var made = CreateObject(child, chain, path);
                        if (made is NotFound)
                            continue;
                        if (children.Count == 1 && clr.PropertyType.IsInstanceOfType(made) && clr.CanWrite)
                            Assign(instance, name, made);
                        else
                            AddTo(collection, made);
                    }
                    return;
                }
                if (children.Count > 0)
                {
                    var made = CreateObject(children[0], chain, path);
                    if (made is not NotFound)
                        Assign(instance, name, made);
                }
                else if (text.Length > 0)
                    SetMember(instance, name, text, propertyElement, chain);
                return;
            }
            if (owner == null || AttachedProperty(owner, name) is not { } attached || instance is not BindableObject target)
                return;
            if (children.Count > 0)
            {
                var made = CreateObject(children[0], chain, path);
                if (made is not NotFound && TypeConversion.TryConvert(made, attached.ReturnType, out var converted))
                    target.SetValue(attached, converted);
            }
            else if (text.Length > 0)
                SetBindable(target, attached, text, propertyElement, chain);
        }

        void AddContent(object instance, XElement child, Chain chain, string path)
        {
            if (instance is ResourceDictionary dictionary)
            {
                var value = CreateObject(child, chain, path);
                if (value is NotFound)
                    return;
                if (child.Attribute(XName.Get("Key", XNs))?.Value is { } key)
                    dictionary[key] = value;
                else if (value is Style style)
                    dictionary[style.TargetType.FullName!] = style;
                else if (value is ResourceDictionary merged)
                    dictionary.MergedDictionaries.Add(merged);
                return;
            }
            var made = CreateObject(child, chain, path);
            if (made is NotFound)
                return;
            if (ContentPropertyOf(instance.GetType()) is { } content)
            {
                var clr = BindableProperty.FindClrProperty(instance.GetType(), content);
                if (clr != null && IsCollection(clr.PropertyType) && !(clr.CanWrite && clr.PropertyType.IsInstanceOfType(made)) && clr.GetValue(instance) is { } collection)
                    AddTo(collection, made);
                else
                    Assign(instance, content, made);
            }
            else if (IsCollection(instance.GetType()))
                AddTo(instance, made);
        }

        void SetMember(object instance, string name, string value, XElement element, Chain chain)
        {
            var type = instance.GetType();
            var clr = BindableProperty.FindClrProperty(type, name);
            var bindable = instance as BindableObject;
            var property = bindable != null ? BindableProperty.Lookup(type, name) : null;
            var propertyType = clr?.PropertyType ?? property?.ReturnType;
            if (propertyType == null)
                return;
            if (IsMarkup(value))
            {
                var result = Evaluate(value, element, chain);
                switch (result)
                {
                    case NotFound:
                        return;
                    case BindingBase binding when !typeof(BindingBase).IsAssignableFrom(propertyType) && bindable != null && property != null:
                        Later(binding, () => bindable.SetBinding(property, binding));
                        return;
                    case Binding { Source: Reference reference } binding:
                        Assign(instance, name, binding);
                        _deferred.Add(() =>
                        {
                            binding.Source = FindName(reference.Name);
                            (instance as DataTrigger)?.Refresh();
                        });
                        return;
                    case DynamicResource dynamic when bindable is Element e && property != null:
                        e.SetDynamicResource(property, dynamic.Key);
                        return;
                    case DynamicResource dynamic when !propertyType.IsInstanceOfType(dynamic):
                        if (FindResource(chain, dynamic.Key, out var resource))
                            Assign(instance, name, resource);
                        return;
                    case Reference reference:
                        _deferred.Add(() => Assign(instance, name, FindName(reference.Name)));
                        return;
                    default:
                        Assign(instance, name, result);
                        return;
                }
            }
            if (TryConvertText(value, propertyType, element, chain, out var converted))
                Assign(instance, name, converted);
        }

        void SetBindable(BindableObject target, BindableProperty property, string value, XElement element, Chain chain)
        {
            if (!IsMarkup(value))
            {
                if (TryConvertText(value, property.ReturnType, element, chain, out var converted))
                    target.SetValue(property, converted);
                return;
            }
            switch (Evaluate(value, element, chain))
            {
                case NotFound:
                    return;
                case BindingBase binding:
                    Later(binding, () => target.SetBinding(property, binding));
                    return;
                case DynamicResource dynamic when target is Element e:
                    e.SetDynamicResource(property, dynamic.Key);
                    return;
                case Reference reference:
                    _deferred.Add(() => target.SetValue(property, FindName(reference.Name)));
                    return;
                case var other when TypeConversion.TryConvert(other, property.ReturnType, out var converted):
                    target.SetValue(property, converted);
                    return;
            }
        }

        /// <summary>A binding whose Source is an x:Reference waits until the whole tree (and so the name) exists.</summary>
        void Later(BindingBase binding, Action apply)
        {
            if (binding is Binding { Source: Reference reference } b)
                _deferred.Add(() =>
                {
                    b.Source = FindName(reference.Name);
                    apply();
                });
            else
                apply();
        }

        /// <summary>Sets a property through its setter (or SetValue), converting the value to its type; a value that does not
        /// fit is skipped.</summary>
        static void Assign(object instance, string name, object value)
        {
            if (value is NotFound)
                return;
            var type = instance.GetType();
            var clr = BindableProperty.FindClrProperty(type, name);
            if (clr is { CanWrite: true } && clr.SetMethod!.IsPublic)
            {
                if (TypeConversion.TryConvert(value, clr.PropertyType, out var converted))
                    clr.SetValue(instance, converted);
                return;
            }
            if (instance is BindableObject bindable && BindableProperty.Lookup(type, name) is { } property && property.ClrProperty == null
                && TypeConversion.TryConvert(value, property.ReturnType, out var bindableValue))
                bindable.SetValue(property, bindableValue);
        }

        static void AddTo(object collection, object item)
        {
            if (collection is IList list)
            {
                list.Add(item);
                return;
            }
            var add = collection.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters() is [var p] && p.ParameterType.IsInstanceOfType(item));
            add?.Invoke(collection, new[] { item });
        }

        static bool IsCollection(Type type) =>
            type != typeof(string) && (typeof(IList).IsAssignableFrom(type)
                || type.GetInterfaces().Append(type).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)));

        static bool IsPropertyElement(XElement element) => element.Name.LocalName.Contains('.');

        static string ContentPropertyOf(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

        static BindableProperty AttachedProperty(Type owner, string name)
        {
            for (var t = owner; t != null; t = t.BaseType)
                if (t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.GetValue(null) is BindableProperty p)
                    return p;
            return null;
        }

        void WireEvent(object instance, EventInfo ev, string handlerName, string path)
        {
            MethodInfo method = null;
            for (var t = _root.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == handlerName && m.GetParameters().Length == 2);
            if (method == null)
            {
                LogOnce($"[xaml] {path}: handler {handlerName} for {ev.Name} not found on {_root.GetType().Name}");
                return;
            }
            try
            {
                ev.AddEventHandler(instance, Delegate.CreateDelegate(ev.EventHandlerType!, _root, method));
            }
            catch (ArgumentException)
            {
                LogOnce($"[xaml] {path}: handler {handlerName} does not fit {ev.Name}");
            }
        }

        // ---- values ----

        bool TryConvertText(string text, Type type, XElement element, Chain chain, out object value)
        {
            if (type == typeof(Type))
            {
                value = ResolveTypeName(text.Trim(), element);
                return value != null;
            }
            if (type == typeof(BindableProperty))
            {
                value = ResolveProperty(text.Trim(), element, chain);
                return value != null;
            }
            return TypeConversion.TryFromString(text, Nullable.GetUnderlyingType(type) ?? type, out value);
        }

        /// <summary>A Setter's Property: "Name" on the TargetType of its Style or trigger, or "Owner.Name" for an attached one.</summary>
        BindableProperty ResolveProperty(string text, XElement element, Chain chain)
        {
            var dot = text.LastIndexOf('.');
            if (dot >= 0)
                return ResolveTypeName(text[..dot], element) is { } owner ? AttachedProperty(owner, text[(dot + 1)..]) ?? BindableProperty.Lookup(owner, text[(dot + 1)..]) : null;
            for (var c = chain; c != null; c = c.Parent)
            {
                var target = c.Value switch { Style s => s.TargetType, TriggerBase t => t.TargetType, _ => null };
                if (target != null)
                    return BindableProperty.Lookup(target, text);
            }
            return null;
        }

        static bool IsMarkup(string value) => value.StartsWith('{') && !value.StartsWith("{}", StringComparison.Ordinal);

        object Evaluate(string markup, XElement element, Chain chain)
        {
            var (name, positional, named) = ParseMarkup(markup);
            if (name.StartsWith("x:", StringComparison.Ordinal))
                name = name[2..];
            switch (name)
            {
                case "Binding":
                {
                    var binding = new Binding();
                    if (positional.Count > 0)
                        binding.Path = Literal(positional[0]);
                    foreach (var (key, raw) in named)
                    {
                        var value = IsMarkup(raw) ? Evaluate(raw, element, chain) : Literal(raw);
                        if (value is NotFound)
                            continue;
                        // Any key not listed here, such as UpdateSourceEventName, is dropped
                        // without a log. MAUI's Binding extension sets that too.
                        switch (key)
                        {
                            case "Path": binding.Path = (string)value; break;
                            case "Mode": binding.Mode = Enum.Parse<BindingMode>((string)value, true); break;
                            case "Converter": binding.Converter = value as IValueConverter; break;
                            case "ConverterParameter": binding.ConverterParameter = value; break;
                            case "StringFormat": binding.StringFormat = (string)value; break;
                            case "Source": binding.Source = value; break;
                            case "FallbackValue": binding.FallbackValue = value; break;
                            case "TargetNullValue": binding.TargetNullValue = value; break;
                        }
                    }
                    return binding;
                }
                case "StaticResource":
                {
                    var key = positional.FirstOrDefault() ?? named.FirstOrDefault(n => n.Key == "Key").Value;
                    if (FindResource(chain, key, out var value))
                        return value;
                    // A missing key is logged and the attribute is skipped. MAUI throws a
                    // XamlParseException for a StaticResource it cannot find.
                    LogOnce($"[xaml] StaticResource {key} not found");
                    return new NotFound();
                }
                case "DynamicResource":
                    return new DynamicResource(positional.FirstOrDefault() ?? named.FirstOrDefault(n => n.Key == "Key").Value);
                case "Reference":
                    return new Reference(positional.FirstOrDefault() ?? named.FirstOrDefault(n => n.Key == "Name").Value);
                case "DataTemplate":
                    return ResolveTypeName(positional.FirstOrDefault() ?? "", element) is { } templateType ? new DataTemplate(templateType) : new NotFound();
                case "Type":
                    return ResolveTypeName(positional.FirstOrDefault() ?? named.FirstOrDefault(n => n.Key == "TypeName").Value, element) ?? (object)new NotFound();
                case "Null":
                    return null;
                case "Static":
                {
                    var member = positional.FirstOrDefault() ?? named.FirstOrDefault(n => n.Key == "Member").Value;
                    var dot = member.LastIndexOf('.');
                    var owner = dot > 0 ? ResolveTypeName(member[..dot], element) : null;
                    var m = owner?.GetMember(member[(dot + 1)..], BindingFlags.Public | BindingFlags.Static).FirstOrDefault();
                    return m switch { FieldInfo f => f.GetValue(null), PropertyInfo p => p.GetValue(null), _ => new NotFound() };
                }
                default:
                    // OnPlatform, OnIdiom, AppThemeBinding, TemplateBinding, RelativeSource and
                    // any custom IMarkupExtension class end up here and leave their property
                    // unset. MAUI evaluates all of them.
                    LogOnce($"[xaml] markup extension {{{name}}} is not supported");
                    return new NotFound();
            }
        }

        /// <summary>Splits "{Name a, Key=b, Key2='c, d'}"; a quoted value is text, never a nested markup extension.</summary>
        static (string Name, List<string> Positional, List<KeyValuePair<string, string>> Named) ParseMarkup(string markup)
        {
            var body = markup.Trim()[1..^1].Trim();
            var space = body.IndexOfAny(new[] { ' ', '\t', '\n', '\r' });
            var name = space < 0 ? body : body[..space];
            var rest = space < 0 ? "" : body[(space + 1)..];
            var positional = new List<string>();
            var named = new List<KeyValuePair<string, string>>();
            foreach (var piece in SplitTopLevel(rest, ','))
            {
                var eq = IndexOfTopLevel(piece, '=');
                if (eq < 0)
                    positional.Add(Unquote(piece.Trim()));
                else
                    named.Add(new(piece[..eq].Trim(), Unquote(piece[(eq + 1)..].Trim())));
            }
            return (name, positional, named);
        }

        static IEnumerable<string> SplitTopLevel(string text, char separator)
        {
            var depth = 0;
            char? quote = null;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != null)
                {
                    if (c == quote)
                        quote = null;
                }
                else if (c is '\'' or '"')
                    quote = c;
                else if (c == '{')
                    depth++;
                else if (c == '}')
                    depth--;
                else if (c == separator && depth == 0)
                {
                    if (text[start..i].Trim().Length > 0)
                        yield return text[start..i];
                    start = i + 1;
                }
            }
            if (text[start..].Trim().Length > 0)
                yield return text[start..];
        }

        static int IndexOfTopLevel(string text, char wanted)
        {
            var depth = 0;
            char? quote = null;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != null)
                {
                    if (c == quote)
                        quote = null;
                }
                else if (c is '\'' or '"')
                    quote = c;
                else if (c == '{')
                    depth++;
                else if (c == '}')
                    depth--;
                else if (c == wanted && depth == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>A quoted value loses its quotes and, if it starts with a brace, is marked as text ("{}" in front, as XAML
        /// escapes a literal brace).</summary>
        static string Unquote(string value)
        {
            if (value.Length < 2 || value[0] is not ('\'' or '"') || value[^1] != value[0])
                return value;
            value = value[1..^1];
            return value.StartsWith('{') && !value.StartsWith("{}", StringComparison.Ordinal) ? "{}" + value : value;
        }

        static string Literal(string value) => value.StartsWith("{}", StringComparison.Ordinal) ? value[2..] : value;

        /// <summary>A resource of the XAML objects around (innermost first), then the application's.</summary>
        static bool FindResource(Chain chain, string key, out object value)
        {
            for (var c = chain; c != null; c = c.Parent)
            {
                var resources = c.Value switch
                {
                    ResourceDictionary d => d,
                    Element e => e.OwnResources,
                    _ => null,
                };
                if (resources != null && resources.TryGetValue(key, out value))
                    return true;
            }
            value = null;
            return Application.Current?.Resources.TryGetValue(key, out value) == true;
        }

        object FindName(string name) => _names.FindByName(name) ?? _outerNames?.FindByName(name);

        // ---- types ----

        Type ResolveTypeName(string qualified, XElement context)
        {
            var colon = qualified.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified[..colon]);
            return ns == null ? null : ResolveType(ns + qualified[(colon + 1)..]);
        }

        Type ResolveType(XName name)
        {
            var key = (name.NamespaceName, name.LocalName);
            lock (TypeCache)
                if (TypeCache.TryGetValue(key, out var cached))
                    return cached;
            Type found = null;
            if (name.NamespaceName == XNs)
                XTypes.TryGetValue(name.LocalName, out found);
            else
                foreach (var ns in NamespacesOf(name.NamespaceName))
                    if ((found = FindType(ns + "." + name.LocalName)) != null)
                        break;
            if (found != null)
                lock (TypeCache)
                    TypeCache[key] = found;
            return found;
        }

        static IEnumerable<string> NamespacesOf(string xmlns)
        {
            if (xmlns == MauiNs)
                return MauiNamespaces;
            if (xmlns == ToolkitNs)
                return ToolkitNamespaces;
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) || xmlns.StartsWith("using:", StringComparison.Ordinal))
                return new[] { xmlns[(xmlns.IndexOf(':') + 1)..].Split(';')[0].Trim() };
            return Array.Empty<string>();
        }

        Type FindType(string fullName)
        {
            var local = _root.GetType().Assembly.GetType(fullName) ?? typeof(XamlReader).Assembly.GetType(fullName);
            if (local != null)
                return local;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (assembly.GetType(fullName) is { } t)
                    return t;
            return null;
        }

        static string Display(XElement element)
        {
            var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
            return string.IsNullOrEmpty(prefix) ? element.Name.LocalName : prefix + ":" + element.Name.LocalName;
        }

        /// <summary>
        /// Each distinct message is written once per process, and the caller skips only the
        /// element, attribute or handler it concerns. MAUI would fail the whole load instead.
        /// </summary>
        static void LogOnce(string line)
        {
            lock (Logged)
                if (!Logged.Add(line))
                    return;
            StandIn.Log.Write(line);
        }
    }
}

namespace StandIn
{
    /// <summary>What the stand-in XAML compiler's InitializeComponent() calls.</summary>
    public static class XamlLoader
    {
        /// <summary>Builds the tree of <paramref name="xaml"/> (the file at <paramref name="path"/>) onto <paramref name="root"/>;
        /// <paramref name="sources"/> are pairs of path and text of the dictionaries it merges, paths relative to its folder.</summary>
        public static void Load(object root, string path, string xaml, params string[] sources)
        {
            var map = new Dictionary<string, string>();
            for (var i = 0; i + 1 < sources.Length; i += 2)
                map[sources[i]] = sources[i + 1];
            Microsoft.Maui.Controls.Xaml.XamlReader.Load(root, path ?? "", xaml, map);
        }

        /// <summary>The element registered under <paramref name="name"/> in the root's name scope.</summary>
        public static object FindName(object root, string name) =>
            root is BindableObject bindable ? NameScope.GetNameScope(bindable)?.FindByName(name) : null;
    }
}
