/*
 * Builds the locations screen in code and switches it between a map, a nearby-locations list and a
 * favourites list. The constructor attaches the view model and subscribes to tab messages and to
 * the "ShowDetailsTapped" channel. OnAppearing picks the starting tab and calls LoadMap, which
 * waits for LoadedData.userLocation, asks the view model for nearby locations, centres the map
 * and, two seconds later, re-zooms and redraws the pins on the main thread. UpdatePinLayout reads
 * one of the two lists, adds map pins and small frames in mapPinsGrid, and adds a current-location
 * marker. App.mapUnits holds the radius in kilometres that UpdateMapSpan and ShowLocationDetails
 * share.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Maps;
using Universal.Controls;
using Universal.Events;
using Universal.Models;
using Universal.Pages.ContentViews;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

[QueryProperty(nameof(DefaultTab), nameof(DefaultTab))]
public partial class Locations : ContentPage
{
	/// <summary>
	/// These fields stay null until InitializeComponent builds the controls, so nothing may touch
	/// them before it runs.
	/// </summary>
	private ImageButton btnLocationsBack;
	private Grid gContent;
	private RowDefinition grdTabRow;
	private RowDefinition grdFilterRow;
	private LocationHeaderContentView cvHeader;
	private Microsoft.Maui.Controls.Shapes.Rectangle rctDetails;
	private Grid grdFilterContents;
	private Entry filterText;
	private ImageButton btnClearFilter;
	private ImageButton btnSearchLocations;
	private Microsoft.Maui.Controls.Maps.Map map;
	private Grid mapPinsGrid;
	private LocationDetailsContentView cvLocationDetails;
	private RefreshView rvLists;
	private CollectionView cvLocationsList;
	private CollectionView cvFavoriteLocationsList;

	// The tab to open, a TabTypes.Locations name ("Map", "Favorites"); AppShell passes it when it returns here.
	public string DefaultTab { get; set; }

	/// <summary>
	/// Null when the current Shell is not an AppShell, which is why callers reach it through ?.
	/// </summary>
	private static AppShell _currentShell => Shell.Current as AppShell;

	public Locations(LocationsVM locationsVM)
	{
		// Must come first, because every line below uses fields that InitializeComponent creates.
		InitializeComponent();
		BindingContext = locationsVM;
		cvLocationDetails.LocationDetailsVM = new LocationDetailsVM(); // the pin's card, apart from the LocationDetails page's
		// The header gets the three tabs combined as one flags value.
		cvHeader.SetVM(new LocationHeaderContentVM(), Enums.TabTypes.Locations.Map | Enums.TabTypes.Locations.List | Enums.TabTypes.Locations.Favorites);
		// Both registrations are keyed by this page, and WeakReferenceMessenger holds the
		// recipient weakly.
		WeakReferenceMessenger.Default.Register<SelectedTabMessage<Enums.TabTypes.Locations>>(this, HandleSelectedTabMessage);
        WeakReferenceMessenger.Default.Register<string, string>(this, "ShowDetailsTapped", (_, val) =>
        {
			// A null message does nothing.
			if (val != null)
			{
                // The sender may be on another thread, so every UI change is queued onto the main
                // thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Stretches the header-coloured rectangle down from the filter row as a
                    // backdrop for the card. OnDisappearing and Back_Pressed set it back to one
                    // row.
                    if (Grid.GetRowSpan(rctDetails) == 1)
                    {
                        Grid.SetRowSpan(rctDetails, 4);
                    }
                    cvLocationDetails.IsEnabled = true;
                    cvLocationDetails.IsVisible = true;
                    if (val != "ShowDetailsTapped") // a message other than the name is the map's radius in km
                    {
                        try
                        {
                            // For example, "5" sets App.mapUnits to 5 and re-zooms to a 5 km
                            // radius around the current centre. A value that fails to parse is
                            // swallowed and leaves the map unchanged.
                            var radius = double.Parse(val);
                            App.mapUnits = radius;
                            UpdateMapSpan();
                        }
                        catch
                        {

                        }
                    }
                });
			}
        });

		var vm = (LocationsVM)BindingContext;
		var items = vm.Locations;

        if (DefaultTab == "Favorites")
        {
            VisualStateManager.GoToState(cvLocationsList, "Normal");
            VisualStateManager.GoToState(cvFavoriteLocationsList, "Favorited");
        }
        if (DefaultTab == "Search")
        {
            filterText.Text = "";
            cvLocationsList.IsVisible = true;
        }
        // With no locations loaded, the lists and filter switch to their empty visual states.
        if (items == null)
        {
            VisualStateManager.GoToState(cvLocationsList, "Normal");
            VisualStateManager.GoToState(cvFavoriteLocationsList, "NoFavorites");
            VisualStateManager.GoToState(grdFilterContents, "NoLocations");
        }
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // Each appearance clears the filter and points the search button at the current-location
        // load.
        filterText.Text = "";
        btnClearFilter.IsVisible = false;
        btnSearchLocations.Command = ((LocationsVM)BindingContext).LoadLocationsByCurrentLocationCommand;
        btnSearchLocations.CommandParameter = "LoadLocationsByCurrentLocationCommand";
        // The tab name is upper-cased for the header, then cleared, so a later appearance with no
        // query passes null.
        cvHeader.SetCurrentTab(DefaultTab?.ToUpperInvariant());
        DefaultTab = null;
        await LoadMap();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Returns the backdrop to one row and clears the view model's selection before the page
        // goes away.
        Grid.SetRowSpan(rctDetails, 1);
        ((LocationsVM)BindingContext).ClearSelectedCommand.Execute(null);
    }

    void Back_Pressed(object? sender, EventArgs e)
    {
        Grid.SetRowSpan(rctDetails, 1);
        // Posts an empty string on the "BackTapped" channel for whatever listens to it.
        WeakReferenceMessenger.Default.Send("", "BackTapped");
    }

    private void BtnClearFilter_Tapped(object? sender, EventArgs e)
    {
        var vm = BindingContext as LocationsVM;
        filterText.Text = "";
        // Assigns Locations to itself so that its setter runs again with the filter now empty.
        vm.Locations = vm.Locations;
    }

    private void UpdateMapSpan()
    {
        // Keeps the visible centre and only changes the radius, to App.mapUnits kilometres.
        map.MoveToRegion(MapSpan.FromCenterAndRadius(map.VisibleRegion.Center, Distance.FromKilometers(App.mapUnits)));
    }

    private async void BtnSearchLocations_Tapped(object? sender, EventArgs e)
    {
        // Null text skips the search. An empty string still runs it.
        if (filterText.Text != null)
        {
            var vm = BindingContext as LocationsVM;
            // The filter load is awaited first, so the re-zoom and the pin redraw see the new
            // list.
            await vm.LoadLocationsByFilterCommand.ExecuteAsync(filterText.Text);
            filterText.Unfocus();
            UpdateMapSpan();
            UpdatePinLayout();
        }
    }

    public async Task LoadMap()
    {
        // Polls every 100 ms through recursive awaits for as long as the user location stays null.
        if (LoadedData.userLocation is null)
        {
            await Task.Delay(100);
            await LoadMap();
        }
        else
        {
            var vm = BindingContext as LocationsVM;
            // Execute is not awaited, so the redraw two seconds later reads whatever list is bound
            // at that moment.
            vm.LoadLocationsByCurrentLocationCommand.Execute(null);
            var location = new Location(LoadedData.userLocation.Latitude, LoadedData.userLocation.Longitude);
            // This MapSpan constructor takes the latitude and longitude extents in degrees, not
            // kilometres.
            var mapSpan = new MapSpan(location, 1000, 1000);
            map.MoveToRegion(mapSpan);
            // The continuation runs off the UI thread, so both updates are posted back to the main
            // thread.
            await Task.Delay(2000).ContinueWith((t) =>
          {
              MainThread.InvokeOnMainThreadAsync(UpdateMapSpan);
              MainThread.InvokeOnMainThreadAsync(UpdatePinLayout);
          });
        }
    }

	public void UpdatePinLayout()
	{
		try
		{
			// Half-extents dLat and dLon, in degrees, come from the map centre. dLon is divided by
			// cos(latitude), so the longitude band widens away from the equator. The coefficients
			// then give pixels per degree of that band.
			var centerLat = (map.VisibleRegion.Center.Latitude);
			var centerLon = (map.VisibleRegion.Center.Longitude);

			/* Approx */
			var B1 = centerLat + 0.1 * Math.Sqrt(1000);
			var D = 1000 * Math.Sqrt(1000);

			var B2 = centerLon + 0.1 * Math.Sqrt(D * Math.Sqrt(166));
			var B = Math.Sqrt(B1 * centerLat + B2 * centerLon);

			var dLat = Math.Asin(B / D) * (180 / Math.PI);
			var dLon = Math.Asin(B / D) * (180 / Math.PI) / Math.Cos(centerLat * Math.PI / 180);

			var maxLat = centerLat + dLat;
			var minLat = centerLat - dLat;
			var maxLon = centerLon + dLon;
			var minLon = centerLon - dLon;

			var height = map.Height;
			var width = map.Width;

			var latCoefficient = height / (ConvertToDeg(minLat - maxLat));
			var lonCoefficient = width / (ConvertToDeg(minLon - maxLon));

			// Both layers are cleared first, so repeated redraws do not stack pins.
			map.Pins.Clear();
			mapPinsGrid.Clear();

			// Uses the favourites' source while rvLists is visible and the nearby list otherwise.
			// A null source throws here and ends in the catch, with the pins already cleared.
			var listOfPins = (IEnumerable<SyrenoAppLocation>)(rvLists.IsVisible ? cvFavoriteLocationsList.ItemsSource : cvLocationsList.ItemsSource);
			foreach (var pin in listOfPins)
			{
				var latitude = pin.Latitude;
				var longitude = pin.Longitude;
				if (LoadedData.userLocation is not null)
				{
					// A location is drawn only if both its latitude and longitude differ from the
					// centre by more than 0.001°. For example, with the centre at (39.000,
					// -94.700), a location at (39.0005, -90) is skipped.
					if (latitude > centerLat + .001 || latitude < centerLat - .001)
					{
						if (longitude < centerLon - .001 || longitude > centerLon + .001)
						{
							var pinLocation = new Location(latitude, longitude);
							// BindingContext carries the location so that OnMarkerClicked can read
							// it back from the pin.
							CustomMapPin MyMapPin = new CustomMapPin()
							{
								Location = pinLocation,
								Label = pin.Nickname,
								Address = pin.Address,
								Type = PinType.SearchResult,
								BindingContext = pin
							};
							MyMapPin.MarkerClicked += OnMarkerClicked;
							map.Pins.Add(MyMapPin);

							var pinBottom = map.Pins.Last().Location.Latitude;
							var pinLeft = map.Pins.Last().Location.Longitude;

							// A 2×2 navy dot. Its left margin comes from the latitude offset and
							// its top margin from the longitude offset, each scaled by its
							// coefficient.
							Frame MyMapPinEllipse = new()
							{
								Margin = new Thickness((ConvertToDeg(pinBottom - minLat)) * latCoefficient, (ConvertToDeg(pinLeft - minLon)) * lonCoefficient, 0, 0),
								HeightRequest = 2,
								WidthRequest = 2,
								BackgroundColor = Microsoft.Maui.Graphics.Colors.Navy,
								IsClippedToBounds = true,
								Padding = 0
							};

							mapPinsGrid.Children.Add(MyMapPinEllipse);
						}
					}
				}
			}

			// The current-location marker is an outline shape and a pin image stacked in a 64×64
			// frame.
			Grid grdCurrentLocationPin = new()
			{
				Margin = new Thickness(4),
				RowDefinitions =
				{
					new RowDefinition(GridLength.Star),
					new RowDefinition(GridLength.Star),
					new RowDefinition(new GridLength(1, GridUnitType.Star))
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Star)
				}
			};

			// PathGeometryConverter parses the path markup string into the outline geometry.
			Microsoft.Maui.Controls.Shapes.Path path = new()
			{
				StrokeThickness = 1,
				Stroke = Microsoft.Maui.Graphics.Colors.Orange,
				Fill = Microsoft.Maui.Graphics.Colors.Red,
				Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("F1 M 42.092 0.005 L 0.012 35.001 51.091 42.546 80.003 79.997 100.005 23.997 82.493 8.001 42.092 0.005 Z M 47.962 27.357 32.613 23.649 47.08 10.284 47.962 27.357 Z"),
			};
			Grid.SetRowSpan(path, 2);
			Grid.SetColumnSpan(path, 2);

			// Tapping the marker swaps lists, asking for favourites while rvLists is hidden and
			// for nearby locations while it shows.
			ImageButton cmdPinImage = new()
			{
				Source = ImageSource.FromFile("pin.png"),
				CornerRadius = 100,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				IsClippedToBounds = true,
				BorderWidth = 0,
				BorderColor = Microsoft.Maui.Graphics.Colors.Transparent,
				CommandParameter = !rvLists.IsVisible ? SearchFor.FavoriteList : SearchFor.LocationsList,
				Command = ((LocationsVM)BindingContext).SwapLocationListsCommand,
				Margin = 2
			};
			Grid.SetRowSpan(cmdPinImage, 2);

			// The margins are offset by 16 from the centre's computed position.
			Frame fraMyCurrentLocation = new()
			{
				Margin = new Thickness(((ConvertToDeg(map.VisibleRegion.Center.Latitude - minLat)) * latCoefficient) - 16, ((ConvertToDeg(map.VisibleRegion.Center.Longitude - minLon)) * lonCoefficient) - 16, 0, 0),
				Padding = 0,
				IsClippedToBounds = true,
				BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent,
				BorderColor = Microsoft.Maui.Graphics.Colors.Transparent,
				HeightRequest = 64,
				WidthRequest = 64,
				Content = grdCurrentLocationPin
			};

			grdCurrentLocationPin.Children.Add(path);
			grdCurrentLocationPin.Children.Add(cmdPinImage);

			mapPinsGrid.Children.Add(fraMyCurrentLocation);
		}
		catch
		{
			// Any failure ends the redraw with a console line. Pins removed before the failure
			// stay removed.
			Console.WriteLine("Error in updating map location!");
			return;
		}

	}

	/// <summary>
	/// The sender is the pin built in UpdatePinLayout. The card then zooms to a 1000 km radius
	/// around that location.
	/// </summary>
	private void OnMarkerClicked(object? sender, PinClickedEventArgs e)
	{
		cvLocationDetails.SetLocation((SyrenoAppLocation)((Pin)sender).BindingContext);
		ShowLocationDetails(1000);
	}
    
	/// <summary>
	/// A radius above 1 sets App.mapUnits and centres on the card's location. A radius of 1 or less
	/// keeps the current region.
	/// </summary>
	public async void ShowLocationDetails(double radius)
	{
        Grid.SetRowSpan(rctDetails, 4);
		ResetUiInteractions();

        if (radius > 1)
        {
            App.mapUnits = radius;
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Location(cvLocationDetails.LocationDetailsVM.Location.Latitude, cvLocationDetails.LocationDetailsVM.Location.Longitude), Distance.FromKilometers(radius)));
        }

		cvLocationDetails.IsEnabled = true;
		cvLocationDetails.IsVisible = true;
	}

	/// <summary>
	/// Acts only while the lists show. It hides the lists, the filter controls and the back button,
	/// and shrinks the back button to scale 0.
	/// </summary>
	public void ResetUiInteractions()
	{
		if (rvLists.IsVisible == true)
		{
			cvLocationsList.IsEnabled = false;
			cvLocationsList.IsVisible = false;
			rvLists.IsEnabled = false;
			rvLists.IsVisible = false;
			btnLocationsBack.IsVisible = false;
			btnClearFilter.IsVisible = false;
			btnSearchLocations.IsVisible = false;
			filterText.IsVisible = false;
			cvHeader.ResetUiInteractions();
			btnLocationsBack.Scale = 0;
		}
	}

	// Shows the tab's view: the map, the nearby stores or the favourites.
	private void HandleSelectedTabMessage(object recipient, SelectedTabMessage<Enums.TabTypes.Locations> message)
	{
		var tab = message.SelectedTab;

		// Only the list tabs ask the view model to swap its list source. Map keeps the current
		// one.
		if (tab != Enums.TabTypes.Locations.Map)
			((LocationsVM)BindingContext).SwapLocationListsCommand.Execute(tab == Enums.TabTypes.Locations.Favorites ? SearchFor.FavoriteList : SearchFor.LocationsList);

		map.IsVisible = tab == Enums.TabTypes.Locations.Map;
		// rvLists and the nearby list share one flag. The favourites list sits outside rvLists and
		// has its own flag.
		rvLists.IsEnabled = rvLists.IsVisible = cvLocationsList.IsVisible = tab == Enums.TabTypes.Locations.List;
		cvFavoriteLocationsList.IsVisible = tab == Enums.TabTypes.Locations.Favorites;
		cvLocationDetails.IsEnabled = cvLocationDetails.IsVisible = false;
		// Pins are redrawn only when the map is the shown tab.
		if (map.IsVisible)
			UpdatePinLayout();
	}

	/// <summary>
	/// The generated RefreshPageCommand is what rvLists binds to in InitializeComponent.
	/// </summary>
	[RelayCommand]
	private async Task RefreshPage()
	{
		await ((LocationsVM)BindingContext).LoadLocationsByFilterCommand.ExecuteAsync(filterText.Text);
		UpdatePinLayout();
	}

	private async void Location_Tapped(object sender, EventArgs e)
	{
		var vm = (LocationsVM)BindingContext;

		// Taps are ignored while the view model reports IsWorking.
		if (sender is BindableObject { BindingContext: SyrenoAppLocation location } && !vm.IsWorking)
		{
			await vm.NavigateAsync("LocationDetails", new Dictionary<string, object> { { "SyrenoAppLocation", location } });
		}
	}

	/// <summary>
	/// Lets tap gestures reuse the same navigation handler.
	/// </summary>
	private void Location_TappedGesture(object sender, TappedEventArgs e) => Location_Tapped(sender, e);

	// The heart of a store row: AppShell and LocationsVM keep the favourites on these messages.
	private void BtnToggleFavorite_Clicked(object sender, EventArgs e)
	{
		if (sender is not BindableObject { BindingContext: SyrenoAppLocation location })
			return;

		// A signed-out user gets the sign-in check, and no message is sent.
		if (_currentShell?.SignedIn != true)
		{
			_currentShell?.UserSignedInCheck("Favorite Location");
			return;
		}

		// Adding sends the whole location, while removing sends only its StoreId.
		if (location.IsFavorite)
			WeakReferenceMessenger.Default.Send(new RemoveLocationFromFavoriteLocationsMessage(location.StoreId));
		else
			WeakReferenceMessenger.Default.Send(new AddLocationToFavoriteLocationsMessage(location));
	}

	private void BtnRemoveFavorite_Clicked(object sender, EventArgs e)
	{
		if (sender is BindableObject { BindingContext: SyrenoAppLocation location })
			WeakReferenceMessenger.Default.Send(new RemoveLocationFromFavoriteLocationsMessage(location.StoreId));
	}

	/// <summary>
	/// Multiplies by 180/π, so π becomes 180.
	/// </summary>
	private static double ConvertToDeg(double radians) => radians * (180 / Math.PI);

	/// <summary>
	/// Builds the whole visual tree in code. grdMain has a 50-unit header row, a 50-unit filter row
	/// and a star row. The indicator, map, pin overlay, details card, refreshable list and
	/// favourites list all stack in that last row, and later children draw on top. gContent adds a
	/// 2-unit row for the spacer line.
	/// </summary>
	private void InitializeComponent()
	{
		Shell.SetNavBarHasShadow(this, false);
		Title = "Locations";

		Grid titleGrid = new()
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(4, GridUnitType.Star)),
				new ColumnDefinition(GridLength.Star)
			}
		};

		btnLocationsBack = new ImageButton
		{
			Source = ImageSource.FromFile("back_arrow_icon.png"),
			HorizontalOptions = LayoutOptions.Start,
			Padding = new Thickness(0, 5, 5, 5),
			IsVisible = false,
			MaximumHeightRequest = 50,
			MaximumWidthRequest = 50
		};
		btnLocationsBack.Pressed += Back_Pressed;
		titleGrid.Children.Add(btnLocationsBack);

		Label lblTitle = new()
		{
			Text = "Locations",
			FontSize = 20,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
			FontAttributes = FontAttributes.Bold,
			FontAutoScalingEnabled = false
		};
		lblTitle.SetDynamicResource(Label.TextColorProperty, "HeaderTextColor");
		Grid.SetColumn(lblTitle, 1);
		titleGrid.Children.Add(lblTitle);

		Shell.SetTitleView(this, titleGrid);
		Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false, IsEnabled = false });

		gContent = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Star),
				new RowDefinition(new GridLength(2))
			}
		};
		gContent.SetValue(VisualElement.BackgroundColorProperty, Application.Current!.Resources["PPGrayBackground"]);

		grdTabRow = new RowDefinition(new GridLength(50));
		grdFilterRow = new RowDefinition(new GridLength(50));
		Grid grdMain = new()
		{
			RowDefinitions =
			{
				grdTabRow,
				grdFilterRow,
				new RowDefinition(GridLength.Star)
			}
		};
		Grid.SetRow(grdMain, 0);

		cvHeader = new LocationHeaderContentView();
		Grid.SetRow(cvHeader, 0);
		grdMain.Children.Add(cvHeader);

		rctDetails = new Microsoft.Maui.Controls.Shapes.Rectangle
		{
			StrokeThickness = 0
		};
		rctDetails.SetValue(VisualElement.BackgroundColorProperty, Application.Current.Resources["HeaderColor"]);
		Grid.SetRow(rctDetails, 1);
		grdMain.Children.Add(rctDetails);

		grdFilterContents = new Grid
		{
			Margin = new Thickness(8, 5, 3, 0),
			HeightRequest = 40,
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(5, GridUnitType.Star)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)
			}
		};
		Grid.SetRow(grdFilterContents, 1);

		filterText = new Entry
		{
			FontSize = 14,
			HeightRequest = 40,
			Placeholder = "City, State, or Zip",
			ReturnType = ReturnType.Search,
			BackgroundColor = Colors.White,
			TextColor = Colors.Black,
			FontAutoScalingEnabled = false
		};
		filterText.SetBinding(Entry.ReturnCommandParameterProperty, new Binding(nameof(Entry.Text), source: filterText));
		filterText.Completed += BtnSearchLocations_Tapped;
		Grid.SetColumn(filterText, 0);

		Border brdFilter = new()
		{
			Margin = new Thickness(0),
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5, 5, 5, 5) },
			Content = filterText
		};
		Grid.SetColumn(brdFilter, 0);
		grdFilterContents.Children.Add(brdFilter);

		btnClearFilter = new ImageButton
		{
			Source = ImageSource.FromFile("cancel_inactive"),
			HeightRequest = 30,
			WidthRequest = 30,
			Margin = new Thickness(0, 0, 10, 0),
			HorizontalOptions = LayoutOptions.Center
		};
		btnClearFilter.Clicked += BtnClearFilter_Tapped;
		Grid.SetColumn(btnClearFilter, 1);
		grdFilterContents.Children.Add(btnClearFilter);

		btnSearchLocations = new ImageButton
		{
			Scale = 1,
			Source = ImageSource.FromFile("search_active"),
			HeightRequest = 50,
			WidthRequest = 50,
			HorizontalOptions = LayoutOptions.Center,
			Padding = new Thickness(5)
		};
		btnSearchLocations.Clicked += BtnSearchLocations_Tapped;
		btnSearchLocations.SetBinding(ImageButton.CommandParameterProperty, new Binding(nameof(Entry.Text), source: filterText));
		Grid.SetColumn(btnSearchLocations, 2);
		grdFilterContents.Children.Add(btnSearchLocations);

		grdMain.Children.Add(grdFilterContents);

		ActivityIndicator activityIndicator = new()
		{
			WidthRequest = 100,
			ZIndex = 5
		};
		activityIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(LocationsVM.IsWorking));
		activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(LocationsVM.IsWorking));
		activityIndicator.SetValue(ActivityIndicator.ColorProperty, Application.Current.Resources["PPDark"]);
		Grid.SetRow(activityIndicator, 2);
		grdMain.Children.Add(activityIndicator);

		map = new Microsoft.Maui.Controls.Maps.Map(new MapSpan(new Location(39, -94.7), 1000, 1000))
		{
			Margin = new Thickness(10, 0, 10, 10),
			IsEnabled = true
		};
		Grid.SetRow(map, 2);
		grdMain.Children.Add(map);

		// The stores' markers and the current-location pin, over the map while it shows (UpdatePinLayout draws them)
		mapPinsGrid = new Grid();
		mapPinsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(VisualElement.IsVisible), source: map));
		Grid.SetRow(mapPinsGrid, 2);
		grdMain.Children.Add(mapPinsGrid);

		cvLocationDetails = new LocationDetailsContentView
		{
			IsEnabled = false,
			IsVisible = false
		};
		Grid.SetRow(cvLocationDetails, 2);
		grdMain.Children.Add(cvLocationDetails);

		rvLists = new RefreshView
		{
			IsEnabled = false,
			IsVisible = false
		};
		rvLists.SetBinding(RefreshView.IsRefreshingProperty, nameof(LocationsVM.IsRefreshing));
		rvLists.SetBinding(RefreshView.CommandProperty, new Binding("RefreshPageCommand", source: this));
		Grid.SetRow(rvLists, 2);

		cvLocationsList = new CollectionView
		{
			IsVisible = false,
			EmptyView = "Loading Locations...",
			ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 8 },
			ItemTemplate = CreateLocationItemTemplate()
		};
		cvLocationsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(LocationsVM.Locations));

		Grid grdLocationsList = new();
		grdLocationsList.Children.Add(cvLocationsList);
		rvLists.Content = grdLocationsList;
		grdMain.Children.Add(rvLists);

		cvFavoriteLocationsList = new CollectionView
		{
			IsVisible = false,
			EmptyView = "Loading Locations...",
			ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 8 },
			ItemTemplate = CreateFavoriteLocationTemplate()
		};
		cvFavoriteLocationsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(LocationsVM.FavoriteLocations));
		Grid.SetRow(cvFavoriteLocationsList, 2);
		grdMain.Children.Add(cvFavoriteLocationsList);

		gContent.Children.Add(grdMain);

		Microsoft.Maui.Controls.Shapes.Rectangle rctSpacer = new()
		{
			HeightRequest = 1
		};
		rctSpacer.SetValue(VisualElement.BackgroundColorProperty, Application.Current.Resources["SpacerColor"]);
		Grid.SetRow(rctSpacer, 1);
		gContent.Children.Add(rctSpacer);

		Content = gContent;
	}

}
