/*
 * Holds app-wide constants and helper routines. Much of it persists user and age-verification data
 * as key/value strings through App.DeviceSpecRepo. The EAIV customer fields are written under
 * fixed UserEAIV* keys and read back into a TalrizoEAIVCust, and the status helpers check those
 * cached values before calling SharedClient. The age-verification helpers derive tobacco and
 * alcohol visibility from LoadedData flags, turning a provider off when its promotion brand list
 * is shorter than two characters. Other helpers compute GTIN check digits, format phone numbers,
 * enforce coupon usage limits, and send API error logs and digital data events.
 */
using AsyncAwaitBestPractices;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using Universal.Enums;
using Universal.Models;
using Universal.Pages;
using Universal.ViewModels;
using Universal.WebClients;

namespace Universal.Utilities;

public static class StaticUtilities
{
    /// <summary>
    /// Gets or sets a value indicating whether user is signed in.
    /// </summary>
    public static bool UserSignedIn { get; set; } = false;

    /// <summary>
    /// Gets a value that carries the DeviceSpec DB in APK
    /// </summary>
    public static string StaticSharedStorageName => AppInfo.PackageName;

    /// <summary>
    /// Gets the placeholder color.
    /// </summary>
    public static Color PlaceholderColor { get; } = Colors.Pink;

    /// <summary>
    /// Gets the accounts id.
    /// </summary>
    public static string StaticAccountIdString { get; } = "1431";

    /// <summary>
    /// Gets the accounts id.
    /// </summary>
    public static int StaticAccountIdInt { get; } = 1431;

    /// <summary>
    /// Gets the programs id.
    /// </summary>
    public static string StaticProgramIdString { get; } = "1423";

    /// <summary>
    /// Gets the programs id.
    /// </summary>
    public static int StaticProgramIdInt { get; } = 1423;

    /// <summary>
    /// Gets the programs id.
    /// </summary>
    public static int StaticProgramIdSecondInt { get; } = 0;

    /// <summary>
    /// Gets or sets the retailer name of the account.
    /// </summary>
    public static string StaticAccountRetailerName { get; set; } = "Sample Rewards";

    /// <summary>
    /// Gets the version of the application.
    /// </summary>
    public static string AppVersion => AppInfo.VersionString;

    /// <summary>
    /// Gets the senderId of the application.
    /// </summary>
    public static readonly string StaticNotificationSenderId = "";

    /// <summary>
    /// Gets the topic of the application (Android version).
    /// </summary>
    public static string StaticNotificationTopic => LoadedData.TopicBase + "_Android";

    /// <summary>
    /// Contains light green.
    /// </summary>
    public static Color ppLight = Color.FromArgb("#7BB753");

    /// <summary>
    /// Contains dark green.
    /// </summary>
    public static Color ppDark = Color.FromArgb("#436832");

    /// <summary>
    /// Contains gray background.
    /// </summary>
    public static Color ppGrayBackground = Color.FromArgb("#E4E4E4");

    /// <summary>
    /// Contains ppDealShadowColor.
    /// </summary>
    public static Color ppDealShadowColor = Color.FromArgb("#C0C0C0");

    /// <summary>
    /// Hold color for sumbit btn of Age Verify.
    /// </summary>
    public static Color AgeVerifySubmitColor = Color.FromArgb("#015283");

    /// <summary>
    /// Hold color for cancel btn of Age Verify.
    /// </summary>
    public static Color AgeVerifyCancelColor = Color.FromArgb("#EB2027");

    /// <summary>
    /// checks a code that was produced by Code128 -> GTIN-13 conversion.
    /// Per GTIN-13 specifications, length of barcode must be 12 or 13 digits for a check digit to apply.
    /// </summary>
    public static int GetCheckDigit(string code)
    {
        // Digits are weighted from the right: reversed index 0, the last digit, gets weight 3,
        // index 1 gets weight 1, and so on alternately. For "123" the reversed digits 3, 2, 1 give
        // 9 + 2 + 3 = 14, so the result is 10 - 4 = 6. A sum ending in 0 yields 0.
        int sum = 0;

        var reversedCodeArray = code.Reverse().ToArray();

        for (int i = 0; i < reversedCodeArray.Length; i++)
        {
            // GetNumericValue returns -1 for a character that is not a number, and that -1 is
            // added like a digit; for a string of plain digits each value is 0 to 9.
            int digit = (int)Char.GetNumericValue(reversedCodeArray[i]);

            sum += i % 2 == 0 ? digit * 3 : digit;
        }

        if (sum % 10 != 0)
        {
            return 10 - (sum % 10);
        }

        return 0;
    }

    public static bool IsNumeric(string s)
    {
        if (String.IsNullOrEmpty(s))
        {
            return false;
        }

        // Char.IsDigit accepts any Unicode decimal digit, not only 0-9. Once one character fails,
        // retval stays false for the rest of the loop.
        bool retval = true;
        foreach (char c in s.ToCharArray())
        {
            retval = retval && Char.IsDigit(c);
        }

        return retval;
    }

    public static TalrizoEAIVCust GetUserEAIVInformation()
    {

        // Each lookup leaves its variable null when the key is missing or the store cannot open.
        // The string fields below then fall back to "" and the numeric ones to 0 through
        // Convert.ToInt32.
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVId", out var id);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCardId", out var card_id);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCustId", out var cust_id);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCardNum", out var card_num);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVLexId", out var lex_id);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVStatus", out var eaiv_status);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVFirstName", out var first_name);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVLastName", out var last_name);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVAddress", out var address);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCity", out var city);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVState", out var state);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVZip", out var zip);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVEmail", out var email);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVDoB", out var dob);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVPhone", out var phone);
        App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVTobaccoResponses", out var tobacco);

        TalrizoEAIVCust returnModel = null;

        // Only the id key decides whether a model is returned; with no stored id the result is
        // null even if other keys are set. A non-numeric stored id, card, customer or status value
        // makes Convert.ToInt32 throw FormatException.
        if (!String.IsNullOrEmpty(id))
        {
            int intId = Convert.ToInt32(id);
            int card = Convert.ToInt32(card_id);
            int cust = Convert.ToInt32(cust_id);
            int eaiv = Convert.ToInt32(eaiv_status);

            returnModel = new TalrizoEAIVCust()
            {
                talrizo_eaiv_cust_id = intId,
                card_id = card,
                cust_id = cust,
                card_num = card_num ?? "",
                lex_id = lex_id ?? "",
                eaiv_status = eaiv,
                first_name = first_name ?? "",
                last_name = last_name ?? "",
                address = address ?? "",
                city = city ?? "",
                state = state ?? "",
                zip = zip ?? "",
                email = email ?? "",
                dob = dob ?? "",
                phone = phone ?? "",
                tobaccoResponses = tobacco ?? ""
            };
        }

        return returnModel;
    }

    public static void UpdateUserEAIVInformation(TalrizoEAIVCust talrizoEAIVCust)
    {
        // Each call writes one key on its own, and the -1 that UpSertDeviceSpec returns on failure
        // is not inspected here.
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVId", talrizoEAIVCust.talrizo_eaiv_cust_id.ToString());
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCardId", talrizoEAIVCust.card_id.ToString());
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCustId", talrizoEAIVCust.cust_id.ToString());
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCardNum", talrizoEAIVCust.card_num);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVLexId", talrizoEAIVCust.lex_id);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVStatus", talrizoEAIVCust.eaiv_status.ToString());
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVFirstName", talrizoEAIVCust.first_name);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVLastName", talrizoEAIVCust.last_name);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVAddress", talrizoEAIVCust.address);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCity", talrizoEAIVCust.city);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVState", talrizoEAIVCust.state);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVZip", talrizoEAIVCust.zip);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVEmail", talrizoEAIVCust.email);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVDoB", talrizoEAIVCust.dob);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVPhone", talrizoEAIVCust.phone);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVTobaccoResponses", talrizoEAIVCust.tobaccoResponses);

        // This method only ever sets AlcoholAgeVerified to YES; a status of 0 or less leaves
        // whatever value was stored before.
        if (Convert.ToInt32(talrizoEAIVCust.eaiv_status) > 0)
        {
            // if there is an talrizo status it is actually validated, so turn on alcohol age verification
            App.DeviceSpecRepo.UpSertDeviceSpec("AlcoholAgeVerified", "YES");
        }
    }

    public static async Task UpdateLocalTalrizoEaivStatus(CardMemberUser user, int eaivStatus)
    {
        // A null user, or null CardID or CustID, becomes "0" before conversion, so the lookup
        // model then carries 0 for those ids.
        var query = new TalrizoEAIVCust()
        {
            talrizo_eaiv_cust_id = 0,
            card_id = Convert.ToInt32(user?.CardID ?? "0"),
            cust_id = Convert.ToInt32(user?.CustID ?? "0"),
        };

        var dt_return = await SharedClient.SelectTalrizoEAIVCustByModel(query);

        if (dt_return != null)
        {
            // Nothing is written when the lookup returns null. Otherwise the returned data and the
            // passed status go through the model's constructor and are stored under the UserEAIV*
            // keys.
            UpdateUserEAIVInformation(new TalrizoEAIVCust(dt_return, eaivStatus));
        }
    }

    public static bool Has21Plus()
    {
        bool hasTobacco = LoadedData.ShowTobacco;
        bool hasAlcohol = LoadedData.ShowAlcohol;

        AgeVerifyVM ageVerification = new AgeVerifyVM();
        bool hasTalrizo = LoadedData.EaivSettings.HasTalrizo;
        bool hasCYROTOR = LoadedData.EaivSettings.HasCYROTOR;
        string talrizoPromoBrands = LoadedData.TobaccoPromotionBrands ?? "";
        string cyrotorPromoBrands = LoadedData.TobaccoPromotionBrandsCYROTOR ?? "";

        // A promotion brand list shorter than two characters switches that provider off for this
        // check, even when the account setting has it on.
        if ((talrizoPromoBrands?.Length ?? 0) < 2)
        {
            hasTalrizo = false;
        }

        if ((cyrotorPromoBrands?.Length ?? 0) < 2)
        {
            hasCYROTOR = false;
        }

        // Tobacco counts only when ShowTobacco is true and at least one of these holds: the flag
        // is y or yes in any case, Talrizo or CYROTOR passed the brand check, or ITG or Zyn is
        // enabled. Example: ShowTobacco true, flag "N", Talrizo brands "A", and CYROTOR, ITG and
        // Zyn off gives false, so the result equals ShowAlcohol.
        if (LoadedData.ShowTobaccoFlag.ToLower() != "y" &&
            LoadedData.ShowTobaccoFlag.ToLower() != "yes" &&
            hasTalrizo == false &&
            hasCYROTOR == false &&
            LoadedData.EaivSettings.HasITG == false &&
            LoadedData.EaivSettings.HasZyn == false)
        {
            hasTobacco = false;
        }

        return hasTobacco || hasAlcohol;
    }

    public static async Task<TalrizoEaivStatuses> GetTalrizoEaivStatus(CardMemberUser user)
    {
        TalrizoEaivStatuses talrizoStatus = TalrizoEaivStatuses.NeedsVerification;

        // A missing key becomes an empty string, which fails Enum.TryParse and so forces the
        // server lookup.
        if (!App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVStatus", out var eaivStatus))
        {
            eaivStatus = string.Empty;
        }

        // The cache holds the integer text written by UpdateUserEAIVInformation, and Enum.TryParse
        // accepts numeric text, so any stored number parses. Only a cached Unverified or
        // unparsable text falls through to the server. When TryParse fails it sets talrizoStatus
        // to the enum's zero value. That value, or Unverified, is what gets returned if the server
        // gives no usable row.
        if (Enum.TryParse(eaivStatus, out talrizoStatus) && talrizoStatus != TalrizoEaivStatuses.Unverified)
        {
            return talrizoStatus;
        }

        try
        {
            // CardID and CustID are converted inside the try, so a null user or non-numeric ids
            // end in the catch and yield NeedsVerification.
            var dt_return = await SharedClient.SelectTalrizoEAIVCustByModel(
                new TalrizoEAIVCust()
                {
                    talrizo_eaiv_cust_id = 0,
                    card_id = Convert.ToInt32(user.CardID),
                    cust_id = Convert.ToInt32(user.CustID)
                });

            if (dt_return != null && dt_return.Rows.Count > 0)
            {
                // Only the first row is read. A blank status keeps the earlier value, while text
                // that does not parse falls back to NeedsVerification.
                if (!string.IsNullOrWhiteSpace(dt_return.Rows[0]["eaiv_status"].ToString()))
                {
                    if (!Enum.TryParse(dt_return.Rows[0]["eaiv_status"].ToString(), out talrizoStatus))
                    {
                        talrizoStatus = TalrizoEaivStatuses.NeedsVerification;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DebugMessage(ex.Message);
            talrizoStatus = TalrizoEaivStatuses.NeedsVerification;
        }

        return talrizoStatus;
    }

    public static async Task<string> GetCYROTOREaivStatus(AppShell appShell)
    {
        var model = new CyrotorAgeVerificationCust(appShell.CardMemberUser);

        string returnVal = "0";

        App.DeviceSpecRepo.TryGetDeviceSpecValue("RJREAIVStatus", out var cyrotorEaivStatus);

        // Only a cached "1" skips the server; any other cached value, including a missing key,
        // triggers the CYROTOR lookup. The server's status is returned but not written back to
        // RJREAIVStatus here, and "0" is returned when no row comes back.
        if (cyrotorEaivStatus == "1")
        {
            returnVal = cyrotorEaivStatus;
        }
        else
        {
            var getResults = await SharedClient.SelectCyrotorAgeVerificationCustByModel(model);

            if (getResults != null && getResults.Rows.Count > 0)
            {
                returnVal = getResults.Rows[0]["age_verification_status"].ToString();
            }
        }

        return returnVal;
    }

    public static void GoToAgeVerification()
    {
        AgeVerifyVM ageVerification = new AgeVerifyVM();

        AppShell currentShell = (AppShell)AppShell.Current;
        currentShell.ClearNavigationStack();

        bool talrizoAVEnabledInAccount = LoadedData.EaivSettings.HasTalrizo;
        bool cyrotorAVEnabledInAccount = LoadedData.EaivSettings.HasCYROTOR;
        bool itgAVEnabledInAccount = LoadedData.EaivSettings.HasITG;
        bool zynAVEnabledInAccount = LoadedData.EaivSettings.HasZyn;
        string talrizoPromoBrands = LoadedData.TobaccoPromotionBrands;
        string cyrotorPromoBrands = LoadedData.TobaccoPromotionBrandsCYROTOR;
        string itgPromoBrands = LoadedData.TobaccoPromotionBrandsITG;
        string zynPromoBrands = LoadedData.TobaccoPromotionBrandsZyn;

        // Here each of the four providers, ITG and Zyn included, is treated as off when its
        // promotion brand list is shorter than two characters.
        if (talrizoPromoBrands.Length < 2)
        {
            talrizoAVEnabledInAccount = false;
        }

        if (cyrotorPromoBrands.Length < 2)
        {
            cyrotorAVEnabledInAccount = false;
        }

        if (itgPromoBrands.Length < 2)
        {
            itgAVEnabledInAccount = false;
        }

        if (zynPromoBrands.Length < 2)
        {
            zynAVEnabledInAccount = false;
        }

        // HasTobacco and HasAlcohol are written into the shared LoadedData.EaivSettings before the
        // page is created, so anything reading EaivSettings afterwards sees these values.
        LoadedData.EaivSettings.HasTobacco = LoadedData.ShowTobacco;

        if (LoadedData.ShowTobaccoFlag.ToLower() != "y" &&
            LoadedData.ShowTobaccoFlag.ToLower() != "yes" &&
            talrizoAVEnabledInAccount == false &&
            cyrotorAVEnabledInAccount == false &&
            itgAVEnabledInAccount == false &&
            zynAVEnabledInAccount == false)
        {
            LoadedData.EaivSettings.HasTobacco = false;
        }

        LoadedData.EaivSettings.HasAlcohol = LoadedData.ShowAlcohol;

        // PushAsync is not awaited, so this method returns before the navigation finishes.
        currentShell.Navigation.PushAsync(new AgeRestrictedAll(ageVerification));
    }

    public static void UpdateUserAccountInformation(CardMemberUser data)
    {
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEmailAddress", data.Email);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserFirstName", data.FirstName);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserLastName", data.LastName);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserGender", data.Gender);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserAddress", data.Address1);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserCity", data.City);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserState", data.State);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserZipCode", data.Zip);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserPhoneNumber", data.PhoneNumber);

        // This exact string is treated as no birthdate and stored as an empty value; any other
        // text, even for the same date in another format, is stored as given.
        if (data.Birthdate == "1/1/1001 12:00:00 AM")
        {
            App.DeviceSpecRepo.UpSertDeviceSpec("UserBirthDate", "");
        }
        else
        {
            App.DeviceSpecRepo.UpSertDeviceSpec("UserBirthDate", data.Birthdate);
        }

        App.DeviceSpecRepo.UpSertDeviceSpec("UserSendSMS", data.AcceptsTexts);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserSendEmail", data.AcceptsEmails);
        App.DeviceSpecRepo.UpSertDeviceSpec("UserCarWashPromoLevel", data.CarWashPromoLevel);
    }

    public static T GetPropValue<T>(Type type, string propertyName)
    {
        // Only public static properties are searched, and the name is matched regardless of case,
        // so "appversion" finds AppVersion on this class.
        var prop = type.GetProperty(
            propertyName,
            BindingFlags.Public |
            BindingFlags.Static |
            BindingFlags.IgnoreCase);

        // A missing property gives default(T), and a value that is not a T makes the cast throw
        // InvalidCastException. Passing null as the target works because only static properties
        // are looked up.
        return prop == null ? default(T) : (T)prop.GetValue(null);
    }

    /// <summary>
    /// Formats a phone number to the proper formatting.
    /// </summary>
    /// <param name="phone">The phone number.</param>
    /// <returns>The formatted phone number.</returns>
    public static string FormatPhoneNumber(string phone)
    {
        // Ten characters without a dash: "5551234567" becomes "(555) 123-4567". Eleven:
        // "15551234567" becomes "1-555-123-4567". Any other length, or text that already contains
        // a dash, is returned unchanged, and the characters are not checked to be digits.
        if (phone.Length == 10 && !phone.Contains('-'))
        {
            return $"({phone.Substring(0, 3)}) {phone.Substring(3, 3)}-{phone.Substring(6, 4)}";
        }

        if (phone.Length == 11 && !phone.Contains('-'))
        {
            return $"{phone.Substring(0, 1)}-{phone.Substring(1, 3)}-{phone.Substring(4, 3)}-{phone.Substring(7, 4)}";
        }

        return phone;
    }

    /// <summary>
    /// Writes a message to the debug console.
    /// </summary>
    /// <param name="message">The message to be written.</param>
    public static void DebugMessage(this string message)
    {
        // Output only appears with a debugger attached. Being an extension method, it can be
        // called as ex.Message.DebugMessage().
        if (Debugger.IsAttached)
        {
            Console.WriteLine(message);
        }
    }

    public static void DebugMessage(Exception ex)
    {
        if (Debugger.IsAttached)
        {
            // ToString includes the exception type and stack trace, which passing only ex.Message
            // to the string overload leaves out.
            Console.WriteLine(ex.ToString());
        }
    }

    public static bool IsCouponUsable(int couponId, int couponTypeId, int deviceId, out string errorMessage)
    {
        errorMessage = "";
        bool isCouponStillUsable = true;
        // The usage history is fetched by blocking on the async call, so this method waits for the
        // server before it decides.
        List<PromotionInteraction> promotionInteractions = SharedClient.GetCouponUsageByPromotion(couponId, deviceId).GetAwaiter().GetResult();

        switch (couponTypeId)
        {
            /// new coupon types are 2 (once) - 3 (twice) - 4 (three times). The old ones use the usage_frequency 1 one time
            /// 7 (once) - 8 (unlimited).
            case 2:
            // Limits compare the count of past interactions with >=. For type 3, two earlier uses
            // make the next attempt unusable, while one earlier use still allows it.
            case 7:
                /// these customers have already used this coupon
                if (promotionInteractions.Count >= 1)
                {
                    isCouponStillUsable = false;
                    errorMessage = "You already used this coupon";
                }
                break;
            case 3:
                /// these customers have already used this coupon
                if (promotionInteractions.Count >= 2)
                {
                    isCouponStillUsable = false;
                    errorMessage = "You already used this coupon twice";
                }
                break;
            case 4:
                /// these customers have already used this coupon
                if (promotionInteractions.Count >= 3)
                {
                    isCouponStillUsable = false;
                    errorMessage = "You already used this coupon three times";
                }
                break;
            case 5:
                // Type 5 allows one use per calendar day: any interaction on today's local date
                // blocks it, whatever happened on earlier days.
                foreach (PromotionInteraction pi in promotionInteractions)
                {
                    if (pi.interaction_date.Date == DateTime.Today.Date)
                    {
                        isCouponStillUsable = false;
                        errorMessage = "You already used this coupon today";
                    }
                }
                break;
            // Type 6, like type 8, applies no usage limit and leaves the coupon usable.
            case 6:
                break;
            case 8:
                // this type is no more than once per anything, so just fall through
                break;
            default:
                // An unknown type id is refused rather than allowed.
                isCouponStillUsable = false;
                errorMessage = "Error processing coupon, please contact support";
                break;
        }

        return isCouponStillUsable;
    }

    public static void LogApiError(
    string apiCall,
    HttpRequestMessage request,
    HttpResponseMessage response,
    string ex)
    {
        // When APILoggingEnabled is false the method returns at once, and nothing is read from the
        // response.
        if (!LoadedData.APILoggingEnabled)
        {
            return;
        }

        string desc;

        try
        {
            // Reads the body synchronously through Result. Any failure, including a null response,
            // leaves the description empty.
            desc = response.Content.ReadAsStringAsync().Result;
        }
        catch
        {
            desc = "";
        }

        string deviceData = "";

        try
        {
            // Device details are optional: if any property throws, deviceData stays empty and the
            // log is still sent.
            deviceData = "Platform: " + DeviceInfo.Platform.ToString() + " OSVersion: " + DeviceInfo.Version.ToString() + " Manufacturer: " + DeviceInfo.Manufacturer;
        }
        catch
        {
        }

        // The message joins the request, response, body, device data and exception text on
        // separate lines, while Thread and Level are fixed strings.
        ErrorMessage msg = new ErrorMessage()
        {
            Application = AppInfo.Current.Name,
            Thread = "1",
            Level = "ERROR",
            Logger = apiCall,
            Message = $"{request} " +
                $"\n|\n" +
                $"{response} " +
                $"\nResponseContent: {desc}" +
                $"\nDeviceInfo: {deviceData}" +
                $"\nExceptionMessage: {ex}"
        };

        try
        {
            // The send is started but not awaited, so only exceptions thrown while starting it
            // reach this catch; later failures of the send are not observed here.
            _ = SharedClient.SendApiErrorLog(msg).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    public static void RegisterDigitalDataEvent(
        string eventName,
        AppShell currentShell,
        string brand = "",
        string eventLocation = "",
        string offerId = "",
        string offerTypeDescription = "")
    {
        DigitalDataReportingInfo info = new DigitalDataReportingInfo();

        info.SessionId = currentShell.DeviceId.ToString();
        info.Event = eventName;

        // UNDER 21 DATA POINTS
        info.rdcId = "1";
        // By default the event reports rdcId "1" with the account id as odaId. When LoadedData has
        // a Talrizo rdc id, that id is used instead and odaId becomes "0".
        info.odaId = StaticAccountIdString;

        // this sends the rdcId (location) to report where the user is to talrizo reporting
        if (!string.IsNullOrEmpty(LoadedData.TalrizoRdcId))
        {
            info.rdcId = LoadedData.TalrizoRdcId;
            info.odaId = "0";
        }

        // END OF UNDER 21 DATA POINTS

        info.crmAccountId = "4";
        // With no card member on the shell, both loyalty ids are sent as empty strings;
        // UserLoyaltyId carries the phone number.
        info.PatronPointsLoyaltyId = currentShell.CardMemberUser?.CardNumber ?? "";
        info.UserLoyaltyId = currentShell.CardMemberUser?.PhoneNumber ?? "";
        // brand defaults to "" and is upper-cased, so callers must not pass null.
        info.BrandName = brand.ToUpper();
        info.ProgramId = StaticProgramIdString; // PP Flag Program Id
        info.Referrer = "";
        info.EventLocation = eventLocation;

        // The offer fields are set only when supplied; otherwise they keep the model's defaults.
        if (!string.IsNullOrEmpty(offerId))
        {
            info.OfferId = offerId;
        }

        if (!string.IsNullOrEmpty(offerTypeDescription))
        {
            info.OfferTypeDescription = offerTypeDescription;
        }

        var platform = DeviceInfo.Current.Platform.ToString();

        // The platform name is upper-cased, giving for example "MOBILE APP ANDROID" on Android.
        // The timestamp is local time from DateTime.Now.
        info.Channel = $"MOBILE APP {platform.ToUpper()}";
        info.CreationDateTime = DateTime.Now;

        SharedClient.UpdateDigitalDataReportingInformation(info);
    }
}
