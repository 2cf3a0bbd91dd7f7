// Stand-in for the loyalty back end that SharedClient calls (api/{method}, password pages, images), seeded from seed.json.
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Universal.StandInServer;

// The app's DealTypes, sent as numbers; seed.json names them.
public enum DealType { Unknown, Coupons, Redemptions, PromoDeal, Clubs, ForMeDeal, QueuedDeal, RebateDeal, LFPDeal }

/// <summary>
/// One running instance: <see cref="Start"/> listens on 127.0.0.1 (a free port when 0) with the seed loaded afresh,
/// <see cref="BaseUrl"/> is what UNIVERSAL_API_URL, UNIVERSAL_IMAGE_URL, UNIVERSAL_PASSWORD_URL and UNIVERSAL_IDENTITY_URL
/// point at, and <see cref="Received(string)"/> gives the bodies each route got (<see cref="Hold"/> keeps a route's answers
/// back, as a slow network would). Seed keys that start with '_' are the server's own and never sent.
/// </summary>
public sealed partial class Server : IDisposable
{
    const int PageSize = 20;
    static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
    static readonly DealType[] HomeTypes = [DealType.PromoDeal, DealType.Coupons, DealType.ForMeDeal, DealType.RebateDeal];
    static readonly string[] TalrizoColumns = ["talrizo_eaiv_cust_id", "card_id", "cust_id", "card_num", "lex_id", "eaiv_status", "first_name", "last_name", "address", "city", "state", "zip", "email_addr", "birth_date", "phone", "tobacco_responses", "account_id", "channel"];
    static readonly string[] CyrotorColumns = ["cyrotor_age_verification_cust_id", "card_id", "cust_id", "card_num", "lex_id", "age_verification_status", "first_name", "last_name", "address", "city", "state", "zip", "email_addr", "birth_date", "phone", "rbds_code", "account_id"];

    readonly object _gate = new();
    readonly Dictionary<string, List<string>> _received = new();
    readonly Dictionary<string, Task> _held = new();
    readonly JObject _data;
    readonly int _accountId, _programId;
    bool _stopped;

    public WebApplication App { get; }
    public string BaseUrl { get; }
    public int Port => new Uri(BaseUrl).Port;

    public static Server Start(int port = 0, string seedPath = null) => new(port, seedPath);

    Server(int port, string seedPath)
    {
        _data = LoadSeed(seedPath ?? FindSeed());
        _accountId = (int)_data["accountId"];
        _programId = (int)_data["programId"];
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
        App = builder.Build();
        MapRoutes();
        App.StartAsync().GetAwaiter().GetResult();
        BaseUrl = App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";
    }

    public static void Main(string[] args)
    {
        int port = int.TryParse(Environment.GetEnvironmentVariable("UNIVERSAL_SERVER_PORT"), out var envPort) ? envPort : 5080;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--urls" && Regex.Match(args[i + 1].Split(';')[0], @":(\d+)/?$") is { Success: true } m) port = int.Parse(m.Groups[1].Value);
        }
        using var server = Start(port);
        Console.WriteLine("Listening on " + server.BaseUrl);
        server.App.WaitForShutdownAsync().GetAwaiter().GetResult();
    }

    public void Stop()
    {
        if (_stopped) return;
        _stopped = true;
        App.StopAsync().GetAwaiter().GetResult();
        App.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    public void Dispose() => Stop();

    // What the routes received, oldest first (the last 100 per route): the raw JSON body, or the query string of a page.
    public IReadOnlyList<string> Received(string method) { lock (_gate) return _received.TryGetValue(method, out var list) ? list.ToList() : []; }
    public string LastReceived(string method) => Received(method).LastOrDefault();
    public T LastReceived<T>(string method) => LastReceived(method) is { } body ? JsonConvert.DeserializeObject<T>(body) : default;
    // E-mails the server sent or was asked to send (InsertEmail, forgotten passwords), as JSON.
    public IReadOnlyList<string> Outbox { get { lock (_gate) return _data["outbox"].Select(e => e.ToString(Formatting.None)).ToList(); } }

    public void Record(string method, string body)
    {
        lock (_gate)
        {
            if (!_received.TryGetValue(method, out var list)) _received[method] = list = [];
            list.Add(body ?? "");
            if (list.Count > 100) list.RemoveAt(0);
        }
    }

    // Holds the answers of the method's route until the action returned is run.
    public Action Hold(string method)
    {
        var released = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_gate) _held[method] = released.Task;
        return () => { lock (_gate) _held.Remove(method); released.TrySetResult(); };
    }

    // Maps POST api/{method}: the body is parsed, recorded and handed over under the state's lock; the handler's result is
    // sent as JSON, null as an empty body (the client reads null/default).
    public void Api(string method, Func<JObject, object> handler) => App.MapPost("/api/" + method, async (HttpContext http) =>
    {
        string raw = await new StreamReader(http.Request.Body).ReadToEndAsync();
        Task held;
        lock (_gate) held = _held.GetValueOrDefault(method) ?? Task.CompletedTask;
        await held;
        string answer;
        lock (_gate)
        {
            Record(method, raw);
            var body = string.IsNullOrWhiteSpace(raw) ? new JObject() : JToken.Parse(raw) as JObject ?? new JObject();
            var result = handler(body);
            answer = result == null ? "" : JsonConvert.SerializeObject(result);
        }
        return Results.Text(answer, "application/json");
    });

    void MapRoutes()
    {
        MapLoyaltyRoutes();
        MapPages();
        MapIdentityRoutes(); // the identity-verification service that SharedLexisNexisClient calls (Identity.cs)
    }

    void MapLoyaltyRoutes()
    {
        // Bootstrap, device and configuration
        Api("PingApi", _ => true);
        Api("GetConfigAttributes", b => I(b, "accountId") == _accountId ? _data["config"] : new JObject());
        Api("SelectAccountIDByAccountID", b => Rows("accounts").Where(a => S(a, "account_id") == S(b, "accountId")).Select(Out).ToList());
        Api("SelectTalrizoRDCByAccountID", b => Rows("accounts").FirstOrDefault(a => S(a, "account_id") == S(b, "accountId"))?["_talrizoRdcId"]);
        Api("SelectRegistrationFields", b => I(b, "programId") == _programId ? _data["registrationFields"] : new JObject());
        Api("GetCardPasswordRequirements", b => I(b, "programId") == _programId ? _data["passwordRequirements"] : null);
        Api("RegisterDevice", b =>
        {
            int id = Rows("devices").Select(d => I(d, "DeviceId")).DefaultIfEmpty(30000).Max() + 1;
            ((JArray)_data["devices"]).Add(new JObject { ["DeviceId"] = id, ["AndroidId"] = S(b, "androidId"), ["Token"] = S(b, "token") });
            return id;
        });
        Api("UpdateDeviceInfo", b => { if (Device(I(b, "deviceId")) is { } device) device["Token"] = S(b, "token"); return null; });
        Api("RegisterForInstallMessages", b =>
        {
            int deviceId = I(b, "deviceId");
            if (Device(deviceId) != null && !Rows("notifications").Any(n => I(n, "_deviceId") == deviceId))
            {
                var message = (JObject)_data["installMessage"].DeepClone();
                message["NotificationId"] = Rows("notifications").Max(n => I(n, "NotificationId")) + 1;
                message["SentDate"] = DateTime.Now;
                message["_deviceId"] = deviceId;
                ((JArray)_data["notifications"]).Add(message);
            }
            return null;
        });
        Api("SendApiErrorLog", _ => null);
        Api("UpdateDigitalDataReportingInformation", _ => null);

        // Members, account and notifications
        Api("ValidatePostGresCredentials", SignIn);
        Api("ValidatePostGresCredentialsPreCheck", SignIn);
        Api("GetCustomerAnyProgram", b => Rows("members").FirstOrDefault(m => S(b, "phoneNumber") != "" && S(m, "PhoneNumber") == S(b, "phoneNumber")
            && S(m, "_password") != "" && S(m, "_password") == S(b, "password")) is { } member ? Out(member) : NoMember());
        Api("SignInDeviceLoyaltyMember", b => SetDeviceMember(b, active: true, insert: false));
        Api("InsertDeviceLoyaltyMember", b => { SetDeviceMember(b, active: true, insert: true); return null; });
        Api("SignOutDeviceLoyaltyMember", b => S(b, "LoyaltyNumber") == "" ? -1 : SetDeviceMember(b, active: false, insert: false));
        Api("SelectProgramIdByCardNumber", b => IsProgramCard(S(b, "cardNumber")) ? _programId : 0);
        Api("ValidateCustomerAlternateId", b =>
        {
            var parts = S(b, "alternateIdAndProgram").Split('|');
            if (parts.Length != 2 || parts[0] == "" || parts[1] != _programId.ToString(CultureInfo.InvariantCulture)) return new JArray();
            return new[] { new { cardNums = Rows("members").Count(m => S(m, "PhoneNumber") == parts[0]) } };
        });
        Api("SendForgotPasswordEmail", b =>
        {
            string id = S(b, "CardNumber");
            var member = I(b, "ProgramId") == _programId && id != "" ? Rows("members").FirstOrDefault(m => S(m, "CardNumber") == id || S(m, "PhoneNumber") == id) : null;
            if (member == null || S(member, "Email") == "") return "0";
            Send(S(member, "Email"), "Reset your password", $"Card {S(member, "CardNumber")}: follow the link in this e-mail to choose a new password.");
            return "1";
        });
        Api("InsertEmail", b => { ((JArray)_data["outbox"]).Add(b); return null; });
        Api("GetNotifications", b => I(b, "accountId") == _accountId ? Notifications(I(b, "deviceId")) : []);
        Api("GetCurrentPoints", b => Member(S(b, "cardNumber")) is { } member ? S(member, "CurrentPoints") : "0");
        Api("AlternativeHomeLogoBase64", _ => new List<string>());
        Api("GetRewardCardBase64", b => Member(S(b, "cardId")) != null ? [Convert.ToBase64String(BlankPng)] : new List<string>());
        Api("RegisterCustomer", Register);
        Api("UpdateCustomer", b =>
        {
            var member = S(b, "custId") is "" or "0" ? null : Rows("members").FirstOrDefault(m => S(m, "CustID") == S(b, "custId"));
            if (member == null || b["profile"] is not JObject profile || PhoneTaken(S(profile, "PhoneNumber"), member)) return false;
            SetProfile(member, profile);
            return true;
        });
        Api("GetDeliveryToken", b => new { UserToken = Member(S(b, "cardNumber")) is { } member ? $"vroom-{S(member, "CardID")}-{DateTime.Today:yyyyMMdd}" : "" });

        // Deals, wallet and coupons
        Api("GetTopDeals", b => HomeDeals(b, topOnly: true));
        Api("GetHomePromotions", b => HomeDeals(b, topOnly: false));
        Api("GetWalletDeals", b => Wallet(S(b, "cardId"), "deals", DealType.PromoDeal, DealType.RebateDeal, DealType.LFPDeal, DealType.QueuedDeal, DealType.Unknown));
        Api("GetWalletCoupons", b => Wallet(S(b, "cardId"), "deals", DealType.Coupons));
        Api("GetWalletForMeDeals", b => Wallet(S(b, "cardId"), "deals", DealType.ForMeDeal));
        Api("GetWalletRedemptions", b => Wallet(S(b, "cardNumber"), "redemptions"));
        Api("GetWalletClubs", b => Wallet(S(b, "cardNumber"), "clubs"));
        Api("InsertWalletPromotion", b => { if (Member(S(b, "cardId")) is { } m && Promotion(I(b, "dealId")) != null) AddTo(m, "_wallet", I(b, "dealId")); return null; });
        Api("DeleteWalletPromotion", b => { if (Member(S(b, "cardId")) is { } m) RemoveFrom(m, "_wallet", I(b, "dealId")); return null; });
        Api("GetDealDetails", b =>
        {
            var deal = Rows("deals").FirstOrDefault(d => I(d, "PromotionId") == I(b, "PromotionId"));
            if (deal == null) return null;
            var member = Member(S(b, "CardId"));
            var uses = Uses(I(deal, "PromotionId")).Where(u => I(u, "device_id") == I(b, "DeviceId") || member != null && S(u, "_cardId") == S(member, "CardID")).ToList();
            var answer = DealOut(deal, member);
            answer["IsRedeemed"] = B(deal, "IsRedeemed") || B(deal, "IsCoupon") && LimitReached(I(deal, "CouponTypeId"), uses);
            return answer;
        });
        Api("UseCoupon", b =>
        {
            var coupon = Rows("deals").FirstOrDefault(d => I(d, "PromotionId") == I(b, "promotion_id") && B(d, "IsCoupon"));
            if (coupon == null) return -1;
            if (LimitReached(I(coupon, "CouponTypeId"), Uses(I(coupon, "PromotionId")).Where(u => I(u, "device_id") == I(b, "device_id")).ToList())) return 1;
            ((JArray)_data["couponUses"]).Add(new JObject { ["account_id"] = I(b, "account_id"), ["promotion_id"] = I(b, "promotion_id"), ["device_id"] = I(b, "device_id"), ["interaction_date"] = b["interaction_date"] });
            return 0;
        });
        Api("ProprietaryUseCoupon", b =>
        {
            ((JArray)_data["couponUses"]).Add(new JObject { ["account_id"] = I(b, "AccountId"), ["promotion_id"] = I(b, "PromotionId"), ["device_id"] = I(b, "DeviceId"), ["interaction_date"] = b["UsedDate"], ["_cardId"] = S(b, "CardId") });
            return null;
        });
        Api("GetCouponUsageByPromotion", b => Uses(I(b, "couponId")).Where(u => I(u, "device_id") == I(b, "deviceId")).Select(Out).ToList());
        Api("UseInstantRedemption", b =>
        {
            var member = Member(S(b, "CardId"));
            var redemption = Rows("redemptions").FirstOrDefault(r => I(r, "PromotionId") == I(b, "PromotionId"));
            int quantity = I(b, "Quantity");
            if (member == null) return Answer(false, "Card not found");
            if (redemption == null || !B(redemption, "IsInstantRedemption")) return Answer(false, "Not an instant redemption");
            if (quantity < 1) return Answer(false, "Quantity must be at least 1");
            var queued = Rows("deals").FirstOrDefault(d => KindOf(d) == DealType.QueuedDeal && S(d, "PromotionName").Contains(S(redemption, "PromotionId")));
            int max = I(_data["config"], queued != null && S(queued, "PromotionName").Contains("RPFFD") ? "Max Fuel Redemption Count" : "Max NonFuel Redemption Count");
            if (max > 0 && quantity > max) return Answer(false, $"At most {max} at a time");
            int points = I(member, "CurrentPoints"), cost = I(redemption, "PointsNeeded") * quantity;
            if (points < cost) return Answer(false, $"Not enough points: {cost} needed, {points} available");
            member["CurrentPoints"] = (points - cost).ToString(CultureInfo.InvariantCulture);
            if (queued != null) AddTo(member, "_wallet", I(queued, "PromotionId"));
            return Answer(true, $"Redeemed {quantity} x {S(redemption, "Title")} for {cost} points");
        });
        Api("GetQueuedDeals", b => I(b, "accountId") == _accountId ? Rows("deals").Where(d => KindOf(d) == DealType.QueuedDeal).Select(Out).ToList() : []);
        Api("GetVisitTrackerInfo", b =>
        {
            if (Member(S(b, "cardId")) is not { } member) return null;
            var now = DateTime.Now;
            int visits = Rows("transactions").Count(t => S(t, "_cardId") == S(member, "CardID") && Date(t, "TransactionDate") is { } d && d.Year == now.Year && d.Month == now.Month);
            int reached = S(_data["config"], "Visit Tracker Tiers").Split('|').Count(t => int.TryParse(t, out int least) && visits >= least);
            var names = _data["visitTierNames"].Select(n => (string)n).ToList();
            string tier = names[Math.Min(reached, names.Count - 1)];
            return new { CurrentMonthVisitCount = visits, CurrentTier = tier, ImageUrl = $"{BaseUrl}Images/visit_tier_{tier.ToLowerInvariant()}.png" };
        });
        Api("GetTalrizoDigitalAssetByCardNumber", b =>
            Member(S(b, "cardNumber")) is { } member && member["_pPlus"] != null && TalrizoStatus(member) == 3
                ? member["_pPlus"] : new JObject { ["TalrizoDigitalAssetId"] = 0, ["NonmodalHtml"] = "", ["CategoryName"] = "" });

        // Rewards tab: the offers that are not age-restricted
        Api("GetDeals", b => Listed(b, "deals", S(b, "cardId"), d => KindOf(d) is DealType.PromoDeal or DealType.RebateDeal));
        Api("GetCoupons", b => Listed(b, "deals", S(b, "cardId"), d => KindOf(d) == DealType.Coupons));
        Api("GetForMeDeals", b => Listed(b, "deals", S(b, "cardId"), d => KindOf(d) == DealType.ForMeDeal));
        Api("GetClubs", b => Listed(b, "clubs", S(b, "cardNumber"), _ => true));
        Api("GetRedemptions", b => Listed(b, "redemptions", S(b, "cardNumber"), _ => true));

        // Age-restricted offers: every item carries its AgeRestriction; the callers keep the kind they show.
        Api("GetAgeRestrictedDeals", b => AgeRestricted(b, "deals", null, d => KindOf(d) == DealType.PromoDeal && B(d, "_syreno")));
        Api("GetProprietaryAgeRestrictedDeals", b => AgeRestricted(b, "deals", S(b, "cardId"), d => KindOf(d) == DealType.PromoDeal && !B(d, "_syreno")));
        Api("GetAgeRestrictedCoupons", b => AgeRestricted(b, "deals", S(b, "cardId"), d => KindOf(d) == DealType.Coupons));
        Api("GetAgeRestrictedClubs", b => AgeRestricted(b, "clubs", S(b, "cardNumber"), _ => true));
        Api("GetAgeRestrictedRedemptions", b => AgeRestricted(b, "redemptions", S(b, "cardNumber"), _ => true));
        Api("GetAgeRestrictedRebates", b => AgeRestricted(b, "deals", S(b, "cardId"), d => KindOf(d) == DealType.RebateDeal));
        Api("GetAgeRestrictedLfpDeals", b => AgeRestricted(b, "deals", null, d => KindOf(d) == DealType.LFPDeal));

        // Locations
        Api("GetLocations", b => Stores(b, "loyalty", Member(S(b, "cardId"))));
        Api("GetLocationsTalrizo", b => Stores(b, "talrizo", null));
        Api("GetLocationsCYROTOR", b => Stores(b, "cyrotor", null));
        Api("GetWalletLocations", b => Member(S(b, "cardId")) is { } member
            ? Rows("locations").Where(l => InList(member["_stores"], S(l, "StoreId"))).Select(l => LocationOut(l, D(b, "latitude"), D(b, "longitude"), member)).OrderBy(l => (double)l["Distance"]).ToList()
            : []);
        Api("InsertWalletStore", b => { if (Member(S(b, "cardId")) is { } m && Store(I(b, "storeId")) != null) AddTo(m, "_stores", I(b, "storeId")); return null; });
        Api("DeleteWalletStore", b => { if (Member(S(b, "cardId")) is { } m) RemoveFrom(m, "_stores", I(b, "storeId")); return null; });
        Api("GetStoreDetailsByStoreId", b =>
        {
            var store = Store(I(b, "storeId"));
            var detail = new JObject();
            foreach (var key in new[] { "Name", "Address1", "City", "State", "ZipCode" }) detail[key] = S(store, key);
            foreach (var key in new[] { "Phone1", "SecondaryBrandLogoFileName", "StoreHours", "FuelGrades", "Amenities", "FoodBev", "Restaurant", "PaymentMethods" }) detail[key] = S(store?["_details"], key);
            return detail;
        });
        Api("GetCoordinatesByZipcode", b => _data["zipCodes"][S(b, "zipCode")]);

        // Age-verification records: DataTables whose rows carry every column the pages read
        Api("SelectTalrizoEAIVCustByModel", b => FindAgeRows("talrizoEaivCusts", TalrizoColumns, b).Select(Out).ToList());
        Api("UpdateTalrizoEAIVCustByModel", b => UpsertAgeRow("talrizoEaivCusts", TalrizoColumns, b));
        Api("SelectCyrotorAgeVerificationCustByModel", b => FindAgeRows("cyrotorAgeVerificationCusts", CyrotorColumns, b).Select(Out).ToList());
        Api("UpdateCyrotorAgeVerificationCustByModel", b => { UpsertAgeRow("cyrotorAgeVerificationCusts", CyrotorColumns, b); return null; });
        Api("SelectTalrizoRdcById", b => _data["talrizoRdcs"][S(b, "rdcId")] ?? new JObject { ["oda_key"] = "", ["oauth_token_prod"] = "" });

        // Transactions
        Api("GetTransactions", b =>
        {
            DateTime? start = Date(b, "start"), end = Date(b, "end");
            return Rows("transactions")
                .Where(t => S(t, "_cardId") == S(b, "cardId") && (start == null || Date(t, "TransactionDate") >= start) && (end == null || Date(t, "TransactionDate") <= end))
                .OrderByDescending(t => Date(t, "TransactionDate"))
                .Select(t => { var o = Out(t); o["Store"] = Store(I(t, "StoreId")) is { } l ? LocationOut(l, 0, 0, null) : null; return o; })
                .ToList();
        });
        Api("GetTransactionDetails", b => Rows("transactions").FirstOrDefault(t => I(t, "TransactionId") == I(b, "transactionId"))?["_details"] ?? new JArray());
    }

    // The pages the app's web view opens at UNIVERSAL_PASSWORD_URL, and the images at UNIVERSAL_IMAGE_URL + "Images/".
    void MapPages()
    {
        // Any path under Images gets the same BlankPng bytes here, whatever file it names, where
        // the real back end serves the image asked for.
        App.MapGet("/Images/{**file}", () => Results.Bytes(BlankPng, "image/png"));
        App.MapGet("/RequestResetPasswordCodeByProgram", (HttpContext http) =>
        {
            Record("RequestResetPasswordCodeByProgram", http.Request.QueryString.Value);
            return http.Request.Query["ProgramId"].ToString() != _programId.ToString(CultureInfo.InvariantCulture)
                ? Html("Reset your password", "<p>Unknown program.</p>")
                : Html("Reset your password", "<form action='RequestResetPasswordCode' method='get'><label>Loyalty ID <input name='CardNumber'></label>"
                    + "<label>Phone number <input name='PhoneNumber'></label><button type='submit'>Send reset link</button></form>");
        });
        App.MapGet("/RequestResetPasswordCode", (HttpContext http) =>
        {
            Record("RequestResetPasswordCode", http.Request.QueryString.Value);
            string card = http.Request.Query["CardNumber"].ToString(), phone = http.Request.Query["PhoneNumber"].ToString();
            lock (_gate)
            {
                var member = Rows("members").FirstOrDefault(m => card != "" && S(m, "CardNumber") == card || phone != "" && S(m, "PhoneNumber") == phone);
                if (member == null || S(member, "Email") == "") return Html("Reset your password", "<p>No member was found with that loyalty ID or phone number.</p>");
                string email = S(member, "Email");
                Send(email, "Reset your password", $"Card {S(member, "CardNumber")}: follow the link in this e-mail to choose a new password.");
                return Html("Reset your password", $"<p>A reset link was sent to {email[0]}***{email[email.IndexOf('@')..]}.</p>");
            }
        });
    }

    static IResult Html(string title, string body) => Results.Content(
        $"<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width,initial-scale=1'><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html");

    // ---- Members and devices

    object SignIn(JObject b)
    {
        string card = S(b, "CardNumber"), phone = S(b, "AlternateId");
        var prefixes = (b["CardNumberPrefixes"] as JArray)?.Select(p => p.ToString().Trim()).Where(p => p != "").ToList() ?? [];
        var member = card != ""
            ? Rows("members").FirstOrDefault(m => S(m, "CardNumber") == card)
            : Rows("members").FirstOrDefault(m => phone != "" && S(m, "PhoneNumber") == phone && (prefixes.Count == 0 || prefixes.Any(p => S(m, "CardNumber").StartsWith(p))));
        if (member == null) return NoMember();
        if (S(member, "CustID") is "" or "0") return Out(member); // a card without a customer record: the app sends it on to registration
        bool byLastName = B(b, "UseLastName") || S(member, "_password") == "";
        bool valid = byLastName
            ? S(member, "LastName") != "" && string.Equals(S(member, "LastName"), S(b, "LastName"), StringComparison.OrdinalIgnoreCase)
            : S(member, "_password") == S(b, "Password");
        return valid ? Out(member) : NoMember();
    }

    // Registration: a card without a customer record (or a new card of the program) gets one; without a card number a
    // new digital card is issued. The new member, or the empty answer when the card or the phone number is taken.
    object Register(JObject profile)
    {
        string card = S(profile, "CardNumber");
        var member = card == "" ? null : Member(card);
        if (member != null && S(member, "CustID") is not ("" or "0") || card != "" && member == null && !IsProgramCard(card) || PhoneTaken(S(profile, "PhoneNumber"), member)) return NoMember();
        if (member == null)
        {
            int cardId = Rows("members").Max(m => I(m, "CardID")) + 1;
            if (card == "") card = S(_data["config"], "Card Prefix").Split('\n')[0].Trim() + (cardId % 10_000_000).ToString("D7", CultureInfo.InvariantCulture);
            member = new JObject { ["CardID"] = cardId.ToString(CultureInfo.InvariantCulture), ["CardNumber"] = card, ["CurrentPoints"] = "0", ["_wallet"] = new JArray(), ["_stores"] = new JArray() };
            ((JArray)_data["members"]).Add(member);
        }
        member["CustID"] = (Rows("members").Max(m => I(m, "CustID")) + 1).ToString(CultureInfo.InvariantCulture);
        foreach (var key in new[] { "FirstName", "LastName", "Email", "PhoneNumber", "Gender", "Birthdate", "Address1", "City", "State", "Zip", "AcceptsTexts", "AcceptsEmails", "CarWashPromoLevel" }) member[key] ??= "";
        SetProfile(member, profile);
        return Out(member);
    }

    bool PhoneTaken(string phone, JObject member) => phone != "" && Rows("members").Any(m => m != member && S(m, "PhoneNumber") == phone);

    // ProfileInput onto a member: the fields given replace the stored ones; a birthday has no year (1900).
    static void SetProfile(JObject member, JObject profile)
    {
        foreach (var (from, to) in new[] { ("FirstName", "FirstName"), ("LastName", "LastName"), ("Email", "Email"), ("PhoneNumber", "PhoneNumber"), ("Gender", "Gender"), ("Address", "Address1"), ("City", "City"), ("State", "State"), ("Zip", "Zip"), ("Password", "_password") })
            if (S(profile, from) != "") member[to] = S(profile, from);
        if (I(profile, "BirthMonth") > 0 && I(profile, "BirthDay") > 0) member["Birthdate"] = $"{I(profile, "BirthMonth")}/{I(profile, "BirthDay")}/1900 12:00:00 AM";
    }

    // The answer for wrong credentials or an unknown card: no CardID and an empty CardNumber.
    static object NoMember() => new { CardID = (string)null, CardNumber = "", CustID = "", CurrentPoints = "0", FirstName = "", LastName = "", Email = "", PhoneNumber = "" };

    JObject Member(string idOrNumber) => idOrNumber is "" or "0" ? null : Rows("members").FirstOrDefault(m => S(m, "CardID") == idOrNumber || S(m, "CardNumber") == idOrNumber);

    JObject Device(int id) => Rows("devices").FirstOrDefault(d => I(d, "DeviceId") == id);

    bool IsProgramCard(string card)
    {
        var config = _data["config"];
        var lengths = S(config, "Valid Card Lengths").Split('\n').Select(l => int.TryParse(l.Trim(), out int n) ? n : -1);
        return card != "" && card.All(char.IsDigit) && lengths.Contains(card.Length)
            && S(config, "Card Prefix").Split('\n').Any(p => p.Trim() != "" && card.StartsWith(p.Trim()));
    }

    // Signs a member in or out of a device (one member active per device); the count of the device's rows for that card.
    int SetDeviceMember(JObject b, bool active, bool insert)
    {
        int deviceId = I(b, "DeviceId");
        string card = S(b, "LoyaltyNumber");
        var rows = (JArray)_data["deviceMembers"];
        if (insert && card != "" && !rows.Any(r => I(r, "DeviceId") == deviceId && S(r, "LoyaltyNumber") == card))
            rows.Add(new JObject { ["DeviceId"] = deviceId, ["LoyaltyNumber"] = card });
        if (active)
            foreach (var row in rows.Where(r => I(r, "DeviceId") == deviceId)) row["Active"] = false;
        var mine = rows.Where(r => I(r, "DeviceId") == deviceId && S(r, "LoyaltyNumber") == card).ToList();
        foreach (var row in mine)
        {
            row["Active"] = active;
            row["SignInDate"] = b["SignInDate"];
        }
        return mine.Count;
    }

    // The account's messages, the device's own, and those for the member signed in on the device.
    List<JObject> Notifications(int deviceId)
    {
        var cards = Rows("deviceMembers").Where(r => I(r, "DeviceId") == deviceId && B(r, "Active")).Select(r => Member(S(r, "LoyaltyNumber"))).Where(m => m != null).Select(m => S(m, "CardID")).ToList();
        return Rows("notifications")
            .Where(n => n["_deviceId"] != null ? I(n, "_deviceId") == deviceId : n["_forCards"] == null || cards.Any(c => InList(n["_forCards"], c)))
            .Select(Out).ToList();
    }

    /// <summary>
    /// Nothing is mailed here: the message only goes into the seed's outbox array, which Outbox
    /// reads back, where the real back end sends the e-mail.
    /// </summary>
    void Send(string to, string subject, string body) =>
        ((JArray)_data["outbox"]).Add(new JObject { ["RecipientAddress"] = to, ["SubjectLine"] = subject, ["BodyText"] = body });

    // ---- Deals

    static DealType KindOf(JObject deal) => (DealType)I(deal, "DealType");

    JObject Promotion(int id) => Rows("deals").Concat(Rows("clubs")).Concat(Rows("redemptions")).FirstOrDefault(d => I(d, "PromotionId") == id);

    // A deal, club or redemption as the member sees it: saved or not, club progress, LFP image as a full URL.
    JObject DealOut(JObject deal, JObject member)
    {
        var o = Out(deal);
        string id = S(deal, "PromotionId");
        o["isWallet"] = member != null && InList(member["_wallet"], id);
        if (deal["ItemsNeeded"] != null) o["CurrentItems"] = member?["_clubItems"]?[id]?.Value<int>() ?? 0;
        if (KindOf(deal) == DealType.LFPDeal) o["ImageFileName"] = BaseUrl + "Images/" + S(deal, "ImageFileName");
        return o;
    }

    // Home lists: age-restricted items only for the verified kinds asked for, for-me deals only to their members.
    List<JObject> HomeDeals(JObject b, bool topOnly)
    {
        var member = Member(S(b, "cardId"));
        bool tobacco = B(b, "tobaccoVerified"), alcohol = B(b, "alcoholVerified");
        return Rows("deals")
            .Where(d => HomeTypes.Contains(KindOf(d)) && (!topOnly || B(d, "_top")) && (d["_forCards"] == null || member != null && InList(d["_forCards"], S(member, "CardID"))))
            .Where(d => S(d, "AgeRestriction") switch { "" => true, "tobacco" => tobacco, "alcohol" => alcohol, _ => false })
            .Select(d => DealOut(d, member)).ToList();
    }

    List<JObject> Wallet(string card, string table, params DealType[] kinds)
    {
        var member = Member(card);
        if (member == null) return [];
        return Rows(table).Where(d => InList(member["_wallet"], S(d, "PromotionId")) && (kinds.Length == 0 || kinds.Contains(KindOf(d)))).Select(d => DealOut(d, member)).ToList();
    }

    List<JObject> Listed(JObject b, string table, string card, Func<JObject, bool> kind)
    {
        var member = Member(card);
        return Paged(Rows(table).Where(d => S(d, "AgeRestriction") == "" && kind(d) && (d["_forCards"] == null || member != null && InList(d["_forCards"], S(member, "CardID")))),
            S(b, "search"), I(b, "page")).Select(d => DealOut(d, member)).ToList();
    }

    List<JObject> AgeRestricted(JObject b, string table, string card, Func<JObject, bool> kind)
    {
        var member = card == null ? null : Member(card);
        return Paged(Rows(table).Where(d => S(d, "AgeRestriction") != "" && kind(d)), S(b, "search"), I(b, "page")).Select(d => DealOut(d, member)).ToList();
    }

    IEnumerable<JObject> Uses(int promotionId) => Rows("couponUses").Where(u => I(u, "promotion_id") == promotionId);

    // The app's usage rules by coupon type (StaticUtilities.IsCouponUsable): 2 and 7 once, 3 twice, 4 three times, 5 once a day.
    static bool LimitReached(int couponType, List<JObject> uses) => couponType switch
    {
        2 or 7 => uses.Count >= 1,
        3 => uses.Count >= 2,
        4 => uses.Count >= 3,
        5 => uses.Any(u => Date(u, "interaction_date")?.Date == DateTime.Today),
        _ => false,
    };

    static object Answer(bool success, string message) => new { IsSuccess = success, Message = message };

    // ---- Locations

    JObject Store(int id) => Rows("locations").FirstOrDefault(l => I(l, "StoreId") == id);

    List<JObject> Stores(JObject b, string program, JObject member) =>
        Paged(Rows("locations").Where(l => InList(l["_programs"], program)).Select(l => LocationOut(l, D(b, "latitude"), D(b, "longitude"), member)).OrderBy(l => (double)l["Distance"]),
            S(b, "keyword"), I(b, "page")).ToList();

    // A store with its distance in miles from the given point (-1 when the point is unknown) and its logos as bytes.
    static JObject LocationOut(JObject store, double latitude, double longitude, JObject member)
    {
        var o = Out(store);
        o["Distance"] = latitude == 0 && longitude == 0 ? -1 : Math.Round(Miles(latitude, longitude, D(store, "Latitude"), D(store, "Longitude")), 2);
        o["BrandLogoFileName"] = BlankPng;
        o["CorporateLogoFileName"] = BlankPng;
        o["IsFavorite"] = member != null && InList(member["_stores"], S(store, "StoreId"));
        return o;
    }

    static double Miles(double lat1, double lon1, double lat2, double lon2)
    {
        double Rad(double degrees) => degrees * Math.PI / 180;
        double a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 3958.8 * 2 * Math.Asin(Math.Sqrt(a));
    }

    // ---- Age-verification records

    int TalrizoStatus(JObject member) => Rows("talrizoEaivCusts").Where(r => S(r, "card_id") == S(member, "CardID")).Select(r => I(r, "eaiv_status")).FirstOrDefault();

    // By record id, else card id, else customer id, else first and last name (with city and birth date when given).
    IEnumerable<JObject> FindAgeRows(string table, string[] columns, JObject q)
    {
        string idKey = columns[0];
        var rows = Rows(table);
        if (I(q, idKey) > 0) return rows.Where(r => I(r, idKey) == I(q, idKey));
        if (I(q, "card_id") > 0) return rows.Where(r => I(r, "card_id") == I(q, "card_id"));
        if (I(q, "cust_id") > 0) return rows.Where(r => I(r, "cust_id") == I(q, "cust_id"));
        if (S(q, "first_name") == "" || S(q, "last_name") == "") return [];
        string dob = BirthDate(q);
        return rows.Where(r => Same(r, q, "first_name") && Same(r, q, "last_name") && (S(q, "city") == "" || Same(r, q, "city")) && (dob == "" || S(r, "birth_date") == dob));
    }

    // Upsert: the fields given replace the stored ones (empty ones keep them); the record id, or -1 without a key.
    int UpsertAgeRow(string table, string[] columns, JObject q)
    {
        string idKey = columns[0], statusKey = columns[5];
        if (I(q, idKey) <= 0 && I(q, "card_id") <= 0 && I(q, "cust_id") <= 0 && (S(q, "first_name") == "" || S(q, "last_name") == "")) return -1;
        var row = FindAgeRows(table, columns, q).FirstOrDefault();
        if (row == null)
        {
            row = new JObject();
            foreach (var column in columns) row[column] = column == idKey || column == statusKey || column is "card_id" or "cust_id" or "account_id" ? 0 : "";
            row[idKey] = Rows(table).Select(r => I(r, idKey)).DefaultIfEmpty(8000).Max() + 1;
            ((JArray)_data[table]).Add(row);
        }
        foreach (var property in q.Properties())
        {
            string key = property.Name switch { "email" => "email_addr", "dob" => "birth_date", "tobaccoResponses" => "tobacco_responses", _ => property.Name };
            string value = key == "birth_date" ? BirthDate(q) : S(q, property.Name);
            if (key == idKey || key != statusKey && (value == "" || value == "0")) continue;
            row[key] = key == "birth_date" ? value : property.Value;
        }
        return I(row, idKey);
    }

    // yyyy-MM-dd from "dob" or "birth_date" written as yyyy-MM-dd, yyyyMMdd or a date.
    static string BirthDate(JObject q)
    {
        string text = S(q, q["dob"] != null ? "dob" : "birth_date");
        if (Regex.IsMatch(text, @"^\d{8}$")) text = $"{text[..4]}-{text[4..6]}-{text[6..]}";
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
    }

    static bool Same(JObject row, JObject q, string key) => string.Equals(S(row, key), S(q, key), StringComparison.OrdinalIgnoreCase);

    // ---- Data helpers

    IEnumerable<JObject> Rows(string table) => ((JArray)_data[table]).Cast<JObject>();

    static IEnumerable<JObject> Paged(IEnumerable<JObject> items, string search, int page) => items
        .Where(d => search == "" || string.Join(" ", new[] { "Title", "Subtitle", "Name", "Address1", "City", "State", "ZipCode" }.Select(k => S(d, k))).Contains(search, StringComparison.OrdinalIgnoreCase))
        .Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize);

    static JObject Out(JObject item)
    {
        var o = (JObject)item.DeepClone();
        foreach (var own in o.Properties().Where(p => p.Name.StartsWith('_')).ToList()) own.Remove();
        return o;
    }

    static bool InList(JToken list, string value) => list is JArray array && array.Any(x => x.ToString() == value);
    static void AddTo(JObject o, string key, int id) { if (!InList(o[key], id.ToString(CultureInfo.InvariantCulture))) ((JArray)(o[key] ??= new JArray())).Add(id); }
    static void RemoveFrom(JObject o, string key, int id) { if (o[key] is JArray a) foreach (var x in a.Where(x => x.ToString() == id.ToString(CultureInfo.InvariantCulture)).ToList()) x.Remove(); }

    static string S(JToken t, string key) => t?[key] is JValue { Value: not null } v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : "";
    static int I(JToken t, string key) => int.TryParse(S(t, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
    static double D(JToken t, string key) => double.TryParse(S(t, key), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
    static bool B(JToken t, string key) => t?[key] is JValue { Type: JTokenType.Boolean } v && (bool)v;
    static DateTime? Date(JToken t, string key) => t?[key] is JValue { Value: DateTime d } ? d
        : DateTime.TryParse(S(t, key), CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;

    static string FindSeed() =>
        new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(Server).Assembly.Location) ?? "" }
            .Select(dir => Path.Combine(dir, "seed.json")).FirstOrDefault(File.Exists)
        ?? throw new FileNotFoundException("seed.json is missing beside the stand-in server");

    // Dates in the seed are written relative to the day it is loaded ("today+30", "today-3 17:40"); deal types by name.
    static JObject LoadSeed(string path)
    {
        var data = JObject.Parse(File.ReadAllText(path));
        foreach (var value in data.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
        {
            var m = Regex.Match((string)value, @"^today([+-]\d+)?(?: (\d\d):(\d\d))?$");
            if (!m.Success) continue;
            var date = DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0);
            value.Value = m.Groups[2].Success ? date.AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value)) : date;
        }
        foreach (var item in new[] { "deals", "clubs", "redemptions" }.SelectMany(table => data[table]).Cast<JObject>())
        {
            if (item["DealType"]?.Type == JTokenType.String) item["DealType"] = (int)Enum.Parse<DealType>((string)item["DealType"]);
            item["AgeRestriction"] ??= "";
        }
        foreach (var table in new[] { "devices", "deviceMembers", "couponUses", "outbox" }) data[table] ??= new JArray();
        return data;
    }
}
