/*
 * Pulls the app's remote configuration, account record, registration rules and location lists
 * through SharedClient, and stores them in the static LoadedData holder where the rest of the app
 * reads them. LoadConfigAttributes is the entry point. It fetches the key/value attributes once,
 * keeps them in LoadedData.configAttributes, and runs UnpackConfigAttributes on the main thread.
 * Unpacking turns each key into a typed field through the string, bool and color helpers, and
 * pushes colors into the app's resource dictionary. It also loads the account fields once and
 * derives the age-restricted settings from the brand strings. The location loaders fill or page
 * lists and announce changes with a RefreshLoadedLocations message.
 */
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Models;
using Universal.WebClients;

namespace Universal.Utilities
{
    public static class DataLoader
    {
        /// <summary>
        /// Reads LoadedData.configAttributes, so LoadConfigAttributes must have stored them first;
        /// a missing or unreadable key falls back to the default given at each call. Order matters
        /// in places: later defaults reuse fields set earlier, and the brand strings must be set
        /// before PopulateEAIVSettings reads them.
        /// </summary>
        public static async Task UnpackConfigAttributes()
        {
            LoadedData.AccountHasCards = LoadConfigAttributeBool("Account Has Cards", false);
            LoadedData.AccountHasClubs = LoadConfigAttributeBool("Account Has Clubs", true);
            LoadedData.AccountHasCoupons = LoadConfigAttributeBool("Account Has Coupons", true);
            // The inner call runs first in every case, so the base color is always read, and saved
            // to the device store on success. The resulting order is: override, stored copy of the
            // override, base color, stored copy of the base, placeholder.
            LoadedData.PrimaryColor = LoadConfigAttributeColor("Primary Color Override", LoadConfigAttributeColor("Primary Color", StaticUtilities.PlaceholderColor, true), true);
            // Mirrors the resolved primary color into StaticUtilities.ppDark; the secondary color
            // is mirrored into ppLight the same way below.
            StaticUtilities.ppDark = LoadedData.PrimaryColor;
            LoadedData.SecondaryColor = LoadConfigAttributeColor("Secondary Color Override", LoadConfigAttributeColor("Secondary Color", StaticUtilities.PlaceholderColor, true), true);
            StaticUtilities.ppLight = LoadedData.SecondaryColor;
            LoadedData.LayoutHeaderTextColor = LoadConfigAttributeColor("Layout Header Text Color", Microsoft.Maui.Graphics.Colors.White);
            LoadedData.LayoutHeaderColor = LoadConfigAttributeColor("Layout Header Color", Microsoft.Maui.Graphics.Color.FromArgb("#cccccc"));
            LoadedData.MoreLinksBackgroundWhite = LoadConfigAttributeBool("More Links Background White");
            // Defaults to the primary color resolved above, so this must stay below the
            // PrimaryColor assignment.
            LoadedData.HeaderButtonColor = LoadConfigAttributeColor("Header Button Color", LoadedData.PrimaryColor);
            LoadedData.HeaderButtonTextColor = LoadConfigAttributeColor("Header Button Text Color", Microsoft.Maui.Graphics.Colors.White);
            LoadedData.LogoAlternateBackgroundColor = LoadConfigAttributeColor("Logo Alternate Background Color", Microsoft.Maui.Graphics.Colors.Transparent);

            // Style Colors
            var rd = Microsoft.Maui.Controls.Application.Current.Resources.MergedDictionaries.FirstOrDefault();
            // Only the first merged dictionary is updated, and only when it already defines
            // PPDark; otherwise none of these style keys are written and the dictionary's own
            // values stay in effect.
            if (rd.Keys.Contains("PPDark"))
            {
                rd["PPDark"] = LoadedData.PrimaryColor;
                rd["Primary"] = LoadedData.PrimaryColor;
                rd["PPLight"] = LoadedData.SecondaryColor;
                rd["Secondary"] = LoadedData.SecondaryColor;
                rd["HeaderColor"] = LoadedData.LayoutHeaderColor;
                rd["HeaderTextColor"] = LoadedData.LayoutHeaderTextColor;
                rd["HeaderButtonColor"] = LoadedData.HeaderButtonColor;
                rd["HeaderButtonTextColor"] = LoadedData.HeaderButtonTextColor;
                rd["LogoAlternateBackgroundColor"] = LoadedData.LogoAlternateBackgroundColor;

                // When the flag is off nothing is written, so the dictionary keeps its existing
                // MoreLinksBackground values.
                if (LoadedData.MoreLinksBackgroundWhite)
                {
                    rd["MoreLinksBackground"] = Microsoft.Maui.Graphics.Colors.White;
                    rd["MoreLinksBackgroundText"] = Microsoft.Maui.Graphics.Colors.Black;
                }
            }

            // Vars
            LoadedData.TopicBase = LoadConfigAttribute("Topic Base", "");
            LoadedData.FeedbackEmail = LoadConfigAttribute("Feedback Email", "help@rewards.example");
            LoadedData.CardPrefix = LoadConfigAttribute("Card Prefix", "63632603330");
            List<int> validLengths = new List<int>();
            // Card lengths arrive as one integer per line, e.g. "16\n18" gives [16, 18]. Each
            // piece is trimmed, so "\r\n" endings also parse. Any non-numeric line, including a
            // blank trailing one, makes Convert.ToInt32 throw out of this method.
            foreach (var len in LoadConfigAttribute("Valid Card Lengths", "18").Split("\n"))
            {
                validLengths.Add(Convert.ToInt32(len.Trim()));
            }
            LoadedData.ValidCardLengths = validLengths.ToArray();
            LoadedData.ShowPoints = LoadConfigAttributeBool("Show Points", true);
            LoadedData.SecondProgramId = LoadConfigAttribute("Second Program ID", "0");
            LoadedData.EmailTemplateId = LoadConfigAttribute("Email Template ID", "0");
            LoadedData.ExternalMobileUrl = LoadConfigAttribute("External Mobile URL", "");
            LoadedData.ShareAppUrl = LoadConfigAttribute("Share App Url", "http://onelink.to/nz6reu");
            LoadedData.ShareAppText = LoadConfigAttribute("Share App Text", "Check it out!");
            LoadedData.RegistrationInstruction = LoadConfigAttribute("Registration Instructions", "");
            LoadedData.SignInRegisterBaseInstructions = LoadConfigAttribute("Sign In Register Base Instructions", "");
            LoadedData.GreetingSubtext = LoadConfigAttribute("Greeting Subtext", "");
            // Numeric keys go through Convert.ToInt32 directly, so a stored value that is not an
            // integer throws here instead of falling back to the default.
            LoadedData.HomePromotionLimit = Convert.ToInt32(LoadConfigAttribute("Home Promotion Limit", "12"));
            LoadedData.IncludeTopDealsInNonCarousel = LoadConfigAttributeBool("Include Top Deals In Non Carousel", true);
            LoadedData.AmenitiesSortOrder = LoadConfigAttribute("Amenities Sort Order", "Hours|Fuel|Amenities|FoodBev|Restaurant|Payment");
            LoadedData.VisitTrackerTiers = LoadConfigAttribute("Visit Tracker Tiers", "");
            LoadedData.APILoggingEnabled = LoadConfigAttributeBool("API Logging Enabled");
            LoadedData.UseEAN13ExtraCheckDigit = LoadConfigAttributeBool("Use EAN13 Extra Check Digit");
            LoadedData.RequiredAppVersion = LoadConfigAttribute("Required App Version", "1.0.0");
            LoadedData.ShowTobacco = LoadConfigAttributeBool("Show Tobacco", true);
            // Same key as ShowTobacco but kept as the raw string, "" when absent;
            // PopulateEAIVSettings uses it to tell an explicit yes from the default of true.
            LoadedData.ShowTobaccoFlag = LoadConfigAttribute("Show Tobacco", "");
            LoadedData.ShowAlcohol = LoadConfigAttributeBool("Show Alcohol", true);
            LoadedData.PPlusNotificationKeyword = LoadConfigAttribute("P Plus Notification Keyword", "P+");
            LoadedData.PPlusSuccessMessage = LoadConfigAttribute("P Plus Success Message", "Congratulations!|You have new offers available!");
            LoadedData.TalrizoOdaBaseUrl = LoadConfigAttribute("Talrizo ODA Base Url", "https://api.insightsc3m.com/rdcapp/index.html?");
            
            // CYROTOR/ITG related attributes
            LoadedData.vuseWebsitePrefix = LoadConfigAttribute("VuseWebsitePrefix", "vusevapor.com");
            LoadedData.veloWebsitePrefix = LoadConfigAttribute("VeloWebsitePrefix", "velo.com");
            LoadedData.camelWebsitePrefix = LoadConfigAttribute("CamelWebsitePrefix", "www.camel.com");
            LoadedData.newportWebsitePrefix = LoadConfigAttribute("NewportWebsitePrefix", "www.newport-pleasure.com");            
            LoadedData.pallmallWebsitePrefix = LoadConfigAttribute("PallMallWebsitePrefix", "www.pallmallusa.com");
            LoadedData.luckystrikeWebsitePrefix = LoadConfigAttribute("LuckyStrikeWebsitePrefix", "www.luckystrike.com");
            LoadedData.americanspiritWebsitePrefix = LoadConfigAttribute("AmericanSpiritWebsitePrefix", "www.americanspirit.com");

            LoadedData.grizzlyWebsitePrefix = LoadConfigAttribute("GrizzlyWebsitePrefix", "www.mygrizzly.com");
            LoadedData.CyrotorUseAllInApp = LoadConfigAttributeBool("CYROTOR Use All In App");
            LoadedData.koolWebsite = LoadConfigAttribute("KoolWebsite", "www.kool.com");
            LoadedData.winstonWebsite = LoadConfigAttribute("WinstonWebsite", "www.winstoncigarettes.com");
            LoadedData.maverickWebsite = LoadConfigAttribute("MaverickWebsite", "www.maverickcigarettes.com");
            LoadedData.zynWebsite = LoadConfigAttribute("ZynWebsite", "us.zyn.com");
            LoadedData.juulWebsite = LoadConfigAttribute("JuulWebsite", "www.juul.com");
            LoadedData.LDWebsite = LoadConfigAttribute("LDWebsite", "www.ldcigarettes.com");

            // Age Verify
            LoadedData.AgeVerifyWording = LoadConfigAttribute("Age Verify Wording", "Age-gated");

            LoadedData.TobaccoPromotionBrands = LoadConfigAttribute("Tobacco Promotion Brands", "");
            LoadedData.TobaccoPromotionBrandsCYROTOR = LoadConfigAttribute("Tobacco Promotion Brands CYROTOR", "");
            LoadedData.TobaccoPromotionBrandsITG = LoadConfigAttribute("Tobacco Promotion Brands ITG", "");
            LoadedData.TobaccoPromotionBrandsZyn = LoadConfigAttribute("Tobacco Promotion Brands ZYN", "");
            LoadedData.TobaccoPromotionBrandsJuul = LoadConfigAttribute("Tobacco Promotion Brands JUUL", "");
            LoadedData.TobaccoPromotionBrandsJTI = LoadConfigAttribute("Tobacco Promotion Brands JTI", "");
            // Account fields load only while AccountLoaded is false. PopulateEAIVSettings runs
            // right after, whether or not that load succeeded. When the account is already loaded
            // it is skipped, so the age-restricted flags keep their earlier values.
            if (LoadedData.AccountLoaded == false)
            {
                await LoadAccountFields();
                PopulateEAIVSettings();
            }
            StaticUtilities.Has21Plus();

            // Faq + Terms
            LoadedData.AccountWebsiteUrl = LoadConfigAttribute("Account Website Url", "");
            LoadedData.CareersUrl = LoadConfigAttribute("Careers URL", "");
            LoadedData.FacebookUrl = LoadConfigAttribute("Facebook URL", "");
            LoadedData.WashClubUrl = LoadConfigAttribute("Wash Club Url", "");
            LoadedData.CustomUrls = LoadConfigAttribute("Custom Urls", "");
            LoadedData.TermsUrl = LoadConfigAttribute("Terms Url", "https://portal.rewards.example/program/terms_conditions.htm");
            LoadedData.FaqUrl = LoadConfigAttribute("FAQ Url", "https://portal.rewards.example/program/faq.htm");
            LoadedData.HelpPhone = LoadConfigAttribute("Help Phone", "18005550100");
            LoadedData.HelpEmail = LoadConfigAttribute("Help Email", "help@rewards.example");
            LoadedData.HelpResponseDays = Convert.ToInt32(LoadConfigAttribute("Help Response Days", "1"));

            // More Links
            LoadedData.MoreLinksUrlWebsite = LoadConfigAttribute("More Links Url - Website", LoadedData.AccountWebsiteUrl);
            LoadedData.MoreLinksUrlCareers = LoadConfigAttribute("More Links Url - Careers", LoadedData.CareersUrl);
            LoadedData.MoreLinksUrlCarWashClub = LoadConfigAttribute("More Links Url - Car Wash Club", LoadedData.WashClubUrl);
            LoadedData.MoreLinksUrlDeli = LoadConfigAttribute("More Links Url - Deli", "");
            LoadedData.MoreLinksUrlDelivery = LoadConfigAttribute("More Links Url - Delivery", "");
            LoadedData.MoreLinksUrlVroomDelivery = LoadConfigAttribute("More Links Url - Vroom Delivery", "");
            LoadedData.MoreLinksUrlFacebook = LoadConfigAttribute("More Links Url - Facebook", LoadedData.FacebookUrl);
            LoadedData.MoreLinksSortWebsite = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Website", "0"));
            LoadedData.MoreLinksSortCareers = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Careers", "0"));
            LoadedData.MoreLinksSortCarWashClub = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Car Wash Club", "0"));
            LoadedData.MoreLinksSortDeli = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Deli", "0"));
            LoadedData.MoreLinksSortDelivery = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Delivery", "0"));
            LoadedData.MoreLinksSortVroomDelivery = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Vroom Delivery", "0"));
            LoadedData.MoreLinksSortFacebook = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Facebook", "0"));
            LoadedData.MoreLinksSortProfile = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Profile", "0"));
            LoadedData.MoreLinksSortTransactions = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Transactions", "0"));
            LoadedData.MoreLinksSortAgeRestricted = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Age Restricted", "0"));
            LoadedData.MoreLinksSortNotificationSettings = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Notification Settings", "0"));
            LoadedData.MoreLinksSortFeedback = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Feedback", "0"));
            LoadedData.MoreLinksSortHelp = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Help", "0"));
            LoadedData.MoreLinksSortShare = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Share", "0"));
            LoadedData.MoreLinksSortTermsConditions = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Terms and Conditions", "0"));
            LoadedData.MoreLinksSortCustomUrls = Convert.ToInt32(LoadConfigAttribute("More Links Sort - Custom Urls", "0"));
            
            // Other (non-importantish) vars
            LoadedData.CarWashCardImage = LoadConfigAttribute("Car Wash Card Image", "");
            LoadedData.MaxFuelRedemptionCount = Convert.ToInt32(LoadConfigAttribute("Max Fuel Redemption Count", "0"));
            LoadedData.MaxNonFuelRedemptionCount = Convert.ToInt32(LoadConfigAttribute("Max NonFuel Redemption Count", "0"));
        }

        /// <summary>
        /// Returns the stored value when the key exists and the default otherwise. If
        /// configAttributes is still null, ContainsKey throws and the catch also returns the
        /// default, so this helper never throws.
        /// </summary>
        private static string LoadConfigAttribute(string key, string defaultValue)
        {
            try
            {
                return LoadedData.configAttributes.ContainsKey(key) ? LoadedData.configAttributes[key] : defaultValue;
            }
            catch
            {
                return defaultValue;
            }            
        }

        /// <summary>
        /// Parses the stored string with Color.FromRgba and, on success, saves the raw string in
        /// DeviceSpecRepo under "COLOR_HEX_" plus the key, whether or not useSqliteBackup is set. A
        /// missing key (the indexer throws) or any failure in parsing or saving lands in the catch.
        /// With useSqliteBackup, the catch tries the copy saved by an earlier successful load
        /// before returning DefaultColor.
        /// </summary>
        private static Microsoft.Maui.Graphics.Color LoadConfigAttributeColor(string key, Microsoft.Maui.Graphics.Color DefaultColor, bool useSqliteBackup = false)
        {
            Microsoft.Maui.Graphics.Color toReturn;
            try
            {
                var value = LoadedData.configAttributes[key];
                toReturn = Microsoft.Maui.Graphics.Color.FromRgba(value);
                App.DeviceSpecRepo.UpSertDeviceSpec("COLOR_HEX_" + key, value);
            }
            catch
            {
                StaticUtilities.DebugMessage("Warning: Failed to Load Color '" + key + "' from ConfigAttributes");
                if (useSqliteBackup && App.DeviceSpecRepo.TryGetDeviceSpecValue("COLOR_HEX_" + key, out var backupValue))
                {
                    StaticUtilities.DebugMessage("Color '" + key + "' Loaded from DeviceSpec repository backup");
                    toReturn = Microsoft.Maui.Graphics.Color.FromRgba(backupValue);
                }
                else
                {
                    // Failed AND Fallback Backup
                    StaticUtilities.DebugMessage("Error: Failed to Load Color '" + key + "' from Config Attributes");
                    toReturn = DefaultColor;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// The default is passed down as "y" or "n", so an absent key yields it. The value is
        /// lowercased and only "y" or "yes" count as true, so "Y" and "Yes" are true while "true"
        /// or "1" are false. An empty stored value keeps defaultValue.
        /// </summary>
        private static bool LoadConfigAttributeBool(string key, bool defaultValue = false)
        {
            var toReturn = defaultValue;
            string value = LoadConfigAttribute(key, (defaultValue ? "y" : "n")).ToLower();
            if (!string.IsNullOrEmpty(value))
            {
                toReturn = (value == "y" || value == "yes");
            }
            
            return toReturn;
        }

        /// <summary>
        /// Both requests use ConfigureAwait(false), so the assignments after them may run off the
        /// main thread.
        /// </summary>
        public static async Task LoadRegistrationFields()
        {
            // Registration Fields
            var inputField = await SharedClient.SelectRegistrationFields().ConfigureAwait(false);
            InputValidator.InputField = inputField; // Static class used all around the app, don't delete

            // Registration Passwords
            var passwordRequirementItem = await SharedClient.GetCardPasswordRequirements().ConfigureAwait(false);
            // A null requirement item leaves any earlier password regex and instructions
            // unchanged.
            if (passwordRequirementItem != null)
            {
                LoadedData.MobilePasswordRegex = passwordRequirementItem.CardPasswordRegex;
                LoadedData.MobilePasswordInstructions = passwordRequirementItem.CardPasswordDescription;
            }
            // End Registration Passwords

            GC.Collect();
        }
        
        /// <summary>
        /// Synchronous: GetAwaiter().GetResult() blocks the calling thread until the request
        /// completes. Returns 1 on success, where a null result becomes an empty list. Returns -1
        /// after any exception, with initialLocations reset to an empty list and no refresh message
        /// sent. GC.Collect runs in finally on both paths.
        /// </summary>
        public static int LoadLocations(int cardId, int accountId, string? keyword, double latitude, double longitude)
        {
            int toReturn = -1;
            try
            {
                LoadedData.initialLocations = SharedClient.GetLocations(cardId, accountId, keyword, latitude, longitude, 1).GetAwaiter().GetResult() ?? new List<SyrenoAppLocation>();
                // Sent only after initialLocations has been replaced, so listeners read the new
                // list.
                WeakReferenceMessenger.Default.Send(new RefreshLoadedLocations());
                toReturn = 1;

            }
            catch (Exception e)
            {
                StaticUtilities.DebugMessage(e.Message);
                LoadedData.initialLocations = new List<SyrenoAppLocation>();
                toReturn = -1;
            }
            finally
            {
                GC.Collect();
            }
            return toReturn;
        }

        /// <summary>
        /// Overload that searches with an empty keyword.
        /// </summary>
        public static async Task LoadLocationsTalrizo(string latitude, string longitude, int page)
        {
            await LoadLocationsTalrizo("", latitude, longitude, page).ConfigureAwait(false);

        }

        /// <summary>
        /// Paging is driven by state: while locationsTalrizo is null, the first response becomes
        /// the list as is (possibly null) and no refresh message is sent. After that, each
        /// non-empty page is appended and RefreshLoadedLocations is sent. A new search needs the
        /// list set back to null, or its results add on to the old ones. Coordinates go through
        /// double.Parse, and any parse or request failure is only logged.
        /// </summary>
        public static async Task LoadLocationsTalrizo(string keyword, string latitude, string longitude, int page)
        {
            try
            {
                if (LoadedData.locationsTalrizo == null) //First load (possibly first of multiple loads)
                {
                    LoadedData.locationsTalrizo = await SharedClient.GetLocationsTalrizo(keyword, double.Parse(latitude), double.Parse(longitude), page).ConfigureAwait(false);
                }
                else //Subsequent loads, additional location data appended to loaded locations
                {
                    List<SyrenoAppLocation>? locations = await SharedClient.GetLocationsTalrizo(keyword, double.Parse(latitude), double.Parse(longitude), page);
                    if (locations != null && locations.Count > 0)
                    {
                        LoadedData.locationsTalrizo.AddRange(locations);
                        WeakReferenceMessenger.Default.Send(new RefreshLoadedLocations());
                    }
                }
            }
            catch (Exception e)
            {
                StaticUtilities.DebugMessage(e.Message);
            }
            GC.Collect();
        }

        public static async Task LoadLocationsCYROTOR(string latitude, string longitude, int page)
        {
            await LoadLocationsCYROTOR("", latitude, longitude, page).ConfigureAwait(false);
        }

        /// <summary>
        /// Same paging rules as the Talrizo loader, over LoadedData.locationsCYROTOR and
        /// GetLocationsCYROTOR.
        /// </summary>
        public static async Task LoadLocationsCYROTOR(string keyword, string latitude, string longitude, int page)
        {
            try
            {
                if (LoadedData.locationsCYROTOR == null) //First load (possibly first of multiple loads)
                {
                    LoadedData.locationsCYROTOR = await SharedClient.GetLocationsCYROTOR(keyword, double.Parse(latitude), double.Parse(longitude), page).ConfigureAwait(false);
                }
                else //Subsequent loads, additional location data appended to loaded locations
                {
                    List<SyrenoAppLocation>? locations = await SharedClient.GetLocationsCYROTOR(keyword, double.Parse(latitude), double.Parse(longitude), page);
                    if (locations != null && locations.Count > 0)
                    {
                        LoadedData.locationsCYROTOR.AddRange(locations);
                        WeakReferenceMessenger.Default.Send(new RefreshLoadedLocations());
                    }
                }
            }
            catch (Exception e)
            {
                StaticUtilities.DebugMessage(e.Message);
            }
            GC.Collect();
        }

        /// <summary>
        /// Returns false when the request yields null or no items, or throws; otherwise true. Once
        /// configAttributes is set, later calls still fetch but keep the existing values and skip
        /// unpacking.
        /// </summary>
        public static async Task<bool> LoadConfigAttributes()
        {
            try
            {
                // Important things
                var attributes = await SharedClient.GetConfigAttributes().ConfigureAwait(false);
                if (attributes == null || !attributes.Any())
                {
                    return false;
                }

                if (LoadedData.configAttributes == null)
                {
                    LoadedData.configAttributes = attributes;

                    // Unpacking writes Application resources, so it is marshalled to the main
                    // thread and awaited before returning.
                    await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync((
                        async () =>
                        {
                            await DataLoader.UnpackConfigAttributes();    
                        }));
                    GC.Collect();
                }

                return true;
            }
            catch (Exception e)
            {
                StaticUtilities.DebugMessage(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the first row for StaticAccountIdString into the account flags; DBNull fields
        /// become "" through ToString. TalrizoRdcId is cleared first and filled only with a
        /// non-null, non-zero id. AccountLoaded is set only after a row is read, so a missing row
        /// or an exception returns false and the next unpack tries again. An exception midway can
        /// leave some fields already updated.
        /// </summary>
        public static async Task<bool> LoadAccountFields()
        {
            try
            {
                var dt = await SharedClient.SelectAccountIDByAccountID(StaticUtilities.StaticAccountIdString);
                if (dt != null && dt.Rows.Count > 0)
                {
                    LoadedData.CyrotorDppLevel = dt.Rows[0]["cyrotor_dpp_level"].ToString();
                    LoadedData.CyrotorRbdsCode = dt.Rows[0]["cyrotor_rbds_code"].ToString();
                    LoadedData.CyrotorSingleSignOn = dt.Rows[0]["cyrotor_sso_flag"].ToString();
                    LoadedData.EaivVerified = dt.Rows[0]["eaiv_verified_flag"].ToString();
                    LoadedData.EaivEnabled = dt.Rows[0]["eaiv_enabled_flag"].ToString();
                    LoadedData.OdaEnabled = dt.Rows[0]["oda_enabled_flag"].ToString();
                    LoadedData.TalrizoRdcId = "";
                    // Case-insensitive y/yes test, the same rule LoadConfigAttributeBool applies
                    // to config values.
                    LoadedData.ExcludeSyrenoPromotions = dt.Rows[0]["exclude_syreno_promotions"].ToString().ToLower() == "y" || dt.Rows[0]["exclude_syreno_promotions"].ToString().ToLower() == "yes";

                    int? talrizoRDCId = await SharedClient.SelectTalrizoRDCByAccountID(StaticUtilities.StaticAccountIdString);
                    if (talrizoRDCId != null)
                    {
                        if (talrizoRDCId != 0)
                        {
                            LoadedData.TalrizoRdcId = talrizoRDCId.ToString();
                        }
                    }
                    LoadedData.AccountLoaded = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Each HasX flag is true when its brand string has at least two characters; a null string
        /// gives false through the null-conditional comparison. HasTobacco starts from ShowTobacco
        /// and is forced false unless the raw Show Tobacco value is y/yes or some brand string
        /// qualifies. E.g. with Show Tobacco absent and every brand string "", the result is false;
        /// the same with Show Tobacco "Yes" stays true; Show Tobacco "n" is false from the start.
        /// </summary>
        public static void PopulateEAIVSettings()
        {
            // The chained assignment writes the EaivSettings flag and a local copy in one step.
            bool hasCYROTOR = LoadedData.EaivSettings.HasCYROTOR = LoadedData.TobaccoPromotionBrandsCYROTOR?.Length > 1;
            bool hasTalrizo = LoadedData.EaivSettings.HasTalrizo = LoadedData.TobaccoPromotionBrands?.Length > 1;
            bool hasITG = LoadedData.EaivSettings.HasITG = LoadedData.TobaccoPromotionBrandsITG?.Length > 1;
            bool hasZyn = LoadedData.EaivSettings.HasZyn = LoadedData.TobaccoPromotionBrandsZyn?.Length > 1;
            bool hasJuul = LoadedData.EaivSettings.HasJuul = LoadedData.TobaccoPromotionBrandsJuul?.Length > 1;
            bool hasJTI = LoadedData.EaivSettings.HasJTI = LoadedData.TobaccoPromotionBrandsJTI?.Length > 1;

            // These direct Length reads need non-null brand strings; UnpackConfigAttributes sets
            // them to "" when their keys are absent.
            if(LoadedData.TobaccoPromotionBrands.Length < 2)
            {
                hasTalrizo = false;
            }

            if (LoadedData.TobaccoPromotionBrandsCYROTOR.Length < 2)
            {
                hasCYROTOR = false;
            }

            if (LoadedData.TobaccoPromotionBrandsITG.Length < 2)
            {
                hasITG = false;
            }

            if (LoadedData.TobaccoPromotionBrandsZyn.Length < 2)
            {
                hasZyn = false;
            }

            if (LoadedData.TobaccoPromotionBrandsJuul.Length < 2)
            {
                hasJuul = false;
            }

            if (LoadedData.TobaccoPromotionBrandsJTI.Length < 2)
            {
                hasJTI = false;
            }

            LoadedData.EaivSettings.HasTobacco = LoadedData.ShowTobacco;
            if (LoadedData.ShowTobaccoFlag.ToLower() != "y" && LoadedData.ShowTobaccoFlag.ToLower() != "yes"
                && hasTalrizo == false
                && hasCYROTOR == false
                && hasITG == false
                && hasZyn == false
                && hasJuul == false
                && hasJTI == false)
            {
                LoadedData.EaivSettings.HasTobacco = false;
            }

            // HasAlcohol simply mirrors ShowAlcohol, with no brand-based override.
            LoadedData.EaivSettings.HasAlcohol = LoadedData.ShowAlcohol;

        }
    }
}
