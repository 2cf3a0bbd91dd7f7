// Stand-in for Microsoft.Maui.Controls' pages, navigation stacks, alerts, Window and Application.
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Dialogs here show nothing: alerts, action sheets and prompts are written to StandIn.Log and
/// answered at once from the queue StandIn.Dialogs, where MAUI shows platform dialogs and waits for
/// the user.
/// </summary>
public interface INavigation
{
    IReadOnlyList<Page> ModalStack { get; }
    IReadOnlyList<Page> NavigationStack { get; }
    void InsertPageBefore(Page page, Page before);
    Task<Page> PopAsync();
    Task<Page> PopAsync(bool animated);
    Task<Page> PopModalAsync();
    Task<Page> PopModalAsync(bool animated);
    Task PopToRootAsync();
    Task PopToRootAsync(bool animated);
    Task PushAsync(Page page);
    Task PushAsync(Page page, bool animated);
    Task PushModalAsync(Page page);
    Task PushModalAsync(Page page, bool animated);
    void RemovePage(Page page);
}

public sealed class NavigatedToEventArgs : EventArgs
{
    public NavigatedToEventArgs(Page previousPage) => PreviousPage = previousPage;
    public Page PreviousPage { get; }
}

public sealed class NavigatingFromEventArgs : EventArgs
{
    public NavigatingFromEventArgs(Page destinationPage) => DestinationPage = destinationPage;
    public Page DestinationPage { get; }
}

public sealed class NavigatedFromEventArgs : EventArgs
{
    public NavigatedFromEventArgs(Page destinationPage) => DestinationPage = destinationPage;
    public Page DestinationPage { get; }
}

public class Page : VisualElement
{
    bool _appeared;
    bool _loaded;

    public string Title { get => Get<string>(); set => Set(value); }
    public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    public bool IsBusy { get => Get<bool>(); set => Set(value); }

    public event EventHandler Appearing;
    public event EventHandler Disappearing;
    public event EventHandler<NavigatedToEventArgs> NavigatedTo;
    public event EventHandler<NavigatingFromEventArgs> NavigatingFrom;
    public event EventHandler<NavigatedFromEventArgs> NavigatedFrom;

    protected virtual void OnAppearing() { }
    protected virtual void OnDisappearing() { }
    protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }
    protected virtual void OnNavigatingFrom(NavigatingFromEventArgs args) { }
    protected virtual void OnNavigatedFrom(NavigatedFromEventArgs args) { }
    protected virtual bool OnBackButtonPressed() => false;

    /// <summary>What the device's back button does: the page's OnBackButtonPressed decides.</summary>
    public bool SendBackButtonPressed() => OnBackButtonPressed();

    public void SendAppearing()
    {
        if (_appeared)
            return;
        _appeared = true;
        if (!_loaded)
        {
            _loaded = true;
            SendLoaded();
        }
        OnAppearing();
        Appearing?.Invoke(this, EventArgs.Empty);
        AfterAppearing();
    }

    public void SendDisappearing()
    {
        if (!_appeared)
            return;
        _appeared = false;
        BeforeDisappearing();
        OnDisappearing();
        Disappearing?.Invoke(this, EventArgs.Empty);
    }

    internal bool HasAppeared => _appeared;

    /// <summary>A Shell or NavigationPage shows its current page once it has appeared itself.</summary>
    internal virtual void AfterAppearing() { }

    internal virtual void BeforeDisappearing() { }

    internal void SendNavigatedTo(NavigatedToEventArgs args)
    {
        OnNavigatedTo(args);
        NavigatedTo?.Invoke(this, args);
    }

    internal void SendNavigatingFrom(NavigatingFromEventArgs args)
    {
        OnNavigatingFrom(args);
        NavigatingFrom?.Invoke(this, args);
    }

    internal void SendNavigatedFrom(NavigatedFromEventArgs args)
    {
        OnNavigatedFrom(args);
        NavigatedFrom?.Invoke(this, args);
    }

    public Task DisplayAlert(string title, string message, string cancel)
    {
        StandIn.Log.Write($"[alert] {title}: {message} [{cancel}]");
        return Task.CompletedTask;
    }

    /// <summary>True when the queued answer is true or the accept text; false (cancel) when nothing is queued.</summary>
    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        var answer = StandIn.Dialogs.TryDequeue(out var queued) && queued switch
        {
            bool b => b,
            string s => string.Equals(s, accept, StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
        StandIn.Log.Write($"[alert] {title}: {message} [{accept}|{cancel}] -> {(answer ? accept : cancel)}");
        return Task.FromResult(answer);
    }

    /// <summary>The queued answer (a button's text, or its index), else cancel.</summary>
    public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
    {
        var answer = cancel;
        if (StandIn.Dialogs.TryDequeue(out var queued))
            answer = queued is int i && buttons != null && i >= 0 && i < buttons.Length ? buttons[i] : queued?.ToString();
        StandIn.Log.Write($"[action sheet] {title}: {string.Join("|", (buttons ?? Array.Empty<string>()).Append(destruction).Append(cancel).Where(b => b != null))} -> {answer}");
        return Task.FromResult(answer);
    }

    /// <summary>The queued answer as text, else null (cancel).</summary>
    public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
        int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
    {
        // placeholder, maxLength, keyboard and initialValue are ignored: a queued answer comes
        // back whole even past maxLength, and initialValue is never returned, while in MAUI
        // accepting an untouched prompt gives it.
        var answer = StandIn.Dialogs.TryDequeue(out var queued) ? queued?.ToString() : null;
        StandIn.Log.Write($"[prompt] {title}: {message} -> {answer ?? cancel}");
        return Task.FromResult(answer);
    }
}

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
        propertyChanged: (b, o, _) => ((Element)b).Release(o as Element));

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set
        {
            SetValue(ContentProperty, value);
            Adopt(value);
        }
    }

    public bool HideSoftInputOnTapped { get => Get<bool>(); set => Set(value); }

    internal override IEnumerable<BindableObject> LogicalItems() =>
        Content == null ? base.LogicalItems() : base.LogicalItems().Append(Content);
}

/// <summary>A page with its own stack of pushed pages.</summary>
public class NavigationPage : Page
{
    public static readonly BindableProperty HasNavigationBarProperty =
        BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
    public static readonly BindableProperty HasBackButtonProperty =
        BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
    public static readonly BindableProperty BackButtonTitleProperty =
        BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
    public static readonly BindableProperty TitleViewProperty =
        BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) => (b as Element)?.AttachChild(o as BindableObject, n as BindableObject));

    public NavigationPage() => Stack = new PageStack(this, () => RootPage, () => null);

    public NavigationPage(Page root) : this()
    {
        RootPage = root;
        Adopt(root);
    }

    internal PageStack Stack { get; }
    public Page RootPage { get; private set; }
    public Page CurrentPage => Stack.Presented(true);
    public Color BarBackgroundColor { get => Get<Color>(); set => Set(value); }
    public Color BarTextColor { get => Get<Color>(); set => Set(value); }

    public Task PushAsync(Page page) => Stack.PushAsync(page);
    public Task<Page> PopAsync() => Stack.PopAsync();
    public Task PopToRootAsync() => Stack.PopToRootAsync();

    public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
    public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
    public static bool GetHasBackButton(BindableObject page) => (bool)page.GetValue(HasBackButtonProperty);
    public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);
    public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
    public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
    public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
    public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

    protected override bool OnBackButtonPressed()
    {
        if (CurrentPage?.SendBackButtonPressed() == true)
            return true;
        if (Stack.Pushed.Count == 0)
            return false;
        Stack.PopAsync();
        return true;
    }

    internal override void AfterAppearing()
    {
        var page = CurrentPage;
        page?.SendAppearing();
        page?.SendNavigatedTo(new NavigatedToEventArgs(null));
    }

    internal override void BeforeDisappearing() => Stack.Presented(false)?.SendDisappearing();

    internal override IEnumerable<BindableObject> LogicalItems()
    {
        var items = base.LogicalItems();
        if (RootPage != null)
            items = items.Append(RootPage);
        return items.Concat(Stack.Pushed).Concat(Stack.ModalStack);
    }
}

/// <summary>A stack of pages (a Shell section's, a NavigationPage's, or a lone page's) with the lifecycle calls and the
/// navigation events of its Shell around each change.</summary>
internal sealed class PageStack : INavigation
{
    readonly Element _host;
    readonly Func<Page> _root;
    readonly Func<Shell> _shellOf;
    readonly List<Page> _ownModals = new();

    internal PageStack(Element host, Func<Page> root, Func<Shell> shell)
    {
        _host = host;
        _root = root;
        _shellOf = shell;
    }

    Shell _shell => _shellOf();

    internal readonly List<Page> Pushed = new();
    internal readonly ConditionalWeakTable<Page, string> Routes = new();

    List<Page> Modals => _shell?.ModalPages ?? _ownModals;

    /// <summary>The page on top; with create false a root page not yet made is not made.</summary>
    internal Page Presented(bool create) =>
        _shell != null ? _shell.PresentedPage(create) : Modals.LastOrDefault() ?? Pushed.LastOrDefault() ?? (create ? _root() : null);

    internal Page Top(bool create) => Pushed.LastOrDefault() ?? (create ? _root() : null);

    public IReadOnlyList<Page> NavigationStack => new[] { _root() }.Where(p => p != null).Concat(Pushed).ToList();
    public IReadOnlyList<Page> ModalStack => Modals.ToList();

    public Task PushAsync(Page page) => PushAsync(page, true);

    public Task PushAsync(Page page, bool animated)
    {
        var name = page.GetType().Name;
        Navigator.Run(_shell, ShellNavigationSource.Push, $"push {name}", Presented, () => Add(page, name), null);
        return Task.CompletedTask;
    }

    internal void Add(Page page, string route)
    {
        Pushed.Add(page);
        Routes.AddOrUpdate(page, route);
        _host.Adopt(page);
    }

    public Task<Page> PopAsync() => PopAsync(true);

    public Task<Page> PopAsync(bool animated)
    {
        var top = Pushed.LastOrDefault();
        if (top == null)
            return Task.FromResult<Page>(null);
        Navigator.Run(_shell, ShellNavigationSource.Pop, $"pop {top.GetType().Name}", Presented, () => Drop(top), null);
        return Task.FromResult(top);
    }

    internal void Drop(Page page)
    {
        Pushed.Remove(page);
        _host.Release(page);
    }

    public Task PopToRootAsync() => PopToRootAsync(true);

    public Task PopToRootAsync(bool animated)
    {
        if (Pushed.Count > 0)
            Navigator.Run(_shell, ShellNavigationSource.PopToRoot, "pop to root", Presented, Clear, null);
        return Task.CompletedTask;
    }

    internal void Clear()
    {
        foreach (var page in Pushed.ToList())
            Drop(page);
    }

    /// <summary>Removing the page on top goes back, as the app's back buttons expect.</summary>
    public void RemovePage(Page page)
    {
        if (page == _root())
            throw new InvalidOperationException("Cannot remove root page.");
        if (!Pushed.Contains(page))
            return;
        if (page == Pushed[^1])
            Navigator.Run(_shell, ShellNavigationSource.Remove, $"remove {page.GetType().Name}", Presented, () => Drop(page), null);
        else
        {
            StandIn.Log.Write($"[navigate] remove {page.GetType().Name}");
            Drop(page);
        }
    }

    public void InsertPageBefore(Page page, Page before)
    {
        var index = before == _root() ? 0 : Pushed.IndexOf(before);
        if (index < 0)
            throw new ArgumentException("before must be in the navigation stack");
        Pushed.Insert(index, page);
        Routes.AddOrUpdate(page, page.GetType().Name);
        _host.Adopt(page);
    }

    public Task PushModalAsync(Page page) => PushModalAsync(page, true);

    public Task PushModalAsync(Page page, bool animated)
    {
        Navigator.Run(_shell, ShellNavigationSource.Push, $"push modal {page.GetType().Name}", Presented, () =>
        {
            Modals.Add(page);
            ((Element)_shell ?? _host).Adopt(page);
        }, null);
        return Task.CompletedTask;
    }

    public Task<Page> PopModalAsync() => PopModalAsync(true);

    public Task<Page> PopModalAsync(bool animated)
    {
        var top = Modals.LastOrDefault();
        if (top == null)
            return Task.FromResult<Page>(null);
        Navigator.Run(_shell, ShellNavigationSource.Pop, $"pop modal {top.GetType().Name}", Presented, () =>
        {
            Modals.Remove(top);
            ((Element)_shell ?? _host).Release(top);
        }, null);
        return Task.FromResult(top);
    }
}

/// <summary>Runs one navigation: the Shell's Navigating (which may cancel), the change, the query parameters for the page
/// shown, the pages' lifecycle calls, then the Shell's Navigated. Each navigation prints one line.</summary>
internal static class Navigator
{
    internal static bool Run(Shell shell, ShellNavigationSource source, string describe, Func<bool, Page> presented, Action change,
        IDictionary<string, object> query)
    {
        var previous = shell?.CurrentState;
        if (shell != null)
        {
            var args = new ShellNavigatingEventArgs(previous, new ShellNavigationState(describe), source, true);
            shell.SendNavigating(args);
            if (args.Cancelled)
            {
                StandIn.Log.Write($"[navigate] {describe} (cancelled)");
                return false;
            }
        }
        StandIn.Log.Write($"[navigate] {describe}");
        var before = presented(false);
        change();
        var after = presented(true);
        if (!ReferenceEquals(before, after))
            before?.SendNavigatingFrom(new NavigatingFromEventArgs(after));
        if (query != null && after != null)
            QueryAttributes.Apply(after, query);
        if (!ReferenceEquals(before, after))
        {
            before?.SendDisappearing();
            after?.SendAppearing();
            before?.SendNavigatedFrom(new NavigatedFromEventArgs(after));
            after?.SendNavigatedTo(new NavigatedToEventArgs(before));
        }
        shell?.SendNavigated(new ShellNavigatedEventArgs(previous, shell.CurrentState, source));
        return true;
    }
}

/// <summary>Finds the navigation of the Shell section or NavigationPage an element is in; a page in neither gets a stack of
/// its own (the current Shell's, when there is one).</summary>
internal static class NavigationLookup
{
    static readonly ConditionalWeakTable<Element, PageStack> Lone = new();

    internal static INavigation For(Element element)
    {
        Element top = element;
        for (var e = element; e != null; e = e.Parent)
        {
            switch (e)
            {
                case ShellSection section:
                    return section.Nav;
                case Shell shell:
                    return shell.SectionNavigation;
                case NavigationPage navigationPage:
                    return navigationPage.Stack;
            }
            if (e is not (Window or Application))
                top = e;
        }
        if (Shell.Current is { } current)
            return current.SectionNavigation;
        return Lone.GetValue(top, root => new PageStack(root, () => root as Page, () => null));
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class QueryPropertyAttribute : Attribute
{
    public QueryPropertyAttribute(string name, string queryId)
    {
        Name = name;
        QueryId = queryId;
    }

    public string Name { get; }
    public string QueryId { get; }
}

public interface IQueryAttributable
{
    void ApplyQueryAttributes(IDictionary<string, object> query);
}

/// <summary>Hands navigation parameters to a page and to its BindingContext: [QueryProperty] properties, then IQueryAttributable.</summary>
internal static class QueryAttributes
{
    internal static void Apply(Page page, IDictionary<string, object> query)
    {
        ApplyTo(page, query);
        if (page.BindingContext is { } context && !ReferenceEquals(context, page))
            ApplyTo(context, query);
    }

    static void ApplyTo(object target, IDictionary<string, object> query)
    {
        foreach (var attribute in target.GetType().GetCustomAttributes<QueryPropertyAttribute>(true))
        {
            if (!query.TryGetValue(attribute.QueryId, out var value))
                continue;
            var property = BindableProperty.FindClrProperty(target.GetType(), attribute.Name);
            if (property is { CanWrite: true } && TypeConversion.TryConvert(value, property.PropertyType, out var converted))
                property.SetValue(target, converted);
        }
        if (target is IQueryAttributable attributable)
            attributable.ApplyQueryAttributes(new Dictionary<string, object>(query));
    }
}

public class Window : NavigableElement, IWindow
{
    Page _page;

    public Window() { }

    public Window(Page page) => Page = page;

    public string Title { get => Get<string>(); set => Set(value); }

    /// <summary>In an open window, the page being replaced disappears and the new one appears.</summary>
    public Page Page
    {
        get => _page;
        set
        {
            if (ReferenceEquals(_page, value))
                return;
            var old = _page;
            if (IsOpen)
                old?.SendDisappearing();
            Release(old);
            _page = value;
            Adopt(value);
            OnPropertyChanged();
            if (IsOpen && value != null)
            {
                StandIn.Log.Write($"[window] {value.GetType().Name}");
                value.SendAppearing();
            }
        }
    }

    internal bool IsOpen { get; private set; }

    public event EventHandler Created;

    internal void Open()
    {
        IsOpen = true;
        Created?.Invoke(this, EventArgs.Empty);
        if (Page != null)
        {
            StandIn.Log.Write($"[window] {Page.GetType().Name}");
            Page.SendAppearing();
        }
    }

    internal override IEnumerable<BindableObject> LogicalItems() =>
        Page == null ? base.LogicalItems() : base.LogicalItems().Append(Page);
}

public class Application : Element, IApplication
{
    readonly List<Window> _windows = new();
    ResourceDictionary _resources;

    public Application() => Current = this;

    public static Application Current { get; set; }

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

    public AppTheme UserAppTheme { get => Get<AppTheme>(); set => Set(value); }
    /// <summary>
    /// With UserAppTheme Unspecified this is always Light; MAUI reports the device's current theme
    /// instead.
    /// </summary>
    public AppTheme RequestedTheme => UserAppTheme == AppTheme.Unspecified ? AppTheme.Light : UserAppTheme;
    public IReadOnlyList<Window> Windows => _windows;
    public Page MainPage { get; set; }

    protected virtual Window CreateWindow(IActivationState activationState) =>
        MainPage != null ? new Window(MainPage) : throw new NotImplementedException("Either set MainPage or override CreateWindow.");

    protected virtual void OnStart() { }
    protected virtual void OnSleep() { }
    protected virtual void OnResume() { }

    /// <summary>What the platform does when the app starts: makes the window (CreateWindow), opens it (its page appears),
    /// then OnStart.</summary>
    IWindow IApplication.CreateWindow(IActivationState activationState)
    {
        var window = CreateWindow(activationState ?? new StandInMauiContext());
        OpenWindow(window);
        return window;
    }

    public void OpenWindow(Window window)
    {
        _windows.Add(window);
        window.Parent = this;
        window.Open();
        if (_windows.Count == 1)
            OnStart();
    }

    public void CloseWindow(Window window)
    {
        window.Page?.SendDisappearing();
        _windows.Remove(window);
        Release(window);
    }

    internal override ResourceDictionary OwnResources => _resources;

    internal override IEnumerable<BindableObject> LogicalItems() => base.LogicalItems().Concat(_windows);
}
