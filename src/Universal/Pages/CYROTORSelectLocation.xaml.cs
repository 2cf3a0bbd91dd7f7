/*
 * Lets the user pick a store from a paged, filterable list that is shown both through bindings and
 * as map pins. Confirming a pick saves the store id, name and account id as device specs. On the
 * first-run path it then updates the customer's age-verification record and opens the offers page;
 * otherwise it pops back. Data reaches LocationsVM.Locations through DataLoader or the view
 * model's paging call, and each refresh redraws the pins and re-centres the map from that
 * collection. The current page number and active filter live in fields, so filter taps and
 * load-more requests build on one another.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Maps;
using Mopups.Services;
using System;
using System.Data;
using System.IO;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using Location = Microsoft.Maui.Devices.Sensors.Location;
namespace Universal.Pages;

public partial class CYROTORSelectLocation : ContentPage
{
	private bool _IsLoaded;
	/// <summary>
	/// Set at construction: true sends a confirmed pick through the age-verification update and on
	/// to the offers page, while false just pops back.
	/// </summary>
	private bool Initial;
	/// <summary>
	/// Set when the popup opens and read by HandleStoreSelected on CONFIRM, so the confirm always
	/// acts on the last pin tapped.
	/// </summary>
	private SyrenoAppLocation ChosenLocation;
	/// <summary>
	/// Static so that the static CenterOfMap and RadiusOfMap can read the locations; each new page
	/// instance replaces it.
	/// </summary>
	public static LocationsRJRVM LocationsVM { get; private set; } = default!;
	public static AgeVerifyVM AgeVerifyVM { get; private set; } = default!;
	/// <summary>
	/// Null when the current shell is not an AppShell.
	/// </summary>
	private AppShell _currentShell
	{
		get { return Shell.Current as AppShell; }
	}
    /// <summary>
    /// LoadMoreLocations pre-increments this before each request, so a value of 0 makes the next
    /// request page 1.
    /// </summary>
    private int page = 1;
    /// <summary>
    /// Empty means no filter; a tapped button's parameter is compared with it to decide whether the
    /// list restarts.
    /// </summary>
    private string activeFilter = "";

    public CYROTORSelectLocation(LocationsRJRVM vm, AgeVerifyVM avVM, bool initial)
	{
		InitializeComponent();

		LocationsVM = vm;
		BindingContext = vm;
		AgeVerifyVM = avVM;
		Initial = initial;
		// The returned task is not awaited, so the constructor finishes and the page can appear
		// before the first locations arrive.
		LoadData();
		// Other code can ask this page to reset and redraw by sending RefreshLoadedLocations;
		// LoadData and the empty-filter path reach the same handler.
		WeakReferenceMessenger.Default.Register<RefreshLoadedLocations>(this, HandleRefreshLoadedLocations);
	}

	private async Task LoadData() {
        // Fetches only when no locations are cached yet, so the cached list is reused when the
        // page is opened again.
        if (LoadedData.locationsCYROTOR == null)
        {
            Location location = new Location();
            // With no known user position, 0,0 is both sent and stored, so later paging calls send
            // the same coordinates.
            if (LoadedData.userLocation == null)
            {
                location.Latitude = 0;
                location.Longitude = 0;
                LoadedData.userLocation = location;
            }
            else {
                location = LoadedData.userLocation;
            }
            // Asks for page 1 near these coordinates, then resets the view model and draws the
            // pins through the refresh handler.
            await DataLoader.LoadLocationsCYROTOR(location.Latitude.ToString(), location.Longitude.ToString(), 1);
            HandleRefreshLoadedLocations(this, null);
        }
    }

	public void ClearEntry(object sender, EventArgs e)
	{
		entryField_Locations.Text = "";
	}

    /// <summary>
    /// The tapped ImageButton's CommandParameter is the filter. An empty filter restores the
    /// unfiltered list by message. A new filter empties the list and restarts paging. Tapping the
    /// same filter again fetches its next page. A toast is shown instead if the sender is not an
    /// ImageButton or a load is already running.
    /// </summary>
    public async void LoadFilterLocations(object sender, EventArgs e)
    {
        String filter = "";
        page = 1;
        ImageButton? imageButton = sender as ImageButton;
        if (imageButton != null && !LocationsVM.IsWorking)
        {
            if (imageButton.CommandParameter == null)
            {
                filter = "";
            }
            else
            {
                filter = imageButton.CommandParameter.ToString();
            }

            if (String.IsNullOrEmpty(filter))
            {
                WeakReferenceMessenger.Default.Send<RefreshLoadedLocations>(new RefreshLoadedLocations());
                activeFilter = "";
                page = 1;
                return;
            }
            else
            {
                if (activeFilter != filter) {
                    activeFilter = filter;
                    LocationsVM.Locations.Clear();
                    // Zero because LoadMoreLocations increments before requesting, so the first
                    // filtered request is page 1.
                    page = 0;
                    entryField_Locations.IsEnabled = false;
                    entryField_Locations.IsEnabled = true;
                }
            }
            try
            {
                await LoadMoreLocations();
            }
            catch (Exception exception)
            {
                // On a failed filtered load, the message brings back the unfiltered list and its
                // pins.
                WeakReferenceMessenger.Default.Send<RefreshLoadedLocations>(new RefreshLoadedLocations());
                StaticUtilities.DebugMessage(exception.Message);
            }
        }
        else {
            Toast.Make("An unexpected error occurred loading locations", duration: ToastDuration.Short, textSize: 14.0).Show(default(CancellationToken));
        }
    }

    /// <summary>
    /// The signature fits the messenger; the message itself is not read, which is why LoadData can
    /// pass null.
    /// </summary>
    private void HandleRefreshLoadedLocations(object? recipient, RefreshLoadedLocations message)
	{
		LocationsVM.ResetLocations();
		AddGoogleMaps();
	}

	/// <summary>
	/// Rebuilds every pin from Locations and moves the map to fit them. With an empty or null list
	/// it returns after clearing, leaving the map where it was.
	/// </summary>
	private void AddGoogleMaps()
    {
		map.Pins.Clear();
		if (LocationsVM.Locations == null || LocationsVM.Locations.Count() < 1)
		{
			return;
		}

		try
		{
			foreach (var loc in LocationsVM.Locations)
			{
				Pin pin = new Pin()
				{
					Location = new Location(loc.Latitude, loc.Longitude),
					Label = loc.Name,
				};

				// On iOS a marker tap opens the popup directly, while every platform also opens it
				// from the info window. Each lambda captures its own loc, because a foreach
				// variable is new on each pass.
				pin.MarkerClicked += (s, args) =>
				{
					if (DeviceInfo.Platform == DevicePlatform.iOS) {
						AddLocationSelectionPopup(s, args, loc);
					}
					return;
				};

				pin.InfoWindowClicked += (s, args) => {
					AddLocationSelectionPopup(s, args, loc);
					return;
                };
				 
				map.Pins.Add(pin);
			}
		}
		catch (Exception exception)
        {
			StaticUtilities.DebugMessage(exception.Message);
		}
		// The centre and the radius are both derived from the same Locations collection.
		Location center = CenterOfMap();
		Distance radius = RadiusOfMap();
		MapSpan span = MapSpan.FromCenterAndRadius(center, radius);
		map.MoveToRegion(span);
	}


	/// <summary>
	/// CONFIRM runs HandleStoreSelected and CANCEL runs the three-parameter HandleCancel, which has
	/// an empty body. The popup shows the location card built by BuildLocationControl.
	/// </summary>
	private void AddLocationSelectionPopup(object sender, PinClickedEventArgs e, SyrenoAppLocation location) {
        ButtonBehavior[] buttons = new ButtonBehavior[]
        {
            new ButtonBehavior(
                "CONFIRM",
                HandleStoreSelected,
                StaticUtilities.AgeVerifySubmitColor,
                Microsoft.Maui.Graphics.Colors.White
            ),
            new ButtonBehavior(
                "CANCEL",
                HandleCancel,
                StaticUtilities.AgeVerifyCancelColor,
                Microsoft.Maui.Graphics.Colors.White
            )
        };

        ModalModel confirmModel = new ModalModel("SELECT STORE", "Do you want to select this location for your tobacco purchases?", buttons, Color.FromArgb("#404040"), Colors.White, Colors.White, Colors.Black, width: 300);
        confirmModel.CornerRadius = 35;
        confirmModel.MessageFontSize = 15;
        confirmModel.ButtonsPerLine = 1;
        confirmModel.Width = 300;
        confirmModel.AdditionalDetail = BuildLocationControl(location);
		// Stored before the popup is pushed, so CONFIRM reads this location.
		ChosenLocation = location;
        try
        {
            MopupService.Instance.PushAsync(new UniPopup(confirmModel));
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Saves the chosen store. On the initial path it looks up the store's account, finds the
    /// customer's age-verification row by card, customer id and name, and writes it back with the
    /// store's rbds code and account. It then navigates to the offers page.
    /// </summary>
    public async void HandleStoreSelected(object sender, EventArgs e, Boolean verified = false)
    {
        int storeId = ChosenLocation.StoreId;
        String storeName = ChosenLocation.Name;

        // The three specs are written before any network call, so the selection is kept even if
        // the later lookup fails.
        App.DeviceSpecRepo.UpSertDeviceSpec("CYROTORSelectedStoreID", storeId.ToString());
        App.DeviceSpecRepo.UpSertDeviceSpec("CYROTORSelectedStoreName", storeName);
        App.DeviceSpecRepo.UpSertDeviceSpec("CYROTORSelectedAccountID", ChosenLocation.AccountId.ToString());

        if (Initial)
        {
            int accountId = ChosenLocation.AccountId;
            DataTable? dtAccount = await SharedClient.SelectAccountIDByAccountID(accountId.ToString());
            if (dtAccount != null && dtAccount.Rows.Count > 0)
            {
                // Only the first matching account row is used.
                String rbdsCode = dtAccount.Rows[0]["cyrotor_rbds_code"].ToString();
                CardMemberUser cardMemberUser = _currentShell.CardMemberUser;
                // An id of 0 plus the card, customer ids and names form the lookup model. The
                // matching row's id is copied back below, so the update targets that record.
                CyrotorAgeVerificationCust custModel = new CyrotorAgeVerificationCust();
                custModel.cyrotor_age_verification_cust_id = 0;
                custModel.card_id = Convert.ToInt32(cardMemberUser.CardID);
                custModel.cust_id = Convert.ToInt32(cardMemberUser.CustID);
                custModel.first_name = cardMemberUser.FirstName;
                custModel.last_name = cardMemberUser.LastName;

                DataTable dtCustomer = await SharedClient.SelectCyrotorAgeVerificationCustByModel(custModel);
                if (dtCustomer != null && dtCustomer.Rows.Count > 0)
                {
                    String ageCustId = dtCustomer.Rows[0]["cyrotor_age_verification_cust_id"].ToString();
                    custModel.cyrotor_age_verification_cust_id = Convert.ToInt32(ageCustId);
                    custModel.card_num = cardMemberUser.CardNumber;
                    custModel.lex_id = dtCustomer.Rows[0]["lex_id"].ToString();
                    custModel.age_verification_status = 1;
                    custModel.address = dtCustomer.Rows[0]["address"].ToString();
                    custModel.city = dtCustomer.Rows[0]["city"].ToString();
                    custModel.state = dtCustomer.Rows[0]["state"].ToString();
                    custModel.zip = dtCustomer.Rows[0]["zip"].ToString();
                    custModel.email_addr = dtCustomer.Rows[0]["email_addr"].ToString();

                    // Parsed with the current culture and rewritten as yyyy-MM-dd; for example, a
                    // value parsed as 5 March 1990 is sent as "1990-03-05".
                    DateTime birthDt = DateTime.Parse(dtCustomer.Rows[0]["birth_date"].ToString());
                    String birthDate = birthDt.ToString("yyyy-MM-dd");

                    custModel.birth_date = birthDate;
                    custModel.phone = dtCustomer.Rows[0]["phone"].ToString();
                    custModel.rbds_code = rbdsCode;
                    custModel.account_id = accountId;
                    custModel.insert_user = "MobileApp";
                    custModel.last_modified_user = "MobileApp";
                    await SharedClient.UpdateCyrotorAgeVerificationCustByModel(custModel);
                    
                    // iOS clears the whole stack while other platforms pop only this page; in both
                    // cases the offers page is pushed on top.
                    if (DeviceInfo.Platform == DevicePlatform.iOS) {
						_currentShell.ClearNavigationStack();
                    } else {
						_currentShell.Navigation.PopAsync();
					}
                    Shell.Current.Navigation.PushAsync(new CYROTOROffers(AgeVerifyVM), true);
				} else {
                    StaticUtilities.DebugMessage("Could not CYROTOR update account ID");
                }
            }
            else {
                StaticUtilities.DebugMessage("Selected account does not exist in database.");
            }
        }
        else {
            // Outside the initial flow, confirming simply returns to the previous page.
            _currentShell.Navigation.PopAsync();
        }
    }

    public void HandleCancel(object sender, EventArgs e, Boolean verified = false)
    {
        
    }

	/// <summary>
	/// Builds the popup's location card: a 1:3 star grid, so the logo column takes a quarter of the
	/// width and the name and address take the rest.
	/// </summary>
	private VisualElement BuildLocationControl(SyrenoAppLocation location)
    {
        Grid grid = new Grid()
        {
            HorizontalOptions = LayoutOptions.Fill,
            Padding = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },
                new ColumnDefinition
                {
                    Width = new GridLength (3, GridUnitType.Star),
                }
            }
        };

        ImageSource source = null;

        // A non-empty byte array becomes the logo, and the fallback image is used otherwise. The
        // lambda creates a fresh MemoryStream each time the source is read.
        if (location.CorporateLogoFileName.Length > 0)
        {
            byte[] logoBytes = location.CorporateLogoFileName;
            source = ImageSource.FromStream(() => new MemoryStream(logoBytes));
        }

        Image logo = new Image()
        {
            Source = source ?? "fuel.png",
            MaximumHeightRequest = 90,
            HeightRequest = 50,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.Center,
        };

        grid.Add(logo);
        grid.SetColumn(logo, 0);

        VerticalStackLayout addressInfo = new VerticalStackLayout()
        {
            Margin = 0,
            Padding = 0,
            MaximumHeightRequest = 100,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
        };

        Label name = new Label()
        {
            Text = location.Name,
            FontAttributes = FontAttributes.Bold,
            FontSize = 18,
            FontAutoScalingEnabled = false,
        };

        // An empty 2-point label adds a small gap between the name and the address lines.
        Label spacer = new Label()
        {
            Text = "",
            FontSize = 2,
            FontAutoScalingEnabled = false
        };

        Label address = new Label()
        {
            Text = location.Address1,
            FontAttributes = FontAttributes.None,
            FontSize = 12,
            FontAutoScalingEnabled = false
        };

        Label city = new Label()
        {
            Text = $"{location.City}, {location.State} {location.ZipCode}",
            TextColor = Colors.Black,
            FontSize = 12,
            FontAutoScalingEnabled = false
        };

        addressInfo.Add(name);
        addressInfo.Add(spacer);
        addressInfo.Add(address);
        addressInfo.Add(city);

        grid.Add(addressInfo);
        grid.SetColumn(addressInfo, 1);

        return grid;
    }

    /// <summary>
    /// Averages the coordinates of the locations that IsZeroOrNaN does not flag. For example, with
    /// (40,-80), (42,-82) and (0,0), one location is skipped, the divider is 2 and the centre is
    /// (41,-81). It returns 0,0 when every location is skipped or an error occurs.
    /// </summary>
    private static Microsoft.Maui.Devices.Sensors.Location CenterOfMap()
    {
        try {
            Double latitudeTotal = 0;
            Double longitudeTotal = 0;
            int count = 0;
            foreach (SyrenoAppLocation location in LocationsVM.Locations)
            {
                if (location.Latitude.IsZeroOrNaN() || location.Longitude.IsZeroOrNaN())
                {
                    count = count + 1;
                }
                else
                {
                    latitudeTotal = latitudeTotal + location.Latitude;
                    longitudeTotal = longitudeTotal + location.Longitude;
                }
            }
            int divider = LocationsVM.Locations.Count - count;
            if (divider == 0)
            {
                return new Location(0, 0);
            }
            return new Location(latitudeTotal / divider, longitudeTotal / divider);
        } catch (Exception e) {
            StaticUtilities.DebugMessage(e.Message);
            return new Location(0, 0);
        }
    }

    /// <summary>
    /// Uses the distance between the (min latitude, min longitude) and (max latitude, max
    /// longitude) corners as the map radius. A zero minimum, as the 0,0 placeholder gives, yields
    /// 40.2 miles. An empty list makes Min throw, which is caught and gives the same 40.2 miles.
    /// </summary>
    private static Distance RadiusOfMap()
    {
        try
        {
            List<Double> latitudes = new List<Double>();
            List<Double> longitudes = new List<Double>();
            foreach (SyrenoAppLocation location in LocationsVM.Locations)
            {
                latitudes.Add(location.Latitude);
                longitudes.Add(location.Longitude);
            }

            Location upperLeft = new Location(latitudes.Min(), longitudes.Min());
            Location lowerRight = new Location(latitudes.Max(), longitudes.Max());
            if (upperLeft.Latitude == 0 || upperLeft.Longitude == 0)
            {
                return Distance.FromMiles(40.2);
            }

            Distance distance = Distance.BetweenPositions(upperLeft, lowerRight);

            // Keeps a single pin or a tight cluster from zooming too far; for example, a 0.3-mile
            // spread is shown as a 1-mile radius.
            if (distance.Miles < Distance.FromMiles(0.5).Miles)
            {
                distance = Distance.FromMiles(1);
            }
            return distance;
        }
        catch (Exception e)
        {
            StaticUtilities.DebugMessage(e.Message);
            return Distance.FromMiles(40.2);
        }
    }

    /// <summary>
    /// Button handler for the load-more control; it forwards to the private overload.
    /// </summary>
    public async void LoadMoreLocations(object sender, EventArgs e)
    {
        await LoadMoreLocations();
    }

    private async Task LoadMoreLocations()
    {
		if (LoadedData.userLocation != null)
		{
			String latitude = LoadedData.userLocation.Latitude.ToString();
			String longitude = LoadedData.userLocation.Longitude.ToString();
			// The page field advances before the request, so repeated calls walk through the pages
			// under the active filter. The pins are then redrawn from the whole accumulated list.
			await LocationsVM.InvokeAsyncTask(LocationsVM.LoadAnotherPage(activeFilter, latitude, longitude, ++page));

			AddGoogleMaps();
		}
		else {
			await Toast.Make("Unable to determine location.", duration: ToastDuration.Short, textSize: 14.0).Show(default(CancellationToken));
		}
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Clears the busy flag on each arrival, so tap and filter handlers are accepted again,
        // then reloads the view model and redraws the pins.
        LocationsVM.IsWorking = false;
        await LocationsVM.LoadData();
		AddGoogleMaps(); 
    }

    /// <summary>
    /// The hardware back button goes to the //Home route instead of popping, and returning true
    /// marks the press as handled.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        Shell.Current.GoToAsync("//Home");
        return true;
    }

    /// <summary>
    /// The sender's BindingContext is the tapped location, and it is passed to the LocationDetails
    /// route under the key "SyrenoAppLocation". Taps are ignored while a load is running.
    /// </summary>
    private async void Location_Tapped(object sender, EventArgs e, Boolean verified = false)
    {
        BindableObject? bindable = sender as BindableObject;
        if (bindable != null && !LocationsVM.IsWorking)
        {
            SyrenoAppLocation location = (SyrenoAppLocation)bindable.BindingContext;
			await LocationsVM.NavigateAsync("LocationDetails", new Dictionary<String, object?> {
                { "SyrenoAppLocation", location }
            });
        }
    }

    /// <summary>
    /// This two-parameter overload pops this page; the popup's CANCEL button is bound to the
    /// three-parameter overload instead.
    /// </summary>
    public void HandleCancel(object sender, EventArgs e) {
		_currentShell.Navigation.PopAsync(); 
    }
}
