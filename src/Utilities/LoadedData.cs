/*
 * Holds app-wide settings and session state as static members that any code can read and replace:
 * colors, URLs, feature flags, sort positions, website prefixes, location lists and the current
 * user location. It contains no logic, and every value stays at its default until other code
 * assigns it. InputValidator reads MobilePasswordRegex from here when it checks a password.
 */
using Universal.Models;
using Universal.SqliteEntities;
using Universal.WebClients;
using Microsoft.Maui.Devices.Sensors;
using Newtonsoft.Json;

namespace Universal.Utilities
{
    public static class LoadedData
    {
        /// <summary>
        /// Regex.IsMatch uses this pattern without adding anchors, so it must include ^ and $
        /// itself if the whole password has to match. For example, a bare \d would accept "abc1".
        /// </summary>
        public static string? MobilePasswordRegex { get; set; }
        public static string? MobilePasswordInstructions { get; set; }
        public static Color PrimaryColor { get; set; }
        public static Color SecondaryColor { get; set; }
        public static Color LayoutHeaderTextColor { get; set; }
        public static Color LayoutHeaderColor { get; set; }
        public static bool MoreLinksBackgroundWhite { get; set; }
        public static Color HeaderButtonColor { get; set; }
        public static Color HeaderButtonTextColor { get; set; }
        public static Color LogoAlternateBackgroundColor { get; set; }
        public static string? TopicBase { get; set; }
        public static string? FeedbackEmail { get; set; }
        public static string? ExternalMobileUrl { get; set; }

        public static string? CardPrefix { get; set; }
        
        /// <summary>
        /// Declared non-nullable but has no initializer, so it holds null until assigned, and
        /// reading Length before then throws NullReferenceException.
        /// </summary>
        public static int[] ValidCardLengths { get; set; }
        public static string? TermsUrl { get; set; }
        public static string? FaqUrl { get; set; }
        
        public static string? HelpPhone { get; set; }
        public static string? HelpEmail { get; set; }
        /// <summary>
        /// Int and bool settings without an initializer, like this one, start at 0 or false until
        /// assigned.
        /// </summary>
        public static int HelpResponseDays { get; set; }
        public static bool ExcludeSyrenoPromotions { get; set; }
        public static string? TobaccoPromotionBrands { get; set; }
        public static string? TobaccoPromotionBrandsCYROTOR { get; set; }
        public static string? TobaccoPromotionBrandsITG { get; set; }
        public static string? TobaccoPromotionBrandsZyn { get; set; }
        public static string? TobaccoPromotionBrandsJTI { get; set; }
        public static string? TobaccoPromotionBrandsJuul { get; set; }
        public static string? TalrizoOdaBaseUrl { get; set; }
        public static bool ShowPoints { get; set; }
        public static bool AccountHasCards { get; set; }
        public static string? CareersUrl { get; set; }
        public static string? AccountWebsiteUrl { get; set; }
        public static string? WashClubUrl { get; set; }
        public static string? FacebookUrl { get; set; }
        public static string? CustomUrls { get; set; }
        public static string? SecondProgramId { get; set; }
        public static string? ExternalLinkUrl { get; set; }
        public static string? EmailTemplateId { get; set; }
        public static string? CarWashCardImage { get; set; }
        public static int MaxFuelRedemptionCount { get; set; }
        public static int MaxNonFuelRedemptionCount { get; set; }
        public static List<string>? RewardCardUrls { get; set; }
        public static List<string>? RewardCardBase64s { get; set; }
        public static string? ShareAppUrl { get; set; }
        public static string? ShareAppText { get; set; }
        public static string? RegistrationInstruction { get; set; }
        public static string? SignInRegisterBaseInstructions { get; set; }
        public static string? GreetingSubtext { get; set; }
        /// <summary>
        /// Every MoreLinksSort value starts at 0 until assigned, so any left unset share the same
        /// value.
        /// </summary>
        public static int MoreLinksSortCareers { get; set; }
        public static int MoreLinksSortCarWashClub { get; set; }
        public static int MoreLinksSortDeli { get; set; }
        public static int MoreLinksSortDelivery { get; set; }
        public static int MoreLinksSortVroomDelivery { get; set; }
        public static int MoreLinksSortFacebook { get; set; }
        public static int MoreLinksSortWebsite { get; set; }
        public static int MoreLinksSortProfile { get; set; }
        public static int MoreLinksSortTransactions { get; set; }

        public static int MoreLinksSortAgeRestricted { get; set; }
        public static int MoreLinksSortNotificationSettings { get; set; }
        public static int MoreLinksSortFeedback { get; set; }
        public static int MoreLinksSortHelp { get; set; }
        public static int MoreLinksSortShare { get; set; }
        public static int MoreLinksSortTermsConditions { get; set; }
        public static int MoreLinksSortCustomUrls { get; set; }
        public static string? MoreLinksUrlCareers { get; set; }
        public static string? MoreLinksUrlCarWashClub { get; set; }
        public static string? MoreLinksUrlDeli { get; set; }
        public static string? MoreLinksUrlDelivery { get; set; }
        public static string? MoreLinksUrlVroomDelivery { get; set; }
        public static string? MoreLinksUrlFacebook { get; set; }
        public static string? MoreLinksUrlWebsite { get; set; }
        public static bool AccountHasClubs { get; set; }
        public static bool AccountHasCoupons { get; set; }

        public static bool AccountHasForMeDeals { get; set; }
        public static int HomePromotionLimit { get; set; }
        public static bool IncludeTopDealsInNonCarousel { get; set; }
        public static string? AmenitiesSortOrder { get; set; }
        public static string? VisitTrackerTiers { get; set; }
        public static bool UseEAN13ExtraCheckDigit { get; set; }
        public static string? RequiredAppVersion { get; set; }
        public static bool ShowTobacco { get; set; }
        /// <summary>
        /// ShowTobacco is a bool while this flag is kept as text. They are separate members, and
        /// nothing here keeps them in step.
        /// </summary>
        public static string? ShowTobaccoFlag { get; set; }
        public static bool ShowAlcohol { get; set; }
        public static string? PPlusNotificationKeyword { get; set; }
        public static string? PPlusSuccessMessage { get; set; }
        /// <summary>
        /// The EAIV and ODA switches are stored as strings, not bools, so their values are text
        /// rather than true or false.
        /// </summary>
        public static string? EaivVerified { get; set; }
        public static string? EaivEnabled { get; set; }
        public static string? OdaEnabled { get; set; }
        public static string? TalrizoRdcId { get; set; }
        public static string? CyrotorRbdsCode { get; set; }
        public static string? CyrotorDppLevel { get; set; }
        public static string? CyrotorSingleSignOn { get; set; }
        public static bool CyrotorUseAllInApp { get; set; }
        /// <summary>
        /// The only setting here that starts true; it stays on until something assigns false.
        /// </summary>
        public static bool APILoggingEnabled { get; set; } = true;
        public static string? vuseWebsitePrefix { get; set; }
        public static string? veloWebsitePrefix { get; set; }
        public static string? camelWebsitePrefix { get; set; }
        public static string? newportWebsitePrefix { get; set; }
        public static string? pallmallWebsitePrefix { get; set; }
        public static string? luckystrikeWebsitePrefix { get; set; }
        public static string? americanspiritWebsitePrefix { get; set; }
        public static string? grizzlyWebsitePrefix { get; set; }
        public static string? koolWebsite { get; set; }
        public static string? winstonWebsite { get; set; }
        public static string? maverickWebsite { get; set; }
        public static string? zynWebsite { get; set; }
        public static string? juulWebsite { get; set; }
        public static string? LDWebsite { get; set; }
        public static string? marlboroWebsitePrefix { get; set; }
        public static string? copenhagenWebsitePrefix { get; set; }
        public static string? skoalWebsitePrefix { get; set; }
        public static string? lmWebsitePrefix { get; set; }
        public static string? blackandmildWebsitePrefix { get; set; }
        public static string? ldcigarettesWebsitePrefix { get; set; }
        public static string? AgeVerifyWording { get; set; }
        public static bool TestUserLogin { get; set; } = false;
        /// <summary>
        /// Declared non-nullable yet initialized to null, so readers must expect null until a list
        /// is assigned.
        /// </summary>
        public static List<SyrenoAppLocation> initialLocations { get; set; } = null;
        /// <summary>
        /// These are public static fields rather than properties, so any code can replace the list
        /// references, and each stays null until assigned. Each list is a separate reference, and
        /// assigning one does not fill another.
        /// </summary>
        public static List<SyrenoAppLocation> locationsTalrizo = null;
        public static List<SyrenoAppLocation> filteredLocationsTalrizo = null; 
        public static List<SyrenoAppLocation> locationsCYROTOR = null;
        public static List<SyrenoAppLocation> filteredLocationsCYROTOR = null;
        /// <summary>
        /// Location comes from Microsoft.Maui.Devices.Sensors. The field is null until a value is
        /// stored.
        /// </summary>
        public static Location userLocation = null;
        /// <summary>
        /// Null until assigned, so it needs a null check before indexing.
        /// </summary>
        public static Dictionary<string, string> configAttributes = null;
        /// <summary>
        /// Starts as an empty string rather than null, unlike most string settings here.
        /// </summary>
        public static string CompanyWebsiteUrl = "";
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check, although the
        /// nullable type allows null to be assigned later.
        /// </summary>
        public static List<string>? AlternateHomeLogoBase64s { get; set; } = new List<string>();
        /// <summary>
        /// Starts false, and nothing in this class changes it.
        /// </summary>
        public static bool AccountLoaded { get; set; } = false;
        /// <summary>
        /// Starts as the text "0", not a number.
        /// </summary>
        public static string UserCarWashPromoLevel = "0";
        /// <summary>
        /// Starts as a fresh EAIVSettings instance, so its members can be read without a null check
        /// before anything else is assigned.
        /// </summary>
        public static EAIVSettings EaivSettings { get; set; } = new EAIVSettings();
    }
}
