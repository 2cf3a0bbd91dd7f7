/*
 * Builds a store-details view in code: a header card with logo, name, address, favorite and
 * directions buttons, over a scrolling body with a phone button, grouped amenities and a
 * two-column amenity list. Every binding resolves against the LocationDetailsVM set through the
 * property of that name, which also becomes the BindingContext, so it must be assigned before
 * SetLocation. The handlers read that view model and either send favorite messages through the
 * messenger or open the platform dialer and map apps.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages.ContentViews;


public partial class LocationDetailsContentView : ContentView {

    private Grid gContent;
    private Grid gSingleLocationDetails;
    private LocationDetailsVM _locationDetailsVM;

    private AppShell _currentShell => Shell.Current as AppShell;

    public LocationDetailsContentView() {
        InitializeComponent();
    }

    public LocationDetailsVM LocationDetailsVM {
        get => _locationDetailsVM;
        // Assigning the field and BindingContext in one step keeps the two in step, so the
        // bindings built in InitializeComponent follow whichever view model is set here.
        set => BindingContext = _locationDetailsVM = value;
    }

    /// <summary>
    /// Starts the load without awaiting it and discards the returned task, so this call returns
    /// before the details arrive.
    /// </summary>
    public void SetLocation(SyrenoAppLocation location) => _ = LocationDetailsVM.LoadStoreDetail(location);

    private void LocationFavorite_Clicked(object sender, EventArgs e) {
        var location = LocationDetailsVM?.Location;
        if (location is null) {
            return;
        }

        // The check uses != true so that a missing AppShell is treated as signed out; the user
        // gets the sign-in prompt and nothing is toggled.
        if (_currentShell?.SignedIn != true) {
            _currentShell?.UserSignedInCheck("Favorite Location");
            return;
        }

        // IsFavorite picks the message: removal sends only the StoreId, while adding sends the
        // whole location.
        if (location.IsFavorite) {
            WeakReferenceMessenger.Default.Send(new RemoveLocationFromFavoriteLocationsMessage(location.StoreId));
        }
        else {
            WeakReferenceMessenger.Default.Send(new AddLocationToFavoriteLocationsMessage(location));
        }
    }

    private void LocationPhone_Clicked(object sender, EventArgs e) {
        if (PhoneDialer.Default.IsSupported && !string.IsNullOrEmpty(LocationDetailsVM?.StoreDetail?.Phone1)) {
            PhoneDialer.Default.Open(LocationDetailsVM.StoreDetail.Phone1);
        }
    }

    private async void NavigateToLocation_Clicked(object sender, EventArgs e)
    {
        if (sender is ImageButton button)
        {
            // The button inherits this view's BindingContext, so this is the same view model the
            // property holds.
            LocationDetailsVM details = button.BindingContext as LocationDetailsVM;
            SyrenoAppLocation location = details.Location;

            MapLaunchOptions options = new MapLaunchOptions { Name = location.Name };
            Location mapLocation = new Location(location.Latitude, location.Longitude);

            // Will navigate to the point on the map using the default application
            try
            {
                // Exceptions from opening the map are caught and logged, because an exception
                // escaping this async void handler would not reach any caller.
                await Microsoft.Maui.ApplicationModel.Map.Default.OpenAsync(mapLocation, options);
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex);
            }
        }
    }

    // One card per amenity group: its type as the title and each name on a line.
    private object LoadAvailableAmenityTemplate() {
        var title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16, FontAutoScalingEnabled = false };
        title.SetBinding(Label.TextProperty, "AmenityType");

        var names = new VerticalStackLayout();
        names.SetBinding(BindableLayout.ItemsSourceProperty, "AmenitiesNames");
        // Each name reuses LoadNoAmenityTemplate, a label bound to the item itself ("."), so
        // AmenitiesNames entries show as their text.
        BindableLayout.SetItemTemplate(names, new DataTemplate(LoadNoAmenityTemplate));

        return new VerticalStackLayout { Margin = new Thickness(0, 5), Children = { title, names } };
    }

    private object LoadNoAmenityTemplate() {
        var name = new Label { FontSize = 12, FontAutoScalingEnabled = false };
        name.SetBinding(Label.TextProperty, ".");
        return name;
    }

    /// <summary>
    /// Registering gContent and gSingleLocationDetails in the view's name scope lets them be found
    /// by name, as they would be if declared in markup.
    /// </summary>
    private void InitializeComponent() {

        // Header band behind the details card
        var headerBackground = new Rectangle {
            HeightRequest = 60,
            BackgroundColor = GetColorResource("HeaderColor"),
            VerticalOptions = LayoutOptions.Start,
            StrokeThickness = 0
        };
        Grid.SetRow(headerBackground, 0);

        // Corporate logo, falls back to the store icon when no logo is set
        var corporateLogo = new Image {
            MaximumHeightRequest = 100,
            Margin = new Thickness(3),
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetColumn(corporateLogo, 0);
        corporateLogo.SetBinding(Image.SourceProperty, "Location.CorporateLogoFileNameUrl");

        var noLogoTrigger = new DataTrigger(typeof(Image)) {
            Binding = new Binding("Location.CorporateLogoFileNameUrl.Length"),
            Value = "0"
        };
        noLogoTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("store_icon.png") });
        corporateLogo.Triggers.Add(noLogoTrigger);

        // Store name and address
        var storeName = new Label {
            FontAttributes = FontAttributes.Bold,
            FontSize = 18,
            MaximumWidthRequest = 300,
            FontAutoScalingEnabled = false,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        storeName.SetBinding(Label.TextProperty, "StoreDetail.Name");

        var spacerLabel = new Label {
            Text = "",
            FontSize = 2,
            FontAutoScalingEnabled = false
        };

        var address1 = new Label {
            FontAttributes = FontAttributes.None,
            FontSize = 12,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontAutoScalingEnabled = false
        };
        address1.SetBinding(Label.TextProperty, "StoreDetail.Address1");

        var city = new Label {
            TextColor = Colors.Black,
            FontSize = 12,
            FontAutoScalingEnabled = false
        };
        city.SetBinding(Label.TextProperty, "StoreDetail.City");

        var state = new Label {
            TextColor = Colors.Black,
            FontSize = 12,
            FontAutoScalingEnabled = false
        };
        state.SetBinding(Label.TextProperty, "StoreDetail.State");

        var zipCode = new Label {
            TextColor = Colors.Black,
            FontSize = 12,
            FontAutoScalingEnabled = false
        };
        zipCode.SetBinding(Label.TextProperty, "StoreDetail.ZipCode");

        var cityStateZip = new HorizontalStackLayout {
            city,
            new Label { Text = ", ", FontSize = 12, FontAutoScalingEnabled = false },
            state,
            new Label { Text = " ", FontAutoScalingEnabled = false },
            zipCode
        };

        var storeInfo = new VerticalStackLayout {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            MaximumHeightRequest = 100,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetColumn(storeInfo, 1);
        storeInfo.Children.Add(storeName);
        storeInfo.Children.Add(spacerLabel);
        storeInfo.Children.Add(address1);
        storeInfo.Children.Add(cityStateZip);

        // Favorite and directions buttons
        var favoriteButton = new ImageButton {
            MaximumHeightRequest = 50,
            MaximumWidthRequest = 55,
            Margin = new Thickness(5),
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRow(favoriteButton, 0);
        favoriteButton.Clicked += LocationFavorite_Clicked;

        var favoriteActiveTrigger = new DataTrigger(typeof(ImageButton)) {
            Binding = new Binding("Location.IsFavorite"),
            Value = "True"
        };
        favoriteActiveTrigger.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("favorite_active") });
        favoriteButton.Triggers.Add(favoriteActiveTrigger);

        var favoriteInactiveTrigger = new DataTrigger(typeof(ImageButton)) {
            Binding = new Binding("Location.IsFavorite"),
            Value = "False"
        };
        favoriteInactiveTrigger.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("favorite_inactive") });
        favoriteButton.Triggers.Add(favoriteInactiveTrigger);

        var directionsButton = new ImageButton {
            Source = ImageSource.FromFile("getdirections_inactive.png"),
            MaximumHeightRequest = 50,
            MaximumWidthRequest = 55,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRow(directionsButton, 1);
        directionsButton.Clicked += NavigateToLocation_Clicked;

        var actionButtons = new Grid {
            Margin = new Thickness(0),
            Padding = new Thickness(10),
            MaximumHeightRequest = 100,
            RowDefinitions = {
                new RowDefinition(),
                new RowDefinition()
            },
            ColumnDefinitions = {
                new ColumnDefinition()
            }
        };
        Grid.SetColumn(actionButtons, 2);
        actionButtons.Children.Add(favoriteButton);
        actionButtons.Children.Add(directionsButton);

        gSingleLocationDetails = new Grid {
            BackgroundColor = Colors.White,
            RowDefinitions = {
                new RowDefinition()
            },
            ColumnDefinitions = {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };
        gSingleLocationDetails.StyleId = "gSingleLocationDetails";
        gSingleLocationDetails.Children.Add(corporateLogo);
        gSingleLocationDetails.Children.Add(storeInfo);
        gSingleLocationDetails.Children.Add(actionButtons);

        var detailsCard = new Border {
            BackgroundColor = Colors.White,
            Margin = new Thickness(8),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) },
            Content = gSingleLocationDetails
        };
        Grid.SetRow(detailsCard, 0);
        Grid.SetRowSpan(detailsCard, 2);

        var headerGrid = new Grid {
            RowDefinitions = {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Star }
            }
        };
        headerGrid.Children.Add(headerBackground);
        headerGrid.Children.Add(detailsCard);

        // Store details title with brand logo
        var storeDetailsTitle = new Label {
            Text = "Store Details",
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            FontAutoScalingEnabled = false
        };
        Grid.SetColumn(storeDetailsTitle, 0);

        var brandLogo = new Image {
            MaximumHeightRequest = 30,
            HeightRequest = 30,
            MaximumWidthRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(brandLogo, 1);
        brandLogo.SetBinding(Image.SourceProperty, "Location.BrandLogoFileNameUrl");

        var titleGrid = new Grid {
            Margin = new Thickness(5),
            HeightRequest = 30,
            RowDefinitions = {
                new RowDefinition()
            },
            ColumnDefinitions = {
                new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };
        titleGrid.Children.Add(storeDetailsTitle);
        titleGrid.Children.Add(brandLogo);

        // Phone button, hidden when no phone number is set, with secondary brand logo
        var phoneButton = new Button {
            BackgroundColor = GetColorResource("Secondary"),
            HorizontalOptions = LayoutOptions.Start,
            FontSize = 16,
            Margin = new Thickness(0),
            FontAutoScalingEnabled = false
        };
        phoneButton.SetBinding(Button.TextProperty, "StoreDetail.Phone1");
        phoneButton.Clicked += LocationPhone_Clicked;

        var noPhoneTrigger = new DataTrigger(typeof(Button)) {
            Binding = new Binding("StoreDetail.Phone1"),
            Value = ""
        };
        noPhoneTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
        phoneButton.Triggers.Add(noPhoneTrigger);

        var secondaryBrandLogo = new Image {
            MaximumHeightRequest = 30,
            HeightRequest = 30,
            MaximumWidthRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(secondaryBrandLogo, 1);
        secondaryBrandLogo.SetBinding(Image.SourceProperty, "StoreDetail.SecondaryBrandLogoFileName");

        var phoneGrid = new Grid {
            Margin = new Thickness(5)
        };
        phoneGrid.Children.Add(phoneButton);
        phoneGrid.Children.Add(secondaryBrandLogo);

        // Amenities
        var availableAmenities = new VerticalStackLayout();
        availableAmenities.SetBinding(BindableLayout.ItemsSourceProperty, "AvailableAmenities");
        BindableLayout.SetItemTemplate(availableAmenities, new DataTemplate(LoadAvailableAmenityTemplate));

        var noAmenities = new CollectionView {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            VerticalOptions = LayoutOptions.Fill,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 2 },
            ItemTemplate = new DataTemplate(LoadNoAmenityTemplate)
        };
        noAmenities.SetBinding(ItemsView.ItemsSourceProperty, "NoAmenities");

        var detailsStack = new StackLayout {
            Margin = new Thickness(10)
        };
        detailsStack.Children.Add(titleGrid);
        detailsStack.Children.Add(phoneGrid);
        detailsStack.Children.Add(availableAmenities);
        detailsStack.Children.Add(noAmenities);

        var detailsScroll = new FixedScrollview {
            Orientation = ScrollOrientation.Vertical,
            VerticalOptions = LayoutOptions.Fill,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Content = detailsStack
        };
        Grid.SetRow(detailsScroll, 2);

        var bodyGrid = new Grid {
            BackgroundColor = GetColorResource("PPGrayBackground"),
            RowDefinitions = {
                new RowDefinition { Height = new GridLength(2.8, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Star) }
            },
            ColumnDefinitions = {
                new ColumnDefinition()
            }
        };
        Grid.SetRow(bodyGrid, 0);
        bodyGrid.Children.Add(headerGrid);
        bodyGrid.Children.Add(detailsScroll);

        var bottomSpacer = new Rectangle {
            HeightRequest = 1,
            BackgroundColor = GetColorResource("SpacerColor")
        };
        Grid.SetRow(bottomSpacer, 1);

        gContent = new Grid {
            RowDefinitions = {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = new GridLength(1) }
            }
        };
        gContent.StyleId = "gContent";
        gContent.Children.Add(bodyGrid);
        gContent.Children.Add(bottomSpacer);

        var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("gContent", gContent);
        nameScope.RegisterName("gSingleLocationDetails", gSingleLocationDetails);

        Content = gContent;

    }

    /// <summary>
    /// Returns null when there is no current application, when the key is missing, or when the
    /// resource is not a Color.
    /// </summary>
    private static Color GetColorResource(string key) {

        if (Application.Current is not null && Application.Current.Resources.TryGetValue(key, out var value)) {

            return value as Color;

        }

        return null;

    }

}
