/*
 * Wraps each back-end call as a one-line static method that hands its arguments to Post. Post
 * serializes the arguments with Newtonsoft.Json, posts them to the API base plus "api/" plus the
 * method name, and deserializes the reply into the requested type. Routes come from nameof, so
 * renaming a method changes the route it calls. Anonymous objects take their JSON property names
 * from the parameter names, so renaming a parameter changes the payload. All calls share one
 * HttpClient; error statuses and timeouts reach the caller as exceptions, and an empty body yields
 * the type's default.
 */
using System.Data;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using PatronPoints.Net;
using Universal.Enums;
using Universal.Models;
using static Universal.Utilities.InputValidator;

namespace Universal.WebClients
{
    /// <summary>
    /// The loyalty back end's client: each call posts its arguments as JSON to the route named after it
    /// and reads the JSON answer. The base addresses are settings read at start.
    /// </summary>
    public static class SharedClient
    {
        /// <summary>
        /// Each base address is read once when the class initialises, from an environment variable
        /// or the default. Post reads _secureWebApiUrl on every call, so assigning the public field
        /// redirects all later calls.
        /// </summary>
        public static string _secureWebApiUrl = Setting("UNIVERSAL_API_URL", "https://secureapi.loyalty.example/");
        public static string _imageUrl = Setting("UNIVERSAL_IMAGE_URL", "https://images.loyalty.example/");
        public static string _passwordManager = Setting("UNIVERSAL_PASSWORD_URL", "https://password.loyalty.example/");

        /// <summary>
        /// One shared instance reuses connections across calls. The 30-second timeout covers each
        /// whole request, and exceeding it throws.
        /// </summary>
        private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

        private static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            // Normalises the trailing slash, so a value ending in "//" or in no slash ends in
            // exactly one "/". An unset or empty variable returns the default unchanged.
            return string.IsNullOrEmpty(value) ? defaultValue : value.TrimEnd('/') + "/";
        }

        private static async Task<T> Post<T>(string method, object arguments)
        {
            // The body is the argument object as UTF-8 JSON. Model arguments keep their own
            // property names, and anonymous ones use the parameter names.
            using var content = new StringContent(JsonConvert.SerializeObject(arguments), Encoding.UTF8, "application/json");
            // ConfigureAwait(false) lets this method continue off the UI thread. Callers that
            // await from a view model still resume on their own context.
            using var response = await _httpClient.PostAsync(_secureWebApiUrl + "api/" + method, content).ConfigureAwait(false);
            // A non-success status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // An empty body gives default(T): null for lists and models, false for bool and 0 for
            // int. RegisterVM treats a null member as a failed registration.
            return string.IsNullOrEmpty(body) ? default : JsonConvert.DeserializeObject<T>(body);
        }

        /// <summary>
        /// The untyped form deserializes any reply as object and discards it, so only a failure
        /// status or timeout is visible to the caller.
        /// </summary>
        private static Task Post(string method, object arguments) => Post<object>(method, arguments);

        // Bootstrap, device and configuration
        public static Task<bool> PingApi() => Post<bool>(nameof(PingApi), new { });
        /// <summary>
        /// The account id is read from StaticUtilities at each call, not captured when the class
        /// initialises.
        /// </summary>
        public static Task<Dictionary<string, string>> GetConfigAttributes() => Post<Dictionary<string, string>>(nameof(GetConfigAttributes), new { accountId = Utilities.StaticUtilities.StaticAccountIdInt });
        /// <summary>
        /// Newtonsoft's built-in DataTable converter reads a JSON array of row objects into rows
        /// and columns.
        /// </summary>
        public static Task<DataTable> SelectAccountIDByAccountID(string accountId) => Post<DataTable>(nameof(SelectAccountIDByAccountID), new { accountId });
        /// <summary>
        /// The nullable result lets a JSON null reply come back as null instead of failing.
        /// </summary>
        public static Task<int?> SelectTalrizoRDCByAccountID(string accountId) => Post<int?>(nameof(SelectTalrizoRDCByAccountID), new { accountId });
        /// <summary>
        /// The JSON object's keys must convert to ReqType values for the dictionary to deserialize.
        /// </summary>
        public static Task<Dictionary<ReqType, RegistrationField>> SelectRegistrationFields() => Post<Dictionary<ReqType, RegistrationField>>(nameof(SelectRegistrationFields), new { programId = Utilities.StaticUtilities.StaticProgramIdInt });
        public static Task<CardPasswordRequirements> GetCardPasswordRequirements() => Post<CardPasswordRequirements>(nameof(GetCardPasswordRequirements), new { programId = Utilities.StaticUtilities.StaticProgramIdInt });
        /// <summary>
        /// The returned int is the device id that UpdateDeviceInfo, RegisterForInstallMessages and
        /// GetNotifications take.
        /// </summary>
        public static Task<int> RegisterDevice(string token, string androidId) => Post<int>(nameof(RegisterDevice), new { token, androidId });
        public static Task UpdateDeviceInfo(string token, int deviceId) => Post(nameof(UpdateDeviceInfo), new { token, deviceId });
        public static Task RegisterForInstallMessages(int deviceId) => Post(nameof(RegisterForInstallMessages), new { deviceId });
        /// <summary>
        /// Model arguments like these are posted as they are, so their property names are the
        /// body's fields.
        /// </summary>
        public static Task SendApiErrorLog(ErrorMessage message) => Post(nameof(SendApiErrorLog), message);
        public static Task UpdateDigitalDataReportingInformation(DigitalDataReportingInfo info) => Post(nameof(UpdateDigitalDataReportingInformation), info);

        // Members, account and notifications
        public static Task<CardMemberUser> ValidatePostGresCredentials(ValidateCardRequest request) => Post<CardMemberUser>(nameof(ValidatePostGresCredentials), request);
        public static Task<CardMemberUser> ValidatePostGresCredentialsPreCheck(ValidateCardRequest request) => Post<CardMemberUser>(nameof(ValidatePostGresCredentialsPreCheck), request);
        public static Task<CardMemberUser> GetCustomerAnyProgram(string phoneNumber, string password) => Post<CardMemberUser>(nameof(GetCustomerAnyProgram), new { phoneNumber, password });
        /// <summary>
        /// RegisterVM inserts the device-member pair when this returns less than 1.
        /// </summary>
        public static Task<int> SignInDeviceLoyaltyMember(DeviceLoyaltyMember member) => Post<int>(nameof(SignInDeviceLoyaltyMember), member);
        public static Task InsertDeviceLoyaltyMember(DeviceLoyaltyMember member) => Post(nameof(InsertDeviceLoyaltyMember), member);
        public static Task<int> SignOutDeviceLoyaltyMember(DeviceLoyaltyMember member) => Post<int>(nameof(SignOutDeviceLoyaltyMember), member);
        public static Task<int> SelectProgramIdByCardNumber(string cardNumber) => Post<int>(nameof(SelectProgramIdByCardNumber), new { cardNumber });
        public static Task<DataTable> ValidateCustomerAlternateId(string alternateIdAndProgram) => Post<DataTable>(nameof(ValidateCustomerAlternateId), new { alternateIdAndProgram });
        /// <summary>
        /// The result is the reply body deserialized as a JSON string.
        /// </summary>
        public static Task<string> SendForgotPasswordEmail(SendForgotPasswordEmail request) => Post<string>(nameof(SendForgotPasswordEmail), request);
        public static Task InsertEmail(Models.Email email) => Post(nameof(InsertEmail), email);
        public static Task<List<SyrenoAppNotification>> GetNotifications(int accountId, int deviceId) => Post<List<SyrenoAppNotification>>(nameof(GetNotifications), new { accountId, deviceId });
        public static Task<string> GetCurrentPoints(string cardNumber) => Post<string>(nameof(GetCurrentPoints), new { cardNumber });
        public static Task<List<string>> AlternativeHomeLogoBase64(int cardId) => Post<List<string>>(nameof(AlternativeHomeLogoBase64), new { cardId });
        public static Task<List<string>> GetRewardCardBase64(int cardId) => Post<List<string>>(nameof(GetRewardCardBase64), new { cardId });
        public static Task<DeliveryToken> GetDeliveryToken(string cardNumber) => Post<DeliveryToken>(nameof(GetDeliveryToken), new { cardNumber });
        /// <summary>
        /// RegisterVM treats a reply without a card number as failure.
        /// </summary>
        public static Task<CardMemberUser> RegisterCustomer(ProfileInput profile) => Post<CardMemberUser>(nameof(RegisterCustomer), profile);
        /// <summary>
        /// Both arguments go into one object, so the body has custId at the top level with the
        /// profile nested under "profile".
        /// </summary>
        public static Task<bool> UpdateCustomer(string custId, ProfileInput profile) => Post<bool>(nameof(UpdateCustomer), new { custId, profile });

        // Deals, wallet and coupons
        public static Task<List<SyrenoAppDeal>> GetTopDeals(int cardId, int accountId, bool tobaccoVerified, bool alcoholVerified) => Post<List<SyrenoAppDeal>>(nameof(GetTopDeals), new { cardId, accountId, tobaccoVerified, alcoholVerified });
        public static Task<List<SyrenoAppDeal>> GetHomePromotions(int cardId, bool tobaccoVerified, bool alcoholVerified) => Post<List<SyrenoAppDeal>>(nameof(GetHomePromotions), new { cardId, tobaccoVerified, alcoholVerified });
        public static Task<List<SyrenoAppDeal>> GetWalletDeals(int cardId, int accountId) => Post<List<SyrenoAppDeal>>(nameof(GetWalletDeals), new { cardId, accountId });
        public static Task<List<SyrenoAppDeal>> GetWalletCoupons(int cardId, int accountId) => Post<List<SyrenoAppDeal>>(nameof(GetWalletCoupons), new { cardId, accountId });
        /// <summary>
        /// Unlike its wallet neighbours, this call sends only the card id.
        /// </summary>
        public static Task<List<SyrenoAppDeal>> GetWalletForMeDeals(int cardId) => Post<List<SyrenoAppDeal>>(nameof(GetWalletForMeDeals), new { cardId });
        /// <summary>
        /// Redemptions and clubs are keyed by card number rather than card id.
        /// </summary>
        public static Task<List<SyrenoAppRedemption>> GetWalletRedemptions(string cardNumber) => Post<List<SyrenoAppRedemption>>(nameof(GetWalletRedemptions), new { cardNumber });
        public static Task<List<SyrenoAppClub>> GetWalletClubs(string cardNumber) => Post<List<SyrenoAppClub>>(nameof(GetWalletClubs), new { cardNumber });
        /// <summary>
        /// cardId is a string here and is serialized as a JSON string, while most other calls send
        /// it as a number.
        /// </summary>
        public static Task InsertWalletPromotion(string cardId, int dealId, DealTypes dealType) => Post(nameof(InsertWalletPromotion), new { cardId, dealId, dealType });
        public static Task DeleteWalletPromotion(string cardId, int dealId, DealTypes dealType) => Post(nameof(DeleteWalletPromotion), new { cardId, dealId, dealType });
        /// <summary>
        /// The request model is posted as-is, and the reply is a single deal.
        /// </summary>
        public static Task<SyrenoAppDeal> GetDealDetails(DealDetailParam request) => Post<SyrenoAppDeal>(nameof(GetDealDetails), request);
        public static Task<int> UseCoupon(PromotionInteraction interaction) => Post<int>(nameof(UseCoupon), interaction);
        public static Task ProprietaryUseCoupon(CouponUsageProprietary usage) => Post(nameof(ProprietaryUseCoupon), usage);
        public static Task<List<PromotionInteraction>> GetCouponUsageByPromotion(int couponId, int deviceId) => Post<List<PromotionInteraction>>(nameof(GetCouponUsageByPromotion), new { couponId, deviceId });
        /// <summary>
        /// The request and response models define the fields on each side.
        /// </summary>
        public static Task<RedemptionUsageResponse> UseInstantRedemption(RedemptionUsageRequest request) => Post<RedemptionUsageResponse>(nameof(UseInstantRedemption), request);
        public static Task<List<SyrenoAppDeal>> GetQueuedDeals(int accountId) => Post<List<SyrenoAppDeal>>(nameof(GetQueuedDeals), new { accountId });
        public static Task<VisitTracker> GetVisitTrackerInfo(int cardId) => Post<VisitTracker>(nameof(GetVisitTrackerInfo), new { cardId });
        public static Task<TalrizoDigitalAsset> GetTalrizoDigitalAssetByCardNumber(string cardNumber) => Post<TalrizoDigitalAsset>(nameof(GetTalrizoDigitalAssetByCardNumber), new { cardNumber });

        // Rewards tab
        public static Task<List<SyrenoAppDeal>> GetDeals(int cardId, int accountId, string search, int page) => Post<List<SyrenoAppDeal>>(nameof(GetDeals), new { cardId, accountId, search, page });
        public static Task<List<SyrenoAppDeal>> GetCoupons(int cardId, int accountId, string search, int page) => Post<List<SyrenoAppDeal>>(nameof(GetCoupons), new { cardId, accountId, search, page });
        public static Task<List<SyrenoAppDeal>> GetForMeDeals(int cardId, string search, int page) => Post<List<SyrenoAppDeal>>(nameof(GetForMeDeals), new { cardId, search, page });
        public static Task<List<SyrenoAppClub>> GetClubs(string cardNumber, string search, int page) => Post<List<SyrenoAppClub>>(nameof(GetClubs), new { cardNumber, search, page });
        /// <summary>
        /// Clubs and redemptions are keyed by card number, like their wallet versions.
        /// </summary>
        public static Task<List<SyrenoAppRedemption>> GetRedemptions(string cardNumber, string search, int page) => Post<List<SyrenoAppRedemption>>(nameof(GetRedemptions), new { cardNumber, search, page });

        // Age-restricted offers
        public static Task<List<SyrenoAppDeal>> GetAgeRestrictedDeals(string search, int page) => Post<List<SyrenoAppDeal>>(nameof(GetAgeRestrictedDeals), new { search, page });
        /// <summary>
        /// Here cardId is a string and comes after the search text in the body.
        /// </summary>
        public static Task<List<SyrenoAppDeal>> GetProprietaryAgeRestrictedDeals(string search, string cardId, int page) => Post<List<SyrenoAppDeal>>(nameof(GetProprietaryAgeRestrictedDeals), new { search, cardId, page });
        public static Task<List<SyrenoAppDeal>> GetAgeRestrictedCoupons(int cardId, string cardNumber, int accountId, int page, string search) => Post<List<SyrenoAppDeal>>(nameof(GetAgeRestrictedCoupons), new { cardId, cardNumber, accountId, page, search });
        public static Task<List<SyrenoAppClub>> GetAgeRestrictedClubs(string cardNumber, int page) => Post<List<SyrenoAppClub>>(nameof(GetAgeRestrictedClubs), new { cardNumber, page });
        public static Task<List<SyrenoAppRedemption>> GetAgeRestrictedRedemptions(string cardNumber, int page) => Post<List<SyrenoAppRedemption>>(nameof(GetAgeRestrictedRedemptions), new { cardNumber, page });
        public static Task<List<SyrenoAppDeal>> GetAgeRestrictedRebates(string search, string cardId, int page) => Post<List<SyrenoAppDeal>>(nameof(GetAgeRestrictedRebates), new { search, cardId, page });
        /// <summary>
        /// This call takes only search text and no page number.
        /// </summary>
        public static Task<List<SyrenoAppDeal>> GetAgeRestrictedLfpDeals(string search) => Post<List<SyrenoAppDeal>>(nameof(GetAgeRestrictedLfpDeals), new { search });

        // Locations
        public static Task<List<SyrenoAppLocation>> GetLocations(int cardId, int accountId, string keyword, double latitude, double longitude, int page) => Post<List<SyrenoAppLocation>>(nameof(GetLocations), new { cardId, accountId, keyword, latitude, longitude, page });
        public static Task<List<SyrenoAppLocation>> GetLocationsTalrizo(string keyword, double latitude, double longitude, int page) => Post<List<SyrenoAppLocation>>(nameof(GetLocationsTalrizo), new { keyword, latitude, longitude, page });
        public static Task<List<SyrenoAppLocation>> GetLocationsCYROTOR(string keyword, double latitude, double longitude, int page) => Post<List<SyrenoAppLocation>>(nameof(GetLocationsCYROTOR), new { keyword, latitude, longitude, page });
        /// <summary>
        /// Wallet stores are requested with the member's coordinates but no page number.
        /// </summary>
        public static Task<List<SyrenoAppLocation>> GetWalletLocations(int cardId, int accountId, double latitude, double longitude) => Post<List<SyrenoAppLocation>>(nameof(GetWalletLocations), new { cardId, accountId, latitude, longitude });
        /// <summary>
        /// Adding and removing favourite stores goes through these two calls, keyed by numeric card
        /// and store ids.
        /// </summary>
        public static Task InsertWalletStore(int cardId, int storeId) => Post(nameof(InsertWalletStore), new { cardId, storeId });
        public static Task DeleteWalletStore(int cardId, int storeId) => Post(nameof(DeleteWalletStore), new { cardId, storeId });
        public static Task<SyrenoAppStoreDetail> GetStoreDetailsByStoreId(int storeId, int cardId) => Post<SyrenoAppStoreDetail>(nameof(GetStoreDetailsByStoreId), new { storeId, cardId });
        /// <summary>
        /// The zip code is sent as a string, so leading zeros are kept.
        /// </summary>
        public static Task<ZipCodeCoordinate> GetCoordinatesByZipcode(string zipCode) => Post<ZipCodeCoordinate>(nameof(GetCoordinatesByZipcode), new { zipCode });

        // Age verification records
        public static Task<DataTable> SelectTalrizoEAIVCustByModel(TalrizoEAIVCust model) => Post<DataTable>(nameof(SelectTalrizoEAIVCustByModel), model);
        /// <summary>
        /// Returns an int from the server, unlike the Cyrotor update below, which returns nothing.
        /// </summary>
        public static Task<int> UpdateTalrizoEAIVCustByModel(TalrizoEAIVCust model) => Post<int>(nameof(UpdateTalrizoEAIVCustByModel), model);
        public static Task<DataTable> SelectCyrotorAgeVerificationCustByModel(CyrotorAgeVerificationCust model) => Post<DataTable>(nameof(SelectCyrotorAgeVerificationCustByModel), model);
        public static Task UpdateCyrotorAgeVerificationCustByModel(CyrotorAgeVerificationCust model) => Post(nameof(UpdateCyrotorAgeVerificationCustByModel), model);
        /// <summary>
        /// The id is sent as a string.
        /// </summary>
        public static Task<TalrizoOdaRdc> SelectTalrizoRdcById(string rdcId) => Post<TalrizoOdaRdc>(nameof(SelectTalrizoRdcById), new { rdcId });

        // Transactions
        public static Task<List<SyrenoAppTransaction>> GetTransactions(int cardId, DateTime? start = null, DateTime? end = null) => Post<List<SyrenoAppTransaction>>(nameof(GetTransactions), new { cardId, start, end });
        /// <summary>
        /// Details are fetched per transaction id.
        /// </summary>
        public static Task<List<TransactionDetail>> GetTransactionDetails(int transactionId) => Post<List<TransactionDetail>>(nameof(GetTransactionDetails), new { transactionId });
    }
}
