/*
 * Builds the ordered list of tiles for the More screen and defines what each tile does when
 * tapped. _LoadData takes fixed in-app tabs from GetStandardTabs and URL tabs from
 * GetAllCustomTabs, then interleaves them by SortOrder into TabItems. Tile actions go through
 * ExecutePageNavigation and ExecuteTask, which enforce sign-in where required, or through
 * NavigateToWebPage, which extends the delivery link and picks between the system launcher and an
 * in-app web view. All sort positions, URLs and share text come from LoadedData.
 */
using System.Collections.ObjectModel;
using Universal.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using CommunityToolkit.Maui.Core.Extensions;
using Universal.Utilities;
using System.Globalization;

namespace Universal.ViewModels;

public class MoreVM: BaseVM
{
    public MoreVM() : base()
    {
        TabItems = new ObservableCollection<MoreImageTabVM>();
    }

    /// <summary>
    /// One instance is kept and cleared and refilled in place by _LoadData, so anything observing
    /// the collection sees the new tiles.
    /// </summary>
    public ObservableCollection<MoreImageTabVM> TabItems { get; private set;}

    protected override async Task<bool> _LoadData()
    {
        // Without a shell no tiles are built and the load reports failure.
        if (_currentShell is null)
        {
            return false;
        }

        TabItems.Clear();
        var standardTabs = GetStandardTabs();
        // SortOrder 0 marks a tab that fills the next free position in list order, and a positive
        // SortOrder is a fixed 1-based position in the final list; a negative value falls into
        // neither group, so that tab is not shown.
        var predefinedFrontTabs = standardTabs.Where(x => x.SortOrder == 0);
        var predefinedSideTabs = standardTabs.Where(x => x.SortOrder > 0);
        var allCustomTabs = GetAllCustomTabs();
        var customFrontTabs = allCustomTabs.Where(x => x.SortOrder == 0);
        var customSideTabs = allCustomTabs.Where(x => x.SortOrder > 0);

        // Within each group the fixed tabs come before the custom ones; the custom tabs arrive
        // already sorted by SortOrder.
        var allSideTabs = predefinedSideTabs.Concat(customSideTabs).ToList();
        var allFrontTabs = predefinedFrontTabs.Concat(customFrontTabs).ToList();

        // offset is one more than the number of side tabs placed so far, so while front tabs
        // remain, i + offset is the 1-based position the next tile would take.
        int offset = 1;
        int slots = allSideTabs.Count + allFrontTabs.Count;
        for (int i = 0; i < slots; i++)
        {
            // Before front tab i is placed, every side tab claiming the current position is
            // inserted. Example: front tabs A, B, C and side tab X with SortOrder 2 give A, X, B,
            // C; at i = 1, X matches 1 + 1 = 2, offset becomes 2, and B follows. Only the first
            // side tab with a given SortOrder is placed, and a side tab whose position is never
            // reached is left out.
            var tab = allSideTabs.FirstOrDefault(x => x.SortOrder == i + offset);
            while (tab is not null)
            {
                TabItems.Add(tab);
                offset++;
                tab = allSideTabs.FirstOrDefault(x => x.SortOrder == i + offset);
            }

            // After the front tabs run out, the remaining iterations still scan higher SortOrder
            // values for side tabs.
            if (i < allFrontTabs.Count)
                TabItems.Add(allFrontTabs[i]);
        }

        var remainingCustomAndStandardTabs = allFrontTabs.Skip(slots);
        foreach (var tab in remainingCustomAndStandardTabs)
        {
            TabItems.Add(tab);
        }

        return true;
    }

    /// <summary>
    /// Adds a URL tab for each predefined link that has a non-empty URL, then one for each usable
    /// entry in CustomUrls, and returns all of them sorted by SortOrder.
    /// </summary>
    private List<MoreImageTabVM> GetAllCustomTabs()
    {
        var retVal = new List<MoreImageTabVM>();
        if (!string.IsNullOrEmpty(LoadedData.MoreLinksUrlWebsite))
        {
            retVal.Add(WebsiteTab("Website", LoadedData.MoreLinksUrlWebsite, "more_button_website", LoadedData.MoreLinksSortWebsite));
        }
        if (!string.IsNullOrEmpty(LoadedData.MoreLinksUrlCareers))
        {
            retVal.Add(WebsiteTab("Careers", LoadedData.MoreLinksUrlCareers, "more_button_careers", LoadedData.MoreLinksSortCareers));
        }
        if (!string.IsNullOrEmpty(LoadedData.MoreLinksUrlCarWashClub))
        {
            retVal.Add(WebsiteTab("Car Wash Club", LoadedData.MoreLinksUrlCarWashClub, "more_button_car_wash_club", LoadedData.MoreLinksSortCarWashClub));
        }
        if (!string.IsNullOrEmpty(LoadedData.MoreLinksUrlFacebook))
        {
            retVal.Add(WebsiteTab("Facebook", LoadedData.MoreLinksUrlFacebook, "more_button_facebook", LoadedData.MoreLinksSortFacebook));
        }
        if (!string.IsNullOrEmpty(LoadedData.MoreLinksUrlDeli))
        {
            retVal.Add(WebsiteTab("Deli", LoadedData.MoreLinksUrlDeli, "more_button_deli", LoadedData.MoreLinksSortDeli));
        }
        if (!string.IsNullOrEmpty(LoadedData.MoreLinksUrlDelivery))
        {
            retVal.Add(WebsiteTab("Delivery", LoadedData.MoreLinksUrlDelivery, "more_button_delivery", LoadedData.MoreLinksSortDelivery));
        }
        if (!string.IsNullOrEmpty(LoadedData.MoreLinksUrlVroomDelivery))
        {
            // This tab reuses the delivery icon; NavigateToWebPage recognises it by comparing its
            // URL with MoreLinksUrlVroomDelivery.
            retVal.Add(WebsiteTab("Vroom Delivery", LoadedData.MoreLinksUrlVroomDelivery, "more_button_delivery", LoadedData.MoreLinksSortVroomDelivery));
        }
        try
        {
            // CustomUrls holds entries separated by ';', each read as title|url; blank entries are
            // skipped.
            var customLinks = LoadedData.CustomUrls.Split(";").Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
            var sort = LoadedData.MoreLinksSortCustomUrls;
            foreach (var customLink in customLinks)
            {
                var customSplit = customLink.Split("|");
                // Blank parts are removed before indexing, so an entry needs at least two
                // non-blank parts to produce a tab.
                customSplit = customSplit.Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
                if (customSplit.Length > 1 && !string.IsNullOrEmpty(customSplit[1]))
                {
                    retVal.Add(WebsiteTab(customSplit[0], customSplit[1], "more_button_website", sort));
                    if (sort > 0)
                    {
                        sort++;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // A parse failure is only logged, and the tabs added before it are kept.
            StaticUtilities.DebugMessage(e);
        }

        // OrderBy is stable, so tabs with equal SortOrder keep the order in which they were added.
        return retVal.OrderBy(x => x.SortOrder).ToList();
    }

    /// <summary>
    /// Profile and Loyalty Transactions require sign-in through ExecutePageNavigation; Age
    /// Restricted Offers does its own sign-in check.
    /// </summary>
    private List<MoreImageTabVM> GetStandardTabs()
    {
        var retVal = new List<MoreImageTabVM>()
        {
            new ()
            {
                DisplayText = "User Profile",
                ClickAction = () => ExecutePageNavigation("Profile", true),
                ImageSource = "more_button_profile",
                SortOrder = LoadedData.MoreLinksSortProfile,
            },
            new ()
            {
                DisplayText = "Loyalty Transactions",
                ClickAction = () => ExecutePageNavigation("Transactions", true),
                ImageSource = "more_button_loyalty_transactions",
                SortOrder = LoadedData.MoreLinksSortTransactions,
            },
            new ()
            {
                DisplayText = "Age Restricted Offers",
                ClickAction = ShowAgeRestrictedOffers,
                ImageSource = "more_button_age_restricted",
                SortOrder = LoadedData.MoreLinksSortAgeRestricted,
            },
            new ()
            {
                DisplayText = "Notification Settings",
                ClickAction = () => ExecutePageNavigation(new Pages.NotificationSettings()),
                ImageSource = "more_button_notifications",
                SortOrder = LoadedData.MoreLinksSortNotificationSettings,
            },
            new ()
            {
                DisplayText = "Feedback",
                ClickAction = () => ExecutePageNavigation(new Pages.Feedback()),
                ImageSource = "more_button_feedback",
                SortOrder = LoadedData.MoreLinksSortFeedback,
            },
            new ()
            {
                DisplayText = "Help",
                ClickAction = () => ExecutePageNavigation(new Pages.Help()),
                ImageSource = "more_button_help",
                SortOrder = LoadedData.MoreLinksSortHelp,
            },
            new ()
            {
                DisplayText = "Share",
                ClickAction = ShareApp,
                ImageSource = "more_button_share",
                SortOrder = LoadedData.MoreLinksSortShare,
            },
            new ()
            {
                DisplayText = "Terms and Conditions",
                ClickAction = () => ExecutePageNavigation(new Pages.TermsAndConditions()),
                ImageSource = "more_button_terms_and_conditions",
                SortOrder = LoadedData.MoreLinksSortTermsConditions,
            },
        };

        if (!StaticUtilities.Has21Plus())
        {
            // Index 2 is the Age Restricted Offers entry, so this removal depends on the order of
            // the list above.
            retVal.RemoveAt(2);
        }
        return retVal;
    }

    private async Task ExecutePageNavigation(Microsoft.Maui.Controls.Page page, bool mustSignIn = false)
    {
        await ExecuteTask(() => NavigateAsync(page), mustSignIn);
    }

    private async Task ExecutePageNavigation(string page, bool mustSignIn = false)
    {
        await ExecuteTask(() => _currentShell.GoToAsync(page), mustSignIn);
    }

    private async Task ExecuteTask(Func<Task> command, bool mustSignIn = false)
    {
        // When sign-in is required and the shell is missing or not signed in, the sign-in prompt
        // is shown and the command does not run.
        if (mustSignIn && !(_currentShell?.SignedIn ?? false))
        {
            _currentShell.UserSignedInCheck("ATTENTION");
        }
        else
        {
            await command();
        }
    }

    private async Task ShareApp()
    {
        await Share.RequestAsync(new ShareTextRequest
        {
            Text = $"{AppInfo.Current.Name}. {LoadedData.ShareAppText} {LoadedData.ShareAppUrl}",
            Title = AppInfo.Current.Name ?? ""
        });
    }

    private async Task ShowAgeRestrictedOffers()
    {
        if (_currentShell?.SignedIn ?? false)
        {
            // The navigation stack is cleared before the age-restricted route is opened.
            _currentShell.ClearNavigationStack();
            await NavigateAsync("AgeRestrictedAll");
        }
        else
        {
            _currentShell.UserSignedInCheck("ATTENTION");
        }
    }

    private async Task NavigateToWebPage(string link, string title)
    {
        // Only the configured delivery link gets extra query parameters; every other URL opens as
        // given.
        var isVroom = link == LoadedData.MoreLinksUrlVroomDelivery;
        if (isVroom)
        {
            var newLink = link;
            // The retailer name is added with its spaces removed and in lower case, e.g. "Main
            // Street" becomes source=mainstreet.
            newLink += $"?source={StaticUtilities.StaticAccountRetailerName.Replace(" ", "").ToLower()}";

            var latitude = LoadedData.userLocation.Latitude;
            var longitude = LoadedData.userLocation.Longitude;
            // Coordinates are added only when neither is zero or NaN. They use seven decimals and
            // the invariant culture, so the decimal separator is always '.'.
            if (!(latitude.IsZeroOrNaN() 
                || longitude.IsZeroOrNaN()))
                {
                    newLink += $"&latitude={latitude.ToString("F7", CultureInfo.InvariantCulture)}&longitude={longitude.ToString("F7", CultureInfo.InvariantCulture)}";
                }

            if (_currentShell.SignedIn)
            {
                var vroomToken = await WebClients.SharedClient.GetDeliveryToken(_currentShell.CardMemberUser?.CardNumber);
                // The token is appended only for a signed-in user and only when the returned token
                // is non-empty.
                if (!string.IsNullOrEmpty(vroomToken?.UserToken))
                {
                    newLink += $"&pp_sso_token={vroomToken.UserToken}";
                } 
            }
            link = newLink;
        }

        // A link that is not an absolute URI is ignored. On Android, and for the delivery link, it
        // opens through the system launcher; otherwise a WebView page is pushed onto the shell's
        // navigation stack.
        if (Uri.TryCreate(link, UriKind.Absolute, out Uri? uri))
        {
            if(DeviceInfo.Current.Platform == DevicePlatform.Android || isVroom)
            {
                await Launcher.OpenAsync(uri!);
            }
            else
            {
                await _currentShell.Navigation.PushAsync(new Pages.WebView(uri, title));
            }
        }
    }

    private MoreImageTabVM WebsiteTab(string title, string url, string imageSource, int sortOrder)
    {
        // The click lambda captures url and title, so each tile opens its own link.
        return new MoreImageTabVM
        {
            DisplayText = title,
            ClickAction = () => NavigateToWebPage(url, title),
            ImageSource = imageSource,
            SortOrder = sortOrder
        };
    }
}
