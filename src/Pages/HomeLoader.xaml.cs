/*
 * Loading page that creates its own HomeLoaderVM when constructed; pressing retry asks that view
 * model to load its data again.
 */
using Universal.Utilities;
using Universal.ViewModels;
using Plugin.Firebase.Auth;

namespace Universal.Pages;

public partial class HomeLoader : ContentPage
{
	bool _isLoaded = false;

    public HomeLoaderVM HomeLoaderVM { get; private set; }

    private static AppShell? _currentShell
	{
		get => Shell.Current as AppShell;
	}

    public HomeLoader()
    {
        InitializeComponent();
        HomeLoaderVM = new HomeLoaderVM();
    }

    protected void Retry_Pressed(object sender, EventArgs e)
	{
		HomeLoaderVM.LoadData();
	}
}
