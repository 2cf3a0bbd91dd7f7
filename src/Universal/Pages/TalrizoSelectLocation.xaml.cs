/*
 * Lets the user pick a store from a filterable, paged list shown both as a list and as map pins.
 * The constructor binds the view model, starts an initial fetch and subscribes to
 * RefreshLoadedLocations messages; each message resets the view model's locations and redraws
 * every pin. Filter buttons and load-more requests share the page and activeFilter fields to
 * decide which page of which filter to ask for next. Tapping a pin stores the location in
 * ChosenLocation and opens a confirmation popup. Its CONFIRM button reads ChosenLocation to save
 * the choice, report it and then navigate.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Converters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using Mopups.Pages;
using Mopups.Services;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using System.Linq;
using Universal.Events;
using Universal.Utilities;
using Universal.Models;
using Universal.ViewModels;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Core.Extensions;
using Universal.WebClients;
using System.Data;

namespace Universal.Pages;

public partial class TalrizoSelectLocation : ContentPage
{
    /// <summary>
    /// Its Locations collection feeds both the list and the map pins, and its IsWorking flag makes
    /// the filter and tap handlers ignore input while it is set.
    /// </summary>
    readonly LocationsTalrizoVM LocationsVM;
    readonly AgeVerifyVM AgeVerifyVM;
    bool _IsLoaded;
    /// <summary>
    /// When true, confirming a store also updates the customer's EAIV record and moves on to
    /// AgeRestrictedTalrizo; when false, confirming only pops this page.
    /// </summary>
    bool Initial;
    /// <summary>
    /// Written by AddLocationSelectionPopup just before the popup opens and read by
    /// HandleStoreSelected, so CONFIRM always acts on the most recently tapped pin.
    /// </summary>
    SyrenoAppLocation ChosenLocation;

    /// <summary>
    /// Evaluates to null when the current shell is not an AppShell.
    /// </summary>
    AppShell _currentShell => Shell.Current as AppShell;



    public TalrizoSelectLocation(LocationsTalrizoVM vm, AgeVerifyVM avVM, bool initial)
	{
		InitializeComponent();
        LocationsVM = vm;
        BindingContext = LocationsVM;
        AgeVerifyVM = avVM;
        Initial = initial;
        // Not awaited, so the constructor returns while the fetch is still running; the pins are
        // drawn once it finishes.
        LoadData();
        // Any RefreshLoadedLocations message sent anywhere, including the ones this page sends
        // itself, triggers a reset and a redraw here.
        WeakReferenceMessenger.Default.Register<RefreshLoadedLocations>(this, HandleRefreshLoadedLocations);
    }

    private async Task LoadData()
    {
        // Fetches only when the shared cache is null or empty; otherwise the cached locations are
        // used as they are.
        if (LoadedData.locationsTalrizo == null || LoadedData.locationsTalrizo.Count == 0)
        {
            Location loc = new Location();
            // With no known user location, a 0,0 location is stored back into LoadedData, so later
            // LoadMoreLocations calls find a non-null location and do not show the error toast.
            if (LoadedData.userLocation == null)
            {
                loc.Latitude = 0;
                loc.Longitude = 0;
                LoadedData.userLocation = loc;
            }
            else
            {
                loc = LoadedData.userLocation;
            }

            await DataLoader.LoadLocationsTalrizo(loc.Latitude.ToString(), loc.Longitude.ToString(), 1);
            // Called directly with a null message instead of sending one, so only this page
            // refreshes.
            HandleRefreshLoadedLocations(this, null);
        }
    }


    public void ClearEntry(object sender, EventArgs e)
    {
        entryField_Locations.Text = "";
    }

    /// <summary>
    /// Holds the last page number requested. LoadMoreLocations pre-increments it, so the first
    /// load-more with no filter asks for page 2, page 1 having come from LoadData.
    /// </summary>
    int page = 1;
    /// <summary>
    /// An empty string means the list is unfiltered.
    /// </summary>
    string activeFilter = "";
    public async void LoadFilterLocations(object sender, EventArgs e)
    {
        string filter = "";
        // Reset on every tap. For example, tapping filter A first sets page to 0 below and
        // requests page 1. Tapping A again skips that branch and requests page 2, as does each
        // later tap of A.
        page = 1;

        ImageButton img = sender as ImageButton;

        if (img != null && !LocationsVM.IsWorking)
        {
            if (img.CommandParameter == null)
                filter = "";
            else
                filter = img.CommandParameter.ToString();

            // A button with no parameter clears the filter through the refresh message, which
            // restores the unfiltered locations and pins.
            if (string.IsNullOrEmpty(filter))
            {
                WeakReferenceMessenger.Default.Send(new RefreshLoadedLocations());
                activeFilter = "";
                page = 1;
                return;
            }


            // A different filter empties the list and sets page to 0, so the ++page in
            // LoadMoreLocations requests page 1 of the new filter.
            if (activeFilter != filter)
            {
                activeFilter = filter;
                LocationsVM.Locations.Clear();
                page = 0;
                entryField_Locations.IsEnabled = false;
                entryField_Locations.IsEnabled = true;
            }

            try
            {

                await LoadMoreLocations();
            }
            catch (Exception ex)
            {
                // On failure the unfiltered list is restored through the refresh message.
                WeakReferenceMessenger.Default.Send(new RefreshLoadedLocations());
                StaticUtilities.DebugMessage(ex.Message);
            }

        }
        else
        {
            // Shown when the sender is not an ImageButton or the view model is busy.
            Toast.Make("An unexpected error occurred loading locations", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
        }
    }



    private void HandleRefreshLoadedLocations(object recipient, RefreshLoadedLocations message)
    {
        LocationsVM.ResetLocations();
        AddGoogleMaps();
    }

    private void AddGoogleMaps()
    {
        // Pins are cleared first so a redraw replaces them rather than adding duplicates; an empty
        // list leaves the map without pins and the camera where it was.
        map.Pins.Clear();

        if (LocationsVM.Locations == null || !LocationsVM.Locations.Any())
        {
            return;
        }
        try
        {
            foreach (SyrenoAppLocation loc in LocationsVM.Locations)
            {
                Pin pin = new Pin
                {
                    Location = new Location(loc.Latitude, loc.Longitude),
                    Label = loc.Name,
                };

                // On iOS tapping the marker itself opens the popup; on every platform tapping the
                // info window opens it. Each lambda captures its own loc, because C# gives each
                // foreach iteration a fresh variable.
                pin.MarkerClicked += (s, args) =>
                {
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        AddLocationSelectionPopup(s, args, loc);
                    }
                };
                pin.InfoWindowClicked += (s, args) =>
                {
                    AddLocationSelectionPopup(s, args, loc);
                };


                map.Pins.Add(pin);
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }

        // The view is centred on the average of the valid coordinates, and the radius is the span
        // of all locations, computed by the two helpers below.
        Location center = CenterOfMap();
        Distance radius = RadiusOfMap();
        MapSpan mapSpan = MapSpan.FromCenterAndRadius(center, radius);

        map.MoveToRegion(mapSpan);
    }

    private void AddLocationSelectionPopup(object sender, PinClickedEventArgs e, SyrenoAppLocation location)
    {

        // CONFIRM calls HandleStoreSelected; CANCEL calls the three-parameter HandleCancel, which
        // does nothing.
        ButtonBehavior[] btns = new ButtonBehavior[] {
                new ButtonBehavior("CONFIRM", HandleStoreSelected, StaticUtilities.AgeVerifySubmitColor, Colors.White),
                new ButtonBehavior("CANCEL", HandleCancel, StaticUtilities.AgeVerifyCancelColor, Colors.White)
        };
        ModalModel md = new ModalModel("SELECT STORE",
            "Do you want to select this location for your tobacco purchases?",
            btns,
            Color.FromArgb("#404040"),
            Colors.White,
            Colors.White,
            Colors.Black,
            300,
            0);
        md.CornerRadius = 35;
        md.MessageFontSize = 15;
        md.ButtonsPerLine = 1;
        md.Width = 300;

        md.AdditionalDetail = BuildLocationControl(location);
        ChosenLocation = location;
        try
        {
            // PushAsync is not awaited, so the catch only sees exceptions thrown before its first
            // await.
            MopupService.Instance.PushAsync(new UniPopup(md));
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    public async void HandleStoreSelected(object sender, EventArgs e, bool verified = false)
    {
        int SelectedStoreID = ChosenLocation.StoreId;
        string SelectedStoreName = ChosenLocation.Name;
        string SelectedRDC = ChosenLocation.RdcId;

        // Persists the chosen store under four device-spec keys, storing the numeric IDs as
        // strings.
        App.DeviceSpecRepo.UpSertDeviceSpec("TalrizoSelectedStoreID", SelectedStoreID.ToString());
        App.DeviceSpecRepo.UpSertDeviceSpec("TalrizoSelectedStoreName", SelectedStoreName);
        App.DeviceSpecRepo.UpSertDeviceSpec("TalrizoSelectedAccountID", ChosenLocation.AccountId.ToString());
        App.DeviceSpecRepo.UpSertDeviceSpec("TalrizoSelectedRDC", SelectedRDC);

        string DeviceId;
        App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out DeviceId);

        DigitalDataReportingInfo DigitalDataInfo = new DigitalDataReportingInfo()
        {
            SessionId = DeviceId,
            Event = "EAIV VERIFIED",
            rdcId = "1",
            odaId = StaticUtilities.StaticAccountIdString,
            crmAccountId = StaticUtilities.StaticAccountIdString,
            PatronPointsLoyaltyId = "",
            UserLoyaltyId = "",
            BrandName = "",
            ProgramId = StaticUtilities.StaticProgramIdString,
            Referrer = "",
            Channel = "MOBILE APP ANDROID",
            CreationDateTime = DateTime.Now,
        };

        // The default report uses rdcId "1" with odaId set to the static account ID. A location
        // whose RdcId is, say, "7" overrides this to rdcId "7" and odaId "0"; an empty or "1"
        // RdcId keeps the defaults.
        if (!string.IsNullOrEmpty(ChosenLocation.RdcId) && ChosenLocation.RdcId != "1")
        {
            DigitalDataInfo.rdcId = ChosenLocation.RdcId;
            DigitalDataInfo.odaId = "0";
        }

        if (StaticUtilities.UserSignedIn)
        {
            // Signed-in users add their card number and phone number as loyalty IDs.
            CardMemberUser Member = _currentShell.CardMemberUser;

            DigitalDataInfo.PatronPointsLoyaltyId = Member.CardNumber;
            DigitalDataInfo.UserLoyaltyId = Member.PhoneNumber;
        }

        SharedClient.UpdateDigitalDataReportingInformation(DigitalDataInfo);

        if (Initial)
        {
            int accountID = ChosenLocation.AccountId;

            DataTable AccountsFromDB = await SharedClient.SelectAccountIDByAccountID(accountID.ToString());

            // Only an account the database returns is used to update the EAIV record and navigate;
            // otherwise only a debug message is written.
            if (AccountsFromDB != null && AccountsFromDB.Rows.Count > 0)
            {
                TalrizoEAIVCust EAIVCust = StaticUtilities.GetUserEAIVInformation();
                EAIVCust.eaiv_status = 3;
                EAIVCust.channel = "MOBILE";
                EAIVCust.insert_user = "SymeVel";
                EAIVCust.last_modified_user = "SymeVel";
                EAIVCust.account_id = ChosenLocation.AccountId;
                // The stored date of birth is normalised by StandardizeYYYYMMDD before the update
                // is sent.
                EAIVCust.dob = EAIVCust.dob.StandardizeYYYYMMDD();

                await SharedClient.UpdateTalrizoEAIVCustByModel(EAIVCust);

                // On iOS the whole navigation stack is cleared; elsewhere only this page is
                // popped. In both cases AgeRestrictedTalrizo is then pushed.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    _currentShell.ClearNavigationStack();
                }
                else
                {
                    _currentShell.Navigation.PopAsync();
                }
                _currentShell.Navigation.PushAsync(new AgeRestrictedTalrizo(AgeVerifyVM));
            }
            else
            {
                StaticUtilities.DebugMessage("Selected account does not exist in database.");
            }
        }
        else
        {
            _currentShell.Navigation.PopAsync();
        }
    }

    /// <summary>
    /// The popup's CANCEL callback; its signature matches the ButtonBehavior callback. Unlike the
    /// two-argument overload further down, it does not navigate.
    /// </summary>
    public void HandleCancel(object sender, EventArgs e, bool verified = false)
    {
    }



    /// <summary>
    /// Builds a two-column grid in a 1:3 star ratio, with the logo on the left and the name and
    /// address stacked on the right.
    /// </summary>
    private VisualElement BuildLocationControl(SyrenoAppLocation location)
    {
        Grid gLocation = new Grid();
        gLocation.HorizontalOptions = LayoutOptions.Fill;
        gLocation.Padding = 0;
        gLocation.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        gLocation.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
        ImageSource loadedIMG = null;
        // CorporateLogoFileName holds image bytes. A non-empty array becomes a stream source; an
        // empty one falls back to fuel.png.
        if (location.CorporateLogoFileName.Length > 0)
        {
            byte[] logo = location.CorporateLogoFileName;
            // The factory opens a new MemoryStream over the same bytes each time the image source
            // is read.
            loadedIMG = ImageSource.FromStream(() => new System.IO.MemoryStream(logo));
        }

        Image imgLocation = new Image()
        {
            Source = loadedIMG == null ? "fuel.png" : loadedIMG,
            MaximumHeightRequest = 90,
            HeightRequest = 50,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.Center
        };

        gLocation.Add(imgLocation);
        gLocation.SetColumn(imgLocation, 0);

        VerticalStackLayout vslDetails = new VerticalStackLayout()
        {
            Margin = 0,
            Padding = 0,
            MaximumHeightRequest = 100,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };

        Label lblName = new Label()
        {
            Text = location.Name,
            FontAttributes = FontAttributes.Bold,
            FontSize = 18,
            FontAutoScalingEnabled = false
        };

        // A 2-point empty label that acts as a small gap between the name and the address.
        Label lblSpacer = new Label()
        {
            Text = "",
            FontSize = 2,
            FontAutoScalingEnabled = false
        };

        Label lblAddress = new Label()
        {
            Text = location.Address1,
            FontAttributes = FontAttributes.None,
            FontSize = 12,
            FontAutoScalingEnabled = false
        };

        Label lblCityStateZip = new Label()
        {
            Text = $"{location.City}, {location.State} {location.ZipCode}",
            TextColor = Colors.Black,
            FontSize = 12,
            FontAutoScalingEnabled = false
        };

        vslDetails.Add(lblName);
        vslDetails.Add(lblSpacer);
        vslDetails.Add(lblAddress);
        vslDetails.Add(lblCityStateZip);

        gLocation.Add(vslDetails);
        gLocation.SetColumn(vslDetails, 1);


        return gLocation;
    }

    /// <summary>
    /// Averages only the coordinates that are neither zero nor NaN. For example, (10,20), (0,5) and
    /// (30,40) skip the second entry, giving count 2 and a centre of (20,30).
    /// </summary>
    private Location CenterOfMap()
    {
        try
        {
            double avgLat = 0;
            double avgLong = 0;
            int numZeroOrNaN = 0;
            foreach (SyrenoAppLocation loc in LocationsVM.Locations)
            {
                if (loc.Latitude.IsZeroOrNaN() || loc.Longitude.IsZeroOrNaN())
                {
                    numZeroOrNaN += 1;
                    continue;
                }
                avgLat += loc.Latitude;
                avgLong += loc.Longitude;
            }

            // If every location was skipped, the result is 0,0 rather than a division by zero.
            int count = LocationsVM.Locations.Count - numZeroOrNaN;
            if (count == 0)
                return new Location(0, 0);

            return new Location(avgLat / count, avgLong / count);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return new Location(0, 0);
        }
    }
    /// <summary>
    /// Uses the distance between the corners built from the minimum and maximum latitude and
    /// longitude as the radius. Zero coordinates are included here, unlike in CenterOfMap.
    /// </summary>
    private Distance RadiusOfMap()
    {
        try
        {
            List<double> latitude = new List<double>();
            List<double> longitude = new List<double>();

            foreach (SyrenoAppLocation loc in LocationsVM.Locations)
            {
                latitude.Add(loc.Latitude);
                longitude.Add(loc.Longitude);
            }

            Location SW_Location = new Location(latitude.Min(), longitude.Min());//bottom left
            Location NE_Location = new Location(latitude.Max(), longitude.Max());//top right

            //If latitude is zero, there wasn't latitude
            if (SW_Location.Latitude == 0 || SW_Location.Longitude == 0)
                return Distance.FromMiles(40.2);

            Distance distance = Distance.BetweenPositions(SW_Location, NE_Location);

            // A single location gives a distance of 0, which is raised to 1 mile so the view does
            // not zoom in to a point.
            if (distance.Miles < Distance.FromMiles(.5).Miles)
                distance = Distance.FromMiles(1);

            return distance;
        }
        catch (Exception ex)
        {
            // An empty list makes Min throw, which lands here and returns the fixed 40.2-mile
            // radius.
            StaticUtilities.DebugMessage(ex.Message);
            return Distance.FromMiles(40.2);
        }
    }



    /// <summary>
    /// Event-handler wrapper around the private Task-returning overload.
    /// </summary>
    public async void LoadMoreLocations(object sender, EventArgs e)
    {
        await LoadMoreLocations();
    }

    private async Task LoadMoreLocations()
    {
        if (LoadedData.userLocation != null)
        {
            string latitude = LoadedData.userLocation.Latitude.ToString();
            string longitude = LoadedData.userLocation.Longitude.ToString();

            // page is incremented before the call, so afterwards it holds the page just requested.
            // The pins are then redrawn from the whole collection.
            await LocationsVM.LoadAnotherPage(activeFilter, latitude, longitude, ++page);
            AddGoogleMaps();
        }
        else
        {
            await Toast.Make("Unable to determine location.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
        }


    }


    /// <summary>
    /// Each time the page is shown, IsWorking is cleared, the view model reloads and the pins are
    /// redrawn.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        LocationsVM.IsWorking = false;
        await LocationsVM.LoadData();
        AddGoogleMaps();
    }

    protected override bool OnBackButtonPressed()
    {
        // Goes to the //Home route instead of popping, and returning true stops the default back
        // navigation.
        _currentShell.GoToAsync("//Home");
        return true;
    }

    async private void Location_Tapped(object sender, EventArgs e, bool verified = false)
    {
        BindableObject obj = sender as BindableObject;

        if (obj != null && !LocationsVM.IsWorking)
        {
            // Assumes the tapped element's BindingContext is a SyrenoAppLocation; the location is
            // passed to the LocationDetails route as a parameter.
            SyrenoAppLocation tappedLoc = (SyrenoAppLocation)obj.BindingContext;

            await LocationsVM.NavigateAsync("LocationDetails", new Dictionary<string, object>
            {
                ["SyrenoAppLocation"] = tappedLoc
            });
        }
    }


    /// <summary>
    /// This two-argument overload pops the page, separate from the popup's no-op callback above.
    /// </summary>
    public void HandleCancel(object sender, EventArgs e)
    {
        _currentShell.Navigation.PopAsync();
    }
}
