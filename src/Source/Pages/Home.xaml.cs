using CommunityToolkit.Maui.Views;
using Mopups.Services;
using Newtonsoft.Json;
using PatronPoints.Net;
using System.Diagnostics;
using System.Linq;
using Universal.Controls;
using Universal.Pages.PopUps;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Shapes;


namespace Universal.Pages;
/// <summary>
/// Handled the Home page after a successful login through the Sign In
/// </summary>
public partial class Home : ContentPage
{
    private Grid gToolbar;
    private Label lName;
    private Label lPoints;
    private Label lGreetingSubtext;
    private Button bRewards;
    private Grid gContent;
    private ActivityIndicator aiSpinner;
    private Microsoft.Maui.Controls.Shapes.Rectangle rLogoBackground;
    private FixedScrollview svMainScrollView;
    private VerticalStackLayout vslHome;
    private CarouselView cvTopDeals;
    private Label lblLoadingTopDeals;
    private IndicatorView CarouselIndicator;
    private VerticalStackLayout vslDealsForYou;
    private Label lblLoadingDeals;
    private Grid ageRestrictedGrid;
    private RowDefinition gAgeDummyRow;
    private Border bPPlus;
    private Image iAgeRestrictedPPlus;
    private Label lPPlus;
    private Border bAgeRestricted;
    private Grid gAgeRestricted;

	public Home()
	{
		InitializeComponent();
        Title = "Home"; // Set the Title for the TabBar icon

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetBackButtonTitle(this, "");
        gContent.BackgroundColor = (Color)By.Resources["PPGrayBackground"];

        gToolbar.SetAppTheme(BackgroundColorProperty, Colors.White, Color.FromArgb("#FF191919"));

        OverlayColor = Color.FromArgb("#800D0D0D");

        Loaded += async (s, e) =>
        {
            if (nav.ShowAgeVerification == true) await ShowAge();
            await CarouselView_Loaded(cvTopDeals, new DealSelectEventArgs() { SuppressLoaders = true });
        };
        

        aiSpinner.IsRunning = nav.IsWorking;
        ageRestrictedGrid.IsVisible = !nav.ShowPPlus;
        bPPlus.IsVisible = nav.ShowPPlus;

        if (nav.ShowTestTag == true)
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Title += " - *TEST*";
                NavigationPage.SetTitleView(this, new StackLayout { Children = { new Label { Text = "TEST VERSION", HorizontalOptions = LayoutOptions.Center } } });
            });

        rLogoBackground.BackgroundColor = By.UseAltHomeLogo ? Color.FromArgb("#191919") : Color.FromArgb("#fffcf4");
        vslHome.Padding = 0;

        Connectivity.ConnectivityChanged += async (s, e) =>
        {
            var target = NavigationPage.GetHasNavigationBar(this);
            NavigationPage.SetHasNavigationBar(this, false);
            aiSpinner.IsRunning = nav.IsWorking;
            Stopwatch connectionWatch = Stopwatch.StartNew();
            if (!nav.hasExecuted)
            {
                await nav.SignIn(true);
                connectionWatch.Stop();
                Debug.WriteLine($"**CONNECTION TIME** {connectionWatch}");
                if (nav.CloudAccountValid)
                {
                    await nav.Notifications.Load();
                }
                await CarouselView_Loaded(cvTopDeals, new DealSelectEventArgs() { SuppressLoaders = true });
            }
            NavigationPage.SetHasNavigationBar(this, target);
            PopPage.HasNavigationBar = target;
            aiSpinner.IsRunning = nav.IsWorking;
        };
    }

    private void InitializeComponent()
    {
        StyleId = "this";
        Title = "Home";
        Shell.SetNavBarHasShadow(this, false);
        SetValue(BackgroundColorProperty, StaticResource("PPGrayBackground"));

        gToolbar = new Grid
        {
            StyleId = "gToolbar",
            MaximumHeightRequest = 60,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            Margin = 0,
            Padding = 0,
            RowDefinitions = { new RowDefinition() },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.6, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(2.5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(gToolbar, 0);
        gToolbar.SetDynamicResource(BackgroundColorProperty, "HeaderColor");

        var profileButton = new ImageButton
        {
            Source = "profile_inactive.png",
            MaximumHeightRequest = 100,
            HorizontalOptions = LayoutOptions.Start
        };
        profileButton.Pressed += ProfileIcon_Tapped;
        gToolbar.Add(profileButton, 0, 0);

        var greetingLayout = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center };

        lName = new Label
        {
            StyleId = "lName",
            Text = "Hello",
            FontAutoScalingEnabled = false,
            Padding = new Thickness(5, 5, 5, 0),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontSize = 13,
            FontAttributes = FontAttributes.Bold
        };
        lName.SetDynamicResource(Label.TextColorProperty, "HeaderTextColor");
        lName.GestureRecognizers.Add(CreateTap(ProfileIcon_TappedGesture));
        greetingLayout.Add(lName);

        lGreetingSubtext = new Label
        {
            StyleId = "lGreetingSubtext",
            FontAutoScalingEnabled = false,
            Padding = new Thickness(5, 0, 0, 0),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontSize = 10,
            FontAttributes = FontAttributes.Bold
        };
        lGreetingSubtext.SetBinding(Label.TextProperty, "GreetingSubtext");
        lGreetingSubtext.SetBinding(IsVisibleProperty, "DisplayGreeting");
        lGreetingSubtext.SetDynamicResource(Label.TextColorProperty, "HeaderTextColor");
        lGreetingSubtext.GestureRecognizers.Add(CreateTap(ProfileIcon_TappedGesture));

        lPoints = new Label
        {
            StyleId = "lPoints",
            FontAutoScalingEnabled = false,
            Padding = new Thickness(5, 0, 0, 0),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontSize = 10,
            FontAttributes = FontAttributes.Bold
        };
        lPoints.SetBinding(Label.TextProperty, "CurrentPoints", stringFormat: "{0:n0} Points");
        lPoints.SetBinding(IsVisibleProperty, "DisplayPoints");
        lPoints.SetDynamicResource(Label.TextColorProperty, "HeaderTextColor");
        lPoints.GestureRecognizers.Add(CreateTap(ProfileIcon_TappedGesture));
        lPoints.Triggers.Add(new DataTrigger(typeof(Label))
        {
            Binding = new Binding("IsVisible", source: lGreetingSubtext),
            Value = true,
            Setters = { new Setter { Property = IsVisibleProperty, Value = false } }
        });
        greetingLayout.Add(lPoints);
        greetingLayout.Add(lGreetingSubtext);
        gToolbar.Add(greetingLayout, 1, 0);

        bRewards = new Button
        {
            StyleId = "bRewards",
            CornerRadius = 10,
            FontAutoScalingEnabled = false,
            Text = "REWARDS",
            Padding = new Thickness(5, 0, 5, 0),
            Margin = 0,
            HeightRequest = 40,
            MaximumHeightRequest = 80,
            WidthRequest = 100,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            FontSize = 13,
            FontAttributes = FontAttributes.Bold
        };
        bRewards.Clicked += RewardsButton_Clicked;
        bRewards.SetDynamicResource(BackgroundColorProperty, "HeaderButtonColor");
        bRewards.SetDynamicResource(Button.TextColorProperty, "HeaderButtonTextColor");
        gToolbar.Add(bRewards, 2, 0);

        var notificationBell = new Image
        {
            Source = "notification_inactive.png",
            HorizontalOptions = LayoutOptions.End,
            MaximumHeightRequest = 45,
            Margin = 5
        };
        notificationBell.GestureRecognizers.Add(CreateTap(NotificationBell_TappedGesture));
        notificationBell.Triggers.Add(new DataTrigger(typeof(Image))
        {
            Binding = new Binding("HasNotifications"),
            Value = true,
            Setters = { new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("notification_unread.png") } }
        });
        notificationBell.Triggers.Add(new DataTrigger(typeof(Image))
        {
            Binding = new Binding("HasNotifications"),
            Value = false,
            Setters = { new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("notification_inactive.png") } }
        });
        gToolbar.Add(notificationBell, 3, 0);
        Shell.SetTitleView(this, gToolbar);

        gContent = new Grid
        {
            StyleId = "gContent",
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(2)) },
            ColumnDefinitions = { new ColumnDefinition() }
        };

        aiSpinner = new ActivityIndicator
        {
            StyleId = "aiSpinner",
            WidthRequest = 100,
            ZIndex = 5
        };
        aiSpinner.SetBinding(IsVisibleProperty, "IsWorking");
        aiSpinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsWorking");
        aiSpinner.SetDynamicResource(ActivityIndicator.ColorProperty, "PPDark");
        gContent.Add(aiSpinner, 0, 0);

        var mainGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(5, GridUnitType.Star)) }
        };

        rLogoBackground = new Microsoft.Maui.Controls.Shapes.Rectangle
        {
            StyleId = "rLogoBackground",
            VerticalOptions = LayoutOptions.Fill,
            StrokeThickness = 0
        };
        rLogoBackground.SetDynamicResource(BackgroundColorProperty, "HeaderColor");
        mainGrid.Add(rLogoBackground);

        var logo = new Image
        {
            Source = "logo_transparent",
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Center
        };
        logo.Triggers.Add(new DataTrigger(typeof(Image))
        {
            Binding = new Binding("UseAltHomeLogo"),
            Value = true,
            Setters = { new Setter { Property = Image.SourceProperty, Value = new Binding("AlternateHomeLogo") } }
        });
        mainGrid.Add(logo);

        var testModeLabel = new Label
        {
            Text = "TEST MODE",
            Rotation = -20,
            FontAttributes = FontAttributes.Bold,
            FontSize = 40,
            TextColor = Colors.Red,
            Opacity = 0.2,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            TranslationY = 35,
            InputTransparent = true
        };
        testModeLabel.SetBinding(IsVisibleProperty, "TestMode");
        mainGrid.Add(testModeLabel);

        svMainScrollView = new FixedScrollview
        {
            StyleId = "svMainScrollView",
            Orientation = ScrollOrientation.Vertical,
            VerticalOptions = LayoutOptions.Fill,
            Margin = 0,
            Padding = 0
        };

        vslHome = new VerticalStackLayout { StyleId = "vslHome", Padding = 0 };
        vslHome.Add(new Label
        {
            Text = "Top Deals",
            FontFamily = "",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontAutoScalingEnabled = false,
            FontSize = 16,
            Margin = new Thickness(10, 10, 0, 5),
            FontAttributes = FontAttributes.Bold
        });

        lblLoadingTopDeals = new Label
        {
            StyleId = "lblLoadingTopDeals",
            HorizontalTextAlignment = TextAlignment.Start,
            Padding = new Thickness(0, 20, 0, 0),
            Text = "Loading top deals..."
        };

        CarouselIndicator = new IndicatorView
        {
            StyleId = "CarouselIndicator",
            IndicatorsShape = IndicatorShape.Circle,
            IndicatorSize = 12,
            IndicatorColor = Colors.White,
            HeightRequest = 30,
            MaximumHeightRequest = 30,
            MaximumWidthRequest = 380,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        CarouselIndicator.SetDynamicResource(IndicatorView.SelectedIndicatorColorProperty, "Secondary");

        cvTopDeals = new CarouselView
        {
            StyleId = "cvTopDeals",
            Loop = false,
            IndicatorView = CarouselIndicator,
            IsBounceEnabled = true,
            VerticalOptions = LayoutOptions.Center,
            PeekAreaInsets = new Thickness(25),
            HeightRequest = 250,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            EmptyView = lblLoadingTopDeals,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                ItemSpacing = 10,
                SnapPointsType = SnapPointsType.MandatorySingle,
                SnapPointsAlignment = SnapPointsAlignment.Start
            },
            ItemTemplate = new DataTemplate(LoadTopDealTemplate)
        };
        cvTopDeals.SetBinding(ItemsView.ItemsSourceProperty, "MyTopDeals");
        vslHome.Add(cvTopDeals);

        var indicatorLayout = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 30,
            MaximumHeightRequest = 30
        };
        indicatorLayout.Add(CarouselIndicator);
        vslHome.Add(indicatorLayout);

        vslDealsForYou = new VerticalStackLayout
        {
            StyleId = "vslDealsForYou",
            Padding = new Thickness(10, 10, 10, 0)
        };
        vslDealsForYou.Add(new Label
        {
            Text = "Promotions",
            FontFamily = "",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontSize = 16,
            FontAutoScalingEnabled = false,
            FontAttributes = FontAttributes.Bold
        });

        lblLoadingDeals = new Label
        {
            StyleId = "lblLoadingDeals",
            HorizontalTextAlignment = TextAlignment.Center,
            Padding = new Thickness(0, 20, 0, 20),
            Text = "Loading deals for you..."
        };

        var dealsForYouList = new StackLayout();
        dealsForYouList.SetBinding(BindableLayout.ItemsSourceProperty, "DealsForMe");
        BindableLayout.SetEmptyView(dealsForYouList, lblLoadingDeals);
        BindableLayout.SetItemTemplate(dealsForYouList, new DataTemplate(LoadDealForYouTemplate));
        vslDealsForYou.Add(dealsForYouList);
        vslHome.Add(vslDealsForYou);

        gAgeDummyRow = new RowDefinition(new GridLength(1000));
        ageRestrictedGrid = new Grid
        {
            StyleId = "ageRestrictedGrid",
            RowDefinitions = { gAgeDummyRow, new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };

        bPPlus = new Border
        {
            StyleId = "bPPlus",
            Margin = new Thickness(10, 5, 10, 5),
            BackgroundColor = Colors.White,
            HeightRequest = 100,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Shadow = CreateDealShadow()
        };
        bPPlus.SetBinding(IsVisibleProperty, "ShowPPlus");

        var pPlusGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.5, GridUnitType.Star))
            }
        };
        pPlusGrid.GestureRecognizers.Add(CreateTap(ViewPPlus_Tapped));

        iAgeRestrictedPPlus = new Image
        {
            StyleId = "iAgeRestrictedPPlus",
            Source = "age_restricted.png",
            MaximumHeightRequest = 100
        };
        iAgeRestrictedPPlus.SetBinding(IsVisibleProperty, "ShowPPlus");
        pPlusGrid.Add(iAgeRestrictedPPlus, 0, 0);

        lPPlus = new Label
        {
            StyleId = "lPPlus",
            Text = "Personalized Offers",
            FontAutoScalingEnabled = false,
            Padding = 5,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontSize = 14,
            FontFamily = "",
            FontAttributes = FontAttributes.Bold
        };
        lPPlus.SetBinding(IsVisibleProperty, "ShowPPlus");
        pPlusGrid.Add(lPPlus, 1, 0);

        pPlusGrid.Add(new Image
        {
            Source = "right_inactive.png",
            MaximumHeightRequest = 60,
            Margin = 5
        }, 2, 0);
        bPPlus.Content = pPlusGrid;
        ageRestrictedGrid.Add(bPPlus, 0, 1);

        bAgeRestricted = new Border
        {
            StyleId = "bAgeRestricted",
            Margin = new Thickness(10, 5, 10, 10),
            BackgroundColor = Colors.White,
            HeightRequest = 100,
            IsVisible = true,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) },
            Shadow = CreateDealShadow()
        };

        gAgeRestricted = new Grid
        {
            StyleId = "gAgeRestricted",
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.5, GridUnitType.Star))
            }
        };
        gAgeRestricted.GestureRecognizers.Add(CreateTap(TapAgeRestricted_TappedGesture));
        gAgeRestricted.Add(new Image
        {
            Source = "age_restricted.png",
            MaximumHeightRequest = 100
        }, 0, 0);
        gAgeRestricted.Add(new Label
        {
            Text = "Age Restricted Deals",
            FontAutoScalingEnabled = false,
            Padding = 5,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontSize = 14,
            FontFamily = "",
            FontAttributes = FontAttributes.Bold
        }, 1, 0);
        gAgeRestricted.Add(new Image
        {
            Source = "right_inactive.png",
            MaximumHeightRequest = 60,
            Margin = 5
        }, 2, 0);
        bAgeRestricted.Content = gAgeRestricted;
        ageRestrictedGrid.Add(bAgeRestricted, 0, 2);
        vslHome.Add(ageRestrictedGrid);

        var scrollContent = new Grid();
        scrollContent.Add(vslHome);
        svMainScrollView.Content = scrollContent;
        mainGrid.Add(svMainScrollView, 0, 1);
        gContent.Add(mainGrid);

        var spacer = new Microsoft.Maui.Controls.Shapes.Rectangle
        {
            HeightRequest = 1,
            Opacity = 0.3
        };
        spacer.SetValue(BackgroundColorProperty, StaticResource("SpacerColor"));
        gContent.Add(spacer, 0, 1);

        Content = gContent;
    }

    private static object? StaticResource(string key)
    {
        return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
    }

    private static Shadow CreateDealShadow()
    {
        var shadow = new Shadow
        {
            Offset = new Point(10, 10),
            Radius = 10,
            Opacity = 0.9f
        };
        shadow.SetValue(Shadow.BrushProperty, StaticResource("DealShadowColor"));
        return shadow;
    }

    private static TapGestureRecognizer CreateTap(EventHandler<TappedEventArgs> handler)
    {
        var tap = new TapGestureRecognizer();
        tap.Tapped += handler;
        return tap;
    }


    public async Task<bool> CarouselView_Loaded(object sender, DealSelectEventArgs e)
    {
        e.CurrentPopup = PopUpType.Home;

        CarouselView cv = (CarouselView)sender;
        try
        {
            if (e.CurrentPopup == PopUpType.Home)
                cv.IsVisible = false;
            cv.IsEnabled = false;
            if (!e.SuppressLoaders)
            {
                IsWorking = true;
            }
            if (e.SuppressLoaders) await Task.Delay(3000);

            if (cv.StyleId == "cvTopDeals")
            {
                if (nav.HasSignedIn) await nav.Deals.LoadContent(nav.Deals.MyTopDeals, e);
                else await nav.Deals.LoadContent(nav.Deals.Top_Deals, e);
                cv.ItemsSource = nav.ShowPPlus ? nav.Deals.Top_Deals : nav.Deals.Top_Offers;
            }
            else
            {
                await nav.Deals.LoadContent(nav.Deals.DealsForMe, e);
            }

            //Check for age verification if user is valid and using Top (home) Deals.
            if (cv.StyleId == "cvTopDeals" && nav.CloudAccountValid)
            {
                nav.CurrentAgeDeals.Sort((first, second) => first.AgeRange.CompareTo(second.AgeRange));
                if (nav.CurrentAgeDeals.Count < 1)
                    ageRestrictedGrid.IsVisible = false;
                nav.ShowPPlus = nav.CurrentAgeDeals.Count < 1;
                cv.IsVisible = true;
            }

            if (e.CurrentPopup == PopUpType.Home)
                cv.IsVisible = true;

        }
        catch (Exception err)
        {
            Debug.WriteLine($"**STOPPED EXCEPTION** {err.Message}");
        }
        finally
        {
            cv.IsEnabled = true;
            IsWorking = false;
            if (cv.StyleId == "cvTopDeals")
            {
                cv.ItemsLayout.SnapPointsType = SnapPointsType.None;
                cv.ScrollTo(0, -1, ScrollToPosition.Center, false);
                cv.ItemsLayout.SnapPointsType = SnapPointsType.MandatorySingle;
                cv.ItemsLayout.SnapPointsAlignment = SnapPointsAlignment.Center;
            }
        }
        return true;
    }

    private async Task ShowAge()
    {
        await Navigation.PushAsync(new VerifyAge());
    }

    private async void ProfileIcon_Tapped(object sender, EventArgs e)
    {
        await nav.ShowProfile(true, this);
    }

    private async void NotificationBell_TappedGesture(object? sender, TappedEventArgs e)
    {
        try
        {
            var popUpPage = new NotificationsPage();
            await Navigation.PushAsync(popUpPage);
        }
        catch (Exception err)
        {
            await PopupDialog.Open(PageType.clear, "Error", err.Message, DialogButtons.OK, DialogIcon.Warning);
        }

    }

    private async Task<bool> ShowNeedAnAccountDialog(string Text = null)
    {
        try
        {
            this.IsEnabled = false;
            return await PopupDialog.Open(PageType.clear, "Hello There!", Text ?? "Like the deal?\nSign Up and Use it!", DialogButtons.OKCancel, DialogIcon.Warning);
        }
        finally
        {
            this.IsEnabled = true;
        }
    }

    protected override bool OnBackButtonPressed()
    {
        return gContent.IsFocused;
    }

    private void RewardsButton_Clicked(object sender, EventArgs e)
    {
        nav.RewardsSelected(this);
    }

    public Task LoadNotifications()
    {
        return Task.CompletedTask;
    }


    private void ViewPPlus_Tapped(object sender, TappedEventArgs e)
    {
        nav.ViewPPlus(true);
    }

    private async void TapAgeRestricted_TappedGesture(object sender, TappedEventArgs e)
    {
        await Navigation.PushAsync(new VerifyAge(true));
    }

    private async void ProfileIcon_TappedGesture(object sender, TappedEventArgs e)
    {
        await nav.ShowProfile(true, this);
    }
}
