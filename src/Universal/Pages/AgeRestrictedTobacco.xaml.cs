/*
 * Builds the tobacco age-restricted landing page in its constructor. For each promotion program
 * whose settings flag is set and whose pipe-separated brand string is longer than one character,
 * it adds a tappable rounded card listing display names for that program's brands, and then it
 * adds a "Store Tobacco Deals" card. Each tap handler works through the current AppShell on the
 * main thread: it either pushes a program-specific page or opens a website read from a LoadedData
 * property. If anything fails while the cards are built, a toast is shown, the navigation stack is
 * cleared and AgeRestrictedAll is pushed with the same view model. Two helpers look up a program
 * account ID by blocking on a shared web-client query and reading the first returned row.
 */
using CommunityToolkit.Maui.Alerts;

using System.Data;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class AgeRestrictedTobacco : ContentPage {
    /// <summary>
    /// The view model given to the constructor. It is handed on to the Talrizo, CYROTOR, ITG and
    /// fallback pages, and it supplies the name and city that GetTalrizoAccount sends.
    /// </summary>
    private readonly AgeVerifyVM VM;
    /// <summary>
    /// This is read again on every access, so it reflects Shell.Current at that moment. It is null
    /// when the current shell is not an AppShell, and every handler dereferences it without a
    /// check.
    /// </summary>
    private AppShell _currentShell => Shell.Current as AppShell;

    public AgeRestrictedTobacco(AgeVerifyVM vm) {
        VM = vm;
        // This must run before any card is added, because the code below adds cards to vslTobacco,
        // a named element that InitializeComponent creates.
        InitializeComponent();
        try {
            // Each program block follows the same pattern: the flag gates the block, and the brand
            // string must be longer than one character. An empty or single-character string adds
            // no card. A null string throws, which sends control to the catch block.
            if (Utilities.LoadedData.EaivSettings.HasTalrizo) {
                string tobacco = Utilities.LoadedData.TobaccoPromotionBrands;
                if (tobacco.Length > 1) {
                    // Every card on this page uses this same gray rounded border with a shadow.
                    // The tap recognizer is attached to the border, so tapping anywhere on the
                    // card fires the handler.
                    Border brdTalrizo = new Border() { BackgroundColor = Utilities.StaticUtilities.ppGrayBackground, Margin = 20, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(10, 10, 10, 10) }, Padding = 5, Shadow = new Shadow { Offset = new Point(10, 10), Opacity = 90, Radius = 10, Brush = Utilities.StaticUtilities.ppDealShadowColor } };
                    TapGestureRecognizer tapTalrizo = new TapGestureRecognizer();
                    tapTalrizo.Tapped += HandleTalrizoClicked;
                    brdTalrizo.GestureRecognizers.Add(tapTalrizo);
                    VerticalStackLayout vslTalrizo = new VerticalStackLayout();
                    brdTalrizo.Content = vslTalrizo;
                    // For example, "a|other" splits into two entries, and only "a" becomes a
                    // label. A doubled separator produces an empty entry, which still gets a label
                    // with empty text.
                    string[] brands = tobacco.Split('|');
                    foreach (var brand in brands) {
                        string name = brand;

                        // The switch matches on the lowercase form to map known keys to display
                        // names. An entry with no matching case keeps its original text and
                        // casing.
                        switch (brand.ToLower()) {
                            case "marlboro":
                                name = "Marlboro";
                                break;
                            case "lm":
                                name = "L&M";
                                break;
                            case "copenhagen":
                                name = "Copenhagen";
                                break;
                            case "blackandmild":
                                name = "Black & Mild";
                                break;
                            case "skoal":
                                name = "Skoal";
                                break;
                        }
                        // This test is case-sensitive on the raw entry. Exactly "other" is hidden,
                        // but a differently cased spelling such as "Other" would still be shown as
                        // a label.
                        if (brand != "other") {

                            Label lblBrand = new Label() { Text = name, FontAttributes = FontAttributes.Bold, FontSize = 20, Margin = new Thickness(10, 0, 0, 0), FontAutoScalingEnabled = false };
                            vslTalrizo.Add(lblBrand);
                        }
                    }
                    // A card is added only after all of its brand labels are built. If anything
                    // throws partway through, that card is never added.
                    vslTobacco.Add(brdTalrizo);
                }
            }
            // Same pattern as the Talrizo card, gated by HasCYROTOR. It maps its own set of keys,
            // and a tap opens CYROTOROffers.
            if (Utilities.LoadedData.EaivSettings.HasCYROTOR) {
                string cyrotorTobacco = Utilities.LoadedData.TobaccoPromotionBrandsCYROTOR;
                if (cyrotorTobacco.Length > 1) {
                    Border brdCYROTOR = new Border() { BackgroundColor = Utilities.StaticUtilities.ppGrayBackground, Margin = 20, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(10, 10, 10, 10) }, Padding = 5, Shadow = new Shadow { Offset = new Point(10, 10), Opacity = 90, Radius = 10, Brush = Utilities.StaticUtilities.ppDealShadowColor } };
                    TapGestureRecognizer tapCYROTOR = new TapGestureRecognizer();
                    tapCYROTOR.Tapped += HandleCYROTORClicked;
                    brdCYROTOR.GestureRecognizers.Add(tapCYROTOR);
                    VerticalStackLayout vslCYROTOR = new VerticalStackLayout();
                    brdCYROTOR.Content = vslCYROTOR;
                    string[] brands = cyrotorTobacco.Split('|');
                    foreach (var brand in brands) {
                        string name = brand;

                        switch (brand.ToLower()) {
                            case "camel":
                                name = "Camel";
                                break;
                            case "newport":
                                name = "Newport";
                                break;
                            case "pallmall":
                                name = "Pall Mall";
                                break;
                            case "luckystrike":
                                name = "Lucky Strike";
                                break;
                            case "americanspirit":
                                name = "Natural American Spirit";
                                break;
                            case "grizzly":
                                name = "Grizzly";
                                break;
                            case "cougar":
                                name = "Cougar";
                                break;
                            case "velo":
                                name = "Velo";
                                break;
                            case "vuse":
                                name = "Vuse";
                                break;
                        }
                        if (brand != "other") {
                            Label lblBrand = new Label() { Text = name, FontAttributes = FontAttributes.Bold, FontSize = 20, Margin = new Thickness(10, 0, 0, 0), FontAutoScalingEnabled = false };
                            vslCYROTOR.Add(lblBrand);
                        }
                    }
                    vslTobacco.Add(brdCYROTOR);
                }
            }
            // Same pattern, gated by HasITG. A tap opens ITGOffers.
            if (Utilities.LoadedData.EaivSettings.HasITG) {
                string itgTobacco = Utilities.LoadedData.TobaccoPromotionBrandsITG;
                if (itgTobacco.Length > 1) {
                    Border brdITG = new Border() { BackgroundColor = Utilities.StaticUtilities.ppGrayBackground, Margin = 20, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(10, 10, 10, 10) }, Padding = 5, Shadow = new Shadow { Offset = new Point(10, 10), Opacity = 90, Radius = 10, Brush = Utilities.StaticUtilities.ppDealShadowColor } };
                    TapGestureRecognizer tapITG = new TapGestureRecognizer();
                    tapITG.Tapped += HandleITGClicked;
                    brdITG.GestureRecognizers.Add(tapITG);
                    VerticalStackLayout vslITG = new VerticalStackLayout();
                    brdITG.Content = vslITG;
                    string[] brands = itgTobacco.Split('|');
                    foreach (var brand in brands) {
                        string name = brand;

                        switch (brand.ToLower()) {
                            case "winston":
                                name = "Winston";
                                break;
                            case "kool":
                                name = "Kool";
                                break;
                            case "maverick":
                                name = "Maverick";
                                break;
                        }
                        if (brand != "other") {
                            Label lblBrand = new Label() { Text = name, FontAttributes = FontAttributes.Bold, FontSize = 20, Margin = new Thickness(10, 0, 0, 0), FontAutoScalingEnabled = false };
                            vslITG.Add(lblBrand);
                        }
                    }
                    vslTobacco.Add(brdITG);
                }
            }
            // This program has only one known key, so an if replaces the switch. A tap opens the
            // website read in HandleZynClicked.
            if (Utilities.LoadedData.EaivSettings.HasZyn) {
                string zynTobacco = Utilities.LoadedData.TobaccoPromotionBrandsZyn;
                if (zynTobacco.Length > 1) {
                    Border brdZyn = new Border() { BackgroundColor = Utilities.StaticUtilities.ppGrayBackground, Margin = 20, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(10, 10, 10, 10) }, Padding = 5, Shadow = new Shadow { Offset = new Point(10, 10), Opacity = 90, Radius = 10, Brush = Utilities.StaticUtilities.ppDealShadowColor } };
                    TapGestureRecognizer tapZYN = new TapGestureRecognizer();
                    tapZYN.Tapped += HandleZynClicked;
                    brdZyn.GestureRecognizers.Add(tapZYN);
                    VerticalStackLayout vslZYN = new VerticalStackLayout();
                    brdZyn.Content = vslZYN;
                    string[] brands = zynTobacco.Split('|');
                    foreach (var brand in brands) {
                        string name = brand;

                        if (brand.ToLower() == "zyn") {
                            name = "Zyn";
                        }
                        if (brand != "other") {
                            Label lblBrand = new Label() { Text = name, FontAttributes = FontAttributes.Bold, FontSize = 20, Margin = new Thickness(10, 0, 0, 0), FontAutoScalingEnabled = false };
                            vslZYN.Add(lblBrand);
                        }
                    }
                    vslTobacco.Add(brdZyn);
                }
            }
            // This block is shown only when HasZyn is set. It reads TobaccoPromotionBrandsJuul,
            // and a tap opens the site read in HandleJuulClicked.
            if (Utilities.LoadedData.EaivSettings.HasZyn) {
                string juulTobacco = Utilities.LoadedData.TobaccoPromotionBrandsJuul;
                if (juulTobacco.Length > 1) {
                    Border brdJuul = new Border() { BackgroundColor = Utilities.StaticUtilities.ppGrayBackground, Margin = 20, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(10, 10, 10, 10) }, Padding = 5, Shadow = new Shadow { Offset = new Point(10, 10), Opacity = 90, Radius = 10, Brush = Utilities.StaticUtilities.ppDealShadowColor } };
                    TapGestureRecognizer tapJuul = new TapGestureRecognizer();
                    tapJuul.Tapped += HandleJuulClicked;
                    brdJuul.GestureRecognizers.Add(tapJuul);
                    VerticalStackLayout vslJuul = new VerticalStackLayout();
                    brdJuul.Content = vslJuul;
                    string[] brands = juulTobacco.Split('|');
                    foreach (var brand in brands) {
                        string name = brand;

                        if (brand.ToLower() == "juul") {
                            name = "JUUL";
                        }
                        if (brand != "other") {
                            Label lblBrand = new Label() { Text = name, FontAttributes = FontAttributes.Bold, FontSize = 20, Margin = new Thickness(10, 0, 0, 0), FontAutoScalingEnabled = false };
                            vslJuul.Add(lblBrand);
                        }
                    }
                    vslTobacco.Add(brdJuul);
                }
            }

            // This card is added with no condition, after all the program cards, so it always
            // comes last in vslTobacco whenever the program blocks did not throw.
            Border brdDeals = new Border() { BackgroundColor = Utilities.StaticUtilities.ppGrayBackground, Margin = 20, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(10, 10, 10, 10) }, Padding = 5, Shadow = new Shadow { Offset = new Point(10, 10), Opacity = 90, Radius = 10, Brush = Utilities.StaticUtilities.ppDealShadowColor } };
            TapGestureRecognizer tapStore = new TapGestureRecognizer();
            tapStore.Tapped += HandleStoreTobaccoClicked;
            brdDeals.GestureRecognizers.Add(tapStore);
            VerticalStackLayout vslStore = new VerticalStackLayout();
            brdDeals.Content = vslStore;
            Label lblDeal = new Label() { Text = "Store Tobacco Deals", FontAttributes = FontAttributes.Bold, FontSize = 20, Margin = new Thickness(10, 0, 0, 0), FontAutoScalingEnabled = false };
            vslStore.Add(lblDeal);
            vslTobacco.Add(brdDeals);
        } catch (Exception) {
            // The toast call is fire-and-forget. Navigation is queued on the main thread so the
            // constructor returns before the stack is changed.
            Toast.Make("Error in age verification, contact support.", CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
            MainThread.BeginInvokeOnMainThread(() => {
                // The stack is cleared first and the fallback page is pushed afterward, so the
                // user cannot navigate back to this partly built page.
                _currentShell.ClearNavigationStack();
                _ = _currentShell.Navigation.PushAsync(new AgeRestrictedAll(VM), true);
            });
        }

    }
    /// <summary>
    /// Opens the general store tobacco deals page. That page gets a new TobaccoDealsVM instead of
    /// the shared VM, so it does not see age-verification state.
    /// </summary>
    private void HandleStoreTobaccoClicked(object sender, EventArgs e) {

        MainThread.BeginInvokeOnMainThread(() => {
            _ = _currentShell.Navigation.PushAsync(new TobaccoOffers(new TobaccoDealsVM()), true);
        });


    }
    /// <summary>
    /// Looks up an account ID for the current card member by blocking on the asynchronous web
    /// query. ConfigureAwait(false) lets the query finish without returning to the caller's
    /// context, which helps when this is called from the UI thread. The method returns 0 when the
    /// result is null or has no rows. int.Parse throws if account_id is not numeric text.
    /// </summary>
    private int GetCYROTORAccount() {
        Models.CyrotorAgeVerificationCust cust = new(this._currentShell.CardMemberUser);
        int accountID = 0;
        DataTable? dt = WebClients.SharedClient.SelectCyrotorAgeVerificationCustByModel(cust).ConfigureAwait(false).GetAwaiter().GetResult();
        if (dt != null && dt.Rows.Count > 0) {
            // Only the first row is read, even when the query returns several.
            string? status = dt.Rows[0]["age_verification_status"].ToString();
            accountID = int.Parse(dt.Rows[0]["account_id"].ToString());
        }
        return accountID;

    }
    /// <summary>
    /// Looks up a Talrizo account ID and returns 0 immediately when the member has no card ID or no
    /// customer ID. The request model is built from VM, and only its first name, last name and city
    /// are copied into the query model.
    /// </summary>
    private int GetTalrizoAccount() {
        Models.CardMemberUser user = _currentShell.CardMemberUser;
        if (user.CardID.Length == 0 || user.CustID.Length == 0) {
            return 0;
        }
        Models.LexisNexisInstantVerifyRequest request = new Models.LexisNexisInstantVerifyRequest(VM);
        Models.TalrizoEAIVCust cust = new Models.TalrizoEAIVCust { talrizo_eaiv_cust_id = 0, card_id = 0, cust_id = 0, first_name = request.account_first_name, last_name = request.account_last_name, city = request.account_address_city };
        // The card and customer IDs are filled in only for a signed-in user whose IDs parse as
        // integers. Otherwise they stay 0, and the query relies on name and city alone.
        if (Utilities.StaticUtilities.UserSignedIn) {
            if (int.TryParse(user.CardID, out int intCardID)) {
                cust.card_id = intCardID;
            }
            if (int.TryParse(user.CustID, out int intCustID)) {
                cust.cust_id = intCustID;
            }
        }
        int accountID = 0;
        // Blocks the calling thread until the query completes. Exceptions from the query propagate
        // to the caller.
        DataTable? dt = WebClients.SharedClient.SelectTalrizoEAIVCustByModel(cust).GetAwaiter().GetResult();
        if (dt != null && dt.Rows.Count > 0) {
            // Convert.ToInt32 throws if either column holds DBNull or text that is not numeric.
            int status = Convert.ToInt32(dt.Rows[0]["eaiv_status"]);
            accountID = Convert.ToInt32(dt.Rows[0]["account_id"]);
        }
        return accountID;
    }
    /// <summary>
    /// Pushes the Talrizo age-restricted page with the shared view model. The push is queued on the
    /// main thread because tap events may be raised outside it.
    /// </summary>
    private async void HandleTalrizoClicked(object sender, EventArgs e) {

        MainThread.BeginInvokeOnMainThread(() => {
            _ = _currentShell.Navigation.PushAsync(new AgeRestrictedTalrizo(VM), true);
        });

    }
    /// <summary>
    /// Pushes CYROTOROffers with the same VM, queued on the main thread like the other card
    /// handlers.
    /// </summary>
    private void HandleCYROTORClicked(object sender, EventArgs e) {

        MainThread.BeginInvokeOnMainThread(() => {
            _ = _currentShell.Navigation.PushAsync(new CYROTOROffers(VM), true);
        });
    }
    /// <summary>
    /// Pushes ITGOffers with the same VM.
    /// </summary>
    private void HandleITGClicked(object sender, EventArgs e) {
        MainThread.BeginInvokeOnMainThread(() => {
            _ = _currentShell.Navigation.PushAsync(new ITGOffers(VM), true);
        });
    }


    /// <summary>
    /// Pops the top page. The returned task is not awaited, so the handler returns before the
    /// animation finishes.
    /// </summary>
    private void HandleCancel(object sender, EventArgs e) {
        _currentShell.Navigation.PopAsync();
    }
    /// <summary>
    /// Does nothing when the shell has no card member user.
    /// </summary>
    private void HandleZynClicked(object? sender, EventArgs e) {
        Models.CardMemberUser user = _currentShell.CardMemberUser;
        if (user == null) {
            return;
        }
        string website;
        // The property name is built as "zynWebsite" and read by reflection from the static
        // LoadedData type through GetPropValue. Renaming that property would break this lookup
        // without any compile error.
        string propName = "zyn" + "Website";
        website = Utilities.StaticUtilities.GetPropValue<string>(typeof(Utilities.LoadedData), propName);
        string ageRestrictedOfferLink = $"https://{website}";
        // If the string is not a valid absolute URI, the tap is silently ignored.
        if (Uri.TryCreate(ageRestrictedOfferLink, UriKind.Absolute, out Uri? uri)) {
            MainThread.BeginInvokeOnMainThread(async () => {
                // On Android the link opens outside the app through Launcher. On every other
                // platform, an in-app WebView page titled "Age Restricted Offers" is pushed
                // instead.
                if (DeviceInfo.Platform == DevicePlatform.Android) {
                    await Launcher.OpenAsync(ageRestrictedOfferLink);
                } else {
                    _ = _currentShell.Navigation.PushAsync(new WebView(uri, "Age Restricted Offers"));
                }
            });
        }
    }
    /// <summary>
    /// Mirrors HandleZynClicked but reads the "juulWebsite" property. It has the same null-user
    /// early return, the same URI check and the same platform split between Launcher and the in-app
    /// WebView page.
    /// </summary>
    private void HandleJuulClicked(object? sender, EventArgs e) {
        Models.CardMemberUser user = _currentShell.CardMemberUser;
        if (user == null) {
            return;
        }
        string website;
        string propName = "juul" + "Website";
        // As in HandleZynClicked, this property is found only by its built name string.
        website = Utilities.StaticUtilities.GetPropValue<string>(typeof(Utilities.LoadedData), propName);
        string ageRestrictedOfferLink = $"https://{website}";
        if (Uri.TryCreate(ageRestrictedOfferLink, UriKind.Absolute, out Uri? uri)) {
            MainThread.BeginInvokeOnMainThread(async () => {
                if (DeviceInfo.Platform == DevicePlatform.Android) {
                    await Launcher.OpenAsync(ageRestrictedOfferLink);
                } else {
                    _ = _currentShell.Navigation.PushAsync(new WebView(uri, "Age Restricted Offers"));
                }
            });
        }
    }
}
