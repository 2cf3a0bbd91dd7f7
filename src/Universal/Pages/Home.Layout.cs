/*
 * Builds the Home page's whole visual tree in code. The toolbar holds the greeting, points,
 * rewards button and notification bell, and is set as the Shell title view. The content area holds
 * a loading spinner, a logo header and a scrolling list of Top Deals, Promotions and two offer
 * tiles. Nearly every value binds by name to the page's BindingContext, and list rows bind to
 * their own item. Taps and clicks go to the class's handlers, wired through the small helpers at
 * the end.
 */
using CommunityToolkit.Maui.Views;
using Mopups.Services;
using Newtonsoft.Json;
using PatronPoints.Net;
using System.Diagnostics;
using System.Linq;
using Universal.Controls;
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
    /// <summary>
    /// Reference to the first row of ageRestrictedGrid, which is fixed at 1000 units tall and
    /// pushes both offer tiles that far below the Promotions list.
    /// </summary>
    private RowDefinition gAgeDummyRow;
    private Border bPPlus;
    private Image iAgeRestrictedPPlus;
    private Label lPPlus;
    private Border bAgeRestricted;
    private Grid gAgeRestricted;

    /// <summary>
    /// Must run before the page is shown, because the bindings only resolve once a BindingContext
    /// supplies the named properties.
    /// </summary>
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
        // Returns null when no Application exists yet or the key is missing.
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

    /// <summary>
    /// Makes a new recognizer on each call, because a gesture recognizer can belong to only one
    /// view.
    /// </summary>
    private static TapGestureRecognizer CreateTap(EventHandler<TappedEventArgs> handler)
    {
        var tap = new TapGestureRecognizer();
        tap.Tapped += handler;
        return tap;
    }

    // A Top Deals card: the image opens the deal (TopDealClicked), the title too.
    private View LoadTopDealTemplate()
    {
        var card = new Border
        {
            Margin = new Thickness(0, 5, 0, 10),
            BackgroundColor = Colors.White,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Shadow = CreateDealShadow()
        };

        var grid = new Grid
        {
            Padding = 5,
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }
        };

        var dealImage = new ImageButton { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Fill };
        dealImage.SetBinding(ImageButton.SourceProperty, "ImageSource");
        dealImage.Clicked += TopDealClicked;
        // The spinner is added first so the image, in the same cell, draws over it.
        grid.Add(CreateImageSpinner(dealImage), 0, 0);
        grid.Add(dealImage, 0, 0);

        var title = new Label
        {
            TextColor = Colors.Black,
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            MaxLines = 1,
            LineBreakMode = LineBreakMode.TailTruncation,
            HorizontalOptions = LayoutOptions.Center,
            FontAutoScalingEnabled = false
        };
        title.SetBinding(Label.TextProperty, "Title");
        title.GestureRecognizers.Add(CreateTap(Detail_TappedGesture));
        grid.Add(title, 0, 1);

        card.Content = grid;
        return card;
    }

    // A Promotions card: the image and the texts open the deal, the wallet button saves or removes it.
    private View LoadDealForYouTemplate()
    {
        var card = new Border
        {
            Margin = new Thickness(0, 5),
            BackgroundColor = Colors.White,
            HeightRequest = 100,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Shadow = CreateDealShadow()
        };

        var grid = new Grid
        {
            Padding = 5,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.5, GridUnitType.Star))
            }
        };

        // Capped at 90 so it fits inside the 100-unit card, which has 5 units of padding.
        var dealImage = new ImageButton { MaximumHeightRequest = 90 };
        dealImage.SetBinding(ImageButton.SourceProperty, "ImageSource");
        dealImage.Clicked += Detail_Tapped;
        grid.Add(CreateImageSpinner(dealImage), 0, 0);
        grid.Add(dealImage, 0, 0);

        var texts = new VerticalStackLayout { Padding = new Thickness(10, 5, 5, 5), VerticalOptions = LayoutOptions.Center };
        texts.GestureRecognizers.Add(CreateTap(Detail_TappedGesture));
        var title = new Label
        {
            TextColor = Colors.Black,
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            MaxLines = 2,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontAutoScalingEnabled = false
        };
        title.SetBinding(Label.TextProperty, "Title");
        texts.Add(title);
        var description = new Label
        {
            TextColor = Colors.Black,
            FontSize = 10,
            MaxLines = 2,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontAutoScalingEnabled = false
        };
        description.SetBinding(Label.TextProperty, "Description");
        texts.Add(description);
        grid.Add(texts, 1, 0);

        var walletButton = new ImageButton
        {
            HeightRequest = 60,
            WidthRequest = 60,
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center
        };
        // Hidden unless the item sets WalletCompatibleFlag, and its icon is chosen by IsFavorite.
        walletButton.SetBinding(IsVisibleProperty, "WalletCompatibleFlag");
        walletButton.Triggers.Add(new DataTrigger(typeof(ImageButton))
        {
            Binding = new Binding("IsFavorite"),
            Value = true,
            Setters = { new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("in_wallet") } }
        });
        walletButton.Triggers.Add(new DataTrigger(typeof(ImageButton))
        {
            Binding = new Binding("IsFavorite"),
            Value = false,
            Setters = { new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("add_to_wallet") } }
        });
        walletButton.Clicked += ToggleFavorite_Tap;
        grid.Add(walletButton, 2, 0);

        card.Content = grid;
        return card;
    }

    // Spins while the deal image loads, as on the Rewards and Wallet cards.
    private static ActivityIndicator CreateImageSpinner(ImageButton image)
    {
        // Its BindingContext is the ImageButton itself, not the deal item, so IsLoading reads the
        // image's own loading state and stays unaffected by the template's item binding.
        var spinner = new ActivityIndicator { BindingContext = image, Margin = 10 };
        spinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
        spinner.SetBinding(IsVisibleProperty, "IsLoading");
        spinner.SetDynamicResource(ActivityIndicator.ColorProperty, "PPDark");
        return spinner;
    }
}
