// Stand-in for Microsoft.Maui.Controls' Shell: tabs and routes, Routing.RegisterRoute, GoToAsync, query parameters, stacks and lifecycle calls.
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public enum ShellNavigationSource
{
    Unknown, Push, Pop, PopToRoot, Insert, Remove, ShellItemChanged, ShellSectionChanged, ShellContentChanged,
}

public class ShellNavigationState
{
    readonly string _text;

    public ShellNavigationState() : this("") { }

    public ShellNavigationState(string location) => _text = location ?? "";

    public ShellNavigationState(Uri location) : this(location?.OriginalString) { }

    public Uri Location => new(_text, UriKind.Relative);

    public override string ToString() => _text;

    public static implicit operator ShellNavigationState(string value) => new(value);

    public static implicit operator ShellNavigationState(Uri uri) => new(uri);
}

public class ShellNavigatingEventArgs : EventArgs
{
    public ShellNavigatingEventArgs(ShellNavigationState current, ShellNavigationState target, ShellNavigationSource source, bool canCancel)
    {
        Current = current;
        Target = target;
        Source = source;
        CanCancel = canCancel;
    }

    public ShellNavigationState Current { get; }
    public ShellNavigationState Target { get; }
    public ShellNavigationSource Source { get; }
    public bool CanCancel { get; }
    public bool Cancelled { get; private set; }

    public bool Cancel()
    {
        if (!CanCancel)
            return false;
        Cancelled = true;
        return true;
    }
}

public class ShellNavigatedEventArgs : EventArgs
{
    public ShellNavigatedEventArgs(ShellNavigationState previous, ShellNavigationState current, ShellNavigationSource source)
    {
        Previous = previous;
        Current = current;
        Source = source;
    }

    public ShellNavigationState Previous { get; }
    public ShellNavigationState Current { get; }
    public ShellNavigationSource Source { get; }
}

public class BackButtonBehavior : BindableObject
{
    public System.Windows.Input.ICommand Command { get => Get<System.Windows.Input.ICommand>(); set => Set(value); }
    public object CommandParameter { get => Get<object>(); set => Set(value); }
    public ImageSource IconOverride { get => Get<ImageSource>(); set => Set(value); }
    public bool IsEnabled { get => Get(true); set => Set(value); }
    public bool IsVisible { get => Get(true); set => Set(value); }
    public string TextOverride { get => Get<string>(); set => Set(value); }
}

public abstract class RouteFactory
{
    public abstract Element GetOrCreate();
    public abstract Element GetOrCreate(IServiceProvider services);
}

/// <summary>Global routes: a name for a page type that GoToAsync pushes.</summary>
public static class Routing
{
    static readonly Dictionary<string, Func<Element>> Routes = new();

    public static void RegisterRoute(string route, Type type)
    {
        lock (Routes)
            Routes[route] = () => (Element)ElementTemplate.CreateFromServices(type);
    }

    public static void RegisterRoute(string route, RouteFactory factory)
    {
        lock (Routes)
            Routes[route] = () => factory.GetOrCreate(Microsoft.Maui.Hosting.MauiApp.CurrentServices);
    }

    public static void UnRegisterRoute(string route)
    {
        lock (Routes)
            Routes.Remove(route);
    }

    internal static bool IsRegistered(string route)
    {
        lock (Routes)
            return Routes.ContainsKey(route);
    }

    internal static Page Create(string route)
    {
        Func<Element> factory;
        lock (Routes)
            factory = Routes[route];
        return factory() as Page ?? throw new InvalidOperationException($"Route {route} does not make a page");
    }
}

public abstract class BaseShellItem : NavigableElement
{
    public string Title { get => Get<string>(); set => Set(value); }
    public ImageSource Icon { get => Get<ImageSource>(); set => Set(value); }
    public ImageSource FlyoutIcon { get => Get<ImageSource>(); set => Set(value); }
    public string Route { get => Get<string>(); set => Set(value); }
    public bool IsEnabled { get => Get(true); set => Set(value); }
    public bool IsVisible { get => Get(true); set => Set(value); }

    internal Shell Shell
    {
        get
        {
            for (var e = Parent; e != null; e = e.Parent)
                if (e is Shell shell)
                    return shell;
            return null;
        }
    }
}

public class ShellGroupItem : BaseShellItem { }

[ContentProperty(nameof(Items))]
public class ShellItem : ShellGroupItem
{
    readonly ElementCollection<ShellSection> _items;
    ShellSection _current;

    public ShellItem() => _items = new ElementCollection<ShellSection>(this);

    public IList<ShellSection> Items => _items;

    /// <summary>Choosing another tab of the item shown is a navigation.</summary>
    public ShellSection CurrentItem
    {
        get => _current ?? _items.FirstOrDefault();
        set
        {
            if (ReferenceEquals(CurrentItem, value))
                return;
            var shell = Shell;
            if (shell != null && ReferenceEquals(shell.CurrentItem, this))
                Navigator.Run(shell, ShellNavigationSource.ShellSectionChanged, "//" + (value?.Route ?? value?.Title), shell.PresentedPage,
                    () => _current = value, null);
            else
                _current = value;
        }
    }

    internal void SetCurrentQuietly(ShellSection section) => _current = section;

    internal override IEnumerable<BindableObject> LogicalItems() => base.LogicalItems().Concat(_items);

    /// <summary>As in MAUI: a section stands for the item that holds it, with the section made current.</summary>
    public static implicit operator ShellItem(ShellSection shellSection)
    {
        if (shellSection?.Parent is ShellItem owner)
        {
            owner.CurrentItem = shellSection;
            return owner;
        }
        if (shellSection == null)
            return null;
        var item = new ShellItem();
        item.Items.Add(shellSection);
        return item;
    }

    public static implicit operator ShellItem(ShellContent shellContent) => (ShellSection)shellContent;
}

public class TabBar : ShellItem { }

public class FlyoutItem : ShellItem { }

[ContentProperty(nameof(Items))]
public class ShellSection : ShellGroupItem
{
    readonly ElementCollection<ShellContent> _items;
    ShellContent _current;

    public ShellSection()
    {
        _items = new ElementCollection<ShellContent>(this);
        Nav = new PageStack(this, () => CurrentItem?.GetOrCreatePage(), () => Shell);
    }

    public IList<ShellContent> Items => _items;

    public ShellContent CurrentItem
    {
        get => _current ?? _items.FirstOrDefault();
        // Setting this in the stub only swaps the field and raises no Navigating or Navigated
        // events, unlike MAUI, where switching a section's current content is a navigation with
        // source ShellContentChanged.
        set => _current = value;
    }

    /// <summary>The section's pages: its content page, then the pages pushed on it.</summary>
    public IReadOnlyList<Page> Stack => Nav.NavigationStack;

    internal PageStack Nav { get; }

    internal Page TopPage(bool create) => Nav.Pushed.LastOrDefault() ?? (create ? CurrentItem?.GetOrCreatePage() : CurrentItem?.ExistingPage);

    internal override IEnumerable<BindableObject> LogicalItems() => base.LogicalItems().Concat(_items).Concat(Nav.Pushed);

    public static implicit operator ShellSection(ShellContent shellContent)
    {
        if (shellContent?.Parent is ShellSection owner)
            return owner;
        if (shellContent == null)
            return null;
        var section = new ShellSection();
        section.Items.Add(shellContent);
        return section;
    }
}

public class Tab : ShellSection { }

/// <summary>Holds a page, or a template for one that is made (through the app's services) the first time it is shown.</summary>
[ContentProperty(nameof(Content))]
public class ShellContent : BaseShellItem
{
    Page _page;

    public object Content { get => Get<object>(); set => Set(value); }
    public DataTemplate ContentTemplate { get => Get<DataTemplate>(); set => Set(value); }

    internal Page ExistingPage => _page ?? Content as Page;

    // Made once, also when the window showing the shell and a reader of Shell.CurrentPage on another thread ask together.
    internal Page GetOrCreatePage()
    {
        lock (_creating)
        {
            if (_page != null)
                return _page;
            _page = Content as Page ?? ContentTemplate?.CreateContent() as Page;
            Adopt(_page);
            return _page;
        }
    }

    readonly object _creating = new();

    internal override IEnumerable<BindableObject> LogicalItems() =>
        _page == null ? base.LogicalItems() : base.LogicalItems().Append(_page);
}

[ContentProperty(nameof(Items))]
public class Shell : Page
{
    public static readonly BindableProperty BackButtonBehaviorProperty =
        BindableProperty.CreateAttached("BackButtonBehavior", typeof(BackButtonBehavior), typeof(Shell), null,
            propertyChanged: (b, o, n) => (b as Element)?.AttachChild(o as BindableObject, n as BindableObject));
    public static readonly BindableProperty TitleViewProperty =
        BindableProperty.CreateAttached("TitleView", typeof(View), typeof(Shell), null,
            propertyChanged: (b, o, n) => (b as Element)?.AttachChild(o as BindableObject, n as BindableObject));
    public static readonly BindableProperty NavBarIsVisibleProperty =
        BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
    public static readonly BindableProperty NavBarHasShadowProperty =
        BindableProperty.CreateAttached("NavBarHasShadow", typeof(bool), typeof(Shell), false);
    public static readonly BindableProperty TabBarIsVisibleProperty =
        BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);

    static WeakReference<Shell> s_lastCreated = new(null);

    readonly ElementCollection<ShellItem> _items;
    readonly PageStack _noSection;
    ShellItem _current;

    public Shell()
    {
        _items = new ElementCollection<ShellItem>(this);
        _noSection = new PageStack(this, () => null, () => this);
        // Shell.Current falls back to this last-made Shell when no window of the app shows a
        // Shell, whereas MAUI's Shell.Current gives null in that case.
        s_lastCreated = new WeakReference<Shell>(this);
    }

    /// <summary>The Shell shown in the app's window (else the last one made).</summary>
    public static Shell Current =>
        Application.Current?.Windows.Select(w => w.Page).OfType<Shell>().FirstOrDefault()
        ?? (s_lastCreated.TryGetTarget(out var shell) ? shell : null);

    public IList<ShellItem> Items => _items;
    public FlyoutBehavior FlyoutBehavior { get => Get(FlyoutBehavior.Flyout); set => Set(value); }

    /// <summary>Choosing another item is a navigation.</summary>
    public ShellItem CurrentItem
    {
        get => _current ?? _items.FirstOrDefault();
        set
        {
            if (ReferenceEquals(CurrentItem, value))
                return;
            Navigator.Run(this, ShellNavigationSource.ShellItemChanged, "//" + (value?.Route ?? value?.CurrentItem?.Route ?? value?.Title),
                PresentedPage, () => _current = value, null);
        }
    }

    public Page CurrentPage => PresentedPage(true);

    /// <summary>Where the Shell is: "//" and the routes of the tab shown, then those of the pages pushed on it.</summary>
    public ShellNavigationState CurrentState
    {
        get
        {
            var item = CurrentItem;
            var section = item?.CurrentItem;
            var content = section?.CurrentItem;
            // Items, sections and contents with no Route are left out of the state here, whereas
            // MAUI gives them generated implicit routes that appear in the location.
            var parts = new[] { item?.Route, section?.Route, content?.Route }.Where(r => !string.IsNullOrEmpty(r)).ToList();
            if (section != null)
                foreach (var page in section.Nav.Pushed)
                    parts.Add(section.Nav.Routes.TryGetValue(page, out var route) ? route : page.GetType().Name);
            return new ShellNavigationState("//" + string.Join("/", parts));
        }
    }

    internal readonly List<Page> ModalPages = new();

    internal PageStack SectionNavigation => CurrentItem?.CurrentItem?.Nav ?? _noSection;

    public event EventHandler<ShellNavigatingEventArgs> Navigating;
    public event EventHandler<ShellNavigatedEventArgs> Navigated;

    protected virtual void OnNavigating(ShellNavigatingEventArgs args) { }

    protected virtual void OnNavigated(ShellNavigatedEventArgs args) { }

    internal void SendNavigating(ShellNavigatingEventArgs args)
    {
        OnNavigating(args);
        Navigating?.Invoke(this, args);
    }

    internal void SendNavigated(ShellNavigatedEventArgs args)
    {
        OnNavigated(args);
        Navigated?.Invoke(this, args);
    }

    internal Page PresentedPage(bool create) =>
        ModalPages.LastOrDefault() ?? CurrentItem?.CurrentItem?.TopPage(create);

    public static BackButtonBehavior GetBackButtonBehavior(BindableObject obj) => (BackButtonBehavior)obj.GetValue(BackButtonBehaviorProperty);
    public static void SetBackButtonBehavior(BindableObject obj, BackButtonBehavior behavior) => obj.SetValue(BackButtonBehaviorProperty, behavior);
    public static View GetTitleView(BindableObject obj) => (View)obj.GetValue(TitleViewProperty);
    public static void SetTitleView(BindableObject obj, View value) => obj.SetValue(TitleViewProperty, value);
    public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty);
    public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);
    public static bool GetNavBarHasShadow(BindableObject obj) => (bool)obj.GetValue(NavBarHasShadowProperty);
    public static void SetNavBarHasShadow(BindableObject obj, bool value) => obj.SetValue(NavBarHasShadowProperty, value);
    public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty);
    public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);

    public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true, null);

    public Task GoToAsync(ShellNavigationState state, bool animate) => GoToAsync(state, animate, null);

    public Task GoToAsync(ShellNavigationState state, IDictionary<string, object> parameters) => GoToAsync(state, true, parameters);

    /// <summary>"//route" shows the tab (item, section or content) with that route and empties its stack; "route" pushes the
    /// page registered for it (or shows a tab of that route); ".." goes back; "?key=value" and <paramref name="parameters"/>
    /// go to the page shown at the end. An unknown route throws, as in MAUI.</summary>
    public Task GoToAsync(ShellNavigationState state, bool animate, IDictionary<string, object> parameters)
    {
        var text = state?.ToString() ?? "";
        var question = text.IndexOf('?');
        var path = question < 0 ? text : text[..question];
        Dictionary<string, object> query = null;
        if (question >= 0)
        {
            query = new Dictionary<string, object>();
            foreach (var pair in text[(question + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(eq < 0 ? pair : pair[..eq]);
                query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair[(eq + 1)..].Replace('+', ' '));
            }
        }
        if (parameters != null)
        {
            query ??= new Dictionary<string, object>();
            foreach (var (key, value) in parameters)
                query[key] = value;
        }

        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
        var absolute = path.StartsWith("//", StringComparison.Ordinal);
        ShellItem targetItem = null;
        ShellSection targetSection = null;
        ShellContent targetContent = null;
        if (absolute || (segments.Count > 0 && segments[0] != ".." && !Routing.IsRegistered(segments[0]) && FindElement(segments[0], out _, out _, out _)))
        {
            if (segments.Count == 0 || !FindElement(segments[0], out targetItem, out targetSection, out targetContent))
                throw new ArgumentException($"unable to figure out route for: {text}", nameof(state));
            segments.RemoveAt(0);
            while (segments.Count > 0 && FindWithin(targetItem, targetSection, segments[0], ref targetSection, ref targetContent))
                segments.RemoveAt(0);
        }
        foreach (var segment in segments)
            if (segment != ".." && !Routing.IsRegistered(segment))
                throw new ArgumentException($"unable to figure out route for: {text}", nameof(state));

        var source = targetItem != null
            ? !ReferenceEquals(targetItem, CurrentItem) ? ShellNavigationSource.ShellItemChanged
            : !ReferenceEquals(targetSection, CurrentItem?.CurrentItem) ? ShellNavigationSource.ShellSectionChanged
            : !ReferenceEquals(targetContent, targetSection?.CurrentItem) ? ShellNavigationSource.ShellContentChanged
            : ShellNavigationSource.PopToRoot
            : segments.Any(s => s != "..") ? ShellNavigationSource.Push
            : ShellNavigationSource.Pop;

        Navigator.Run(this, source, text, PresentedPage, () =>
        {
            if (targetItem != null)
            {
                _current = targetItem;
                targetItem.SetCurrentQuietly(targetSection);
                targetSection.CurrentItem = targetContent;
                targetSection.Nav.Clear();
            }
            foreach (var segment in segments)
            {
                var stack = SectionNavigation;
                if (segment == "..")
                {
                    if (ModalPages.Count > 0)
                    {
                        var modal = ModalPages[^1];
                        ModalPages.RemoveAt(ModalPages.Count - 1);
                        Release(modal);
                    }
                    else if (stack.Pushed.Count > 0)
                        stack.Drop(stack.Pushed[^1]);
                }
                else
                    stack.Add(Routing.Create(segment), segment);
            }
        }, query);
        // The animate argument is ignored and the returned task is already complete, whereas MAUI
        // animates the change when asked and returns a task that finishes with the navigation.
        return Task.CompletedTask;
    }

    bool FindElement(string route, out ShellItem item, out ShellSection section, out ShellContent content)
    {
        foreach (var i in _items)
        {
            if (i.Route == route)
            {
                (item, section, content) = (i, i.CurrentItem, i.CurrentItem?.CurrentItem);
                return true;
            }
            foreach (var s in i.Items)
            {
                if (s.Route == route)
                {
                    (item, section, content) = (i, s, s.CurrentItem);
                    return true;
                }
                foreach (var c in s.Items)
                    if (c.Route == route)
                    {
                        (item, section, content) = (i, s, c);
                        return true;
                    }
            }
        }
        (item, section, content) = (null, null, null);
        return false;
    }

    static bool FindWithin(ShellItem item, ShellSection current, string route, ref ShellSection section, ref ShellContent content)
    {
        if (ReferenceEquals(section, current) && current.Items.FirstOrDefault(c => c.Route == route) is { } c)
        {
            content = c;
            return true;
        }
        if (item.Items.FirstOrDefault(s => s.Route == route) is { } s)
        {
            section = s;
            content = s.CurrentItem;
            return true;
        }
        return false;
    }

    /// <summary>Back: the page shown may handle it, else the top page (modal or pushed) is popped.</summary>
    protected override bool OnBackButtonPressed()
    {
        if (CurrentPage?.SendBackButtonPressed() == true)
            return true;
        if (ModalPages.Count > 0)
        {
            SectionNavigation.PopModalAsync();
            return true;
        }
        if (SectionNavigation.Pushed.Count == 0)
            return false;
        SectionNavigation.PopAsync();
        return true;
    }

    internal override void AfterAppearing()
    {
        StandIn.Log.Write($"[navigate] {CurrentState}");
        var page = CurrentPage;
        if (page == null || page.HasAppeared)
            return;
        page.SendAppearing();
        page.SendNavigatedTo(new NavigatedToEventArgs(null));
    }

    internal override void BeforeDisappearing() => PresentedPage(false)?.SendDisappearing();

    internal override IEnumerable<BindableObject> LogicalItems() => base.LogicalItems().Concat(_items).Concat(ModalPages);
}
