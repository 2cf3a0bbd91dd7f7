/*
 * Fetches each kind of offer from the test server through SharedClient, runs it through its
 * model's static mapper, and compares the mapped fields with the values the pages bind to. One
 * test covers deals, coupons, for-me deals, rebates, age-restricted offers, redemptions, clubs and
 * notifications, so the server's seed data behind the fixed ids and texts must stay as these
 * assertions expect. Dates are compared relative to DateTime.Today, so the test does not depend on
 * the day it runs.
 */
using Universal.Enums;
using Universal.Models;
using Universal.WebClients;
using Xunit;

namespace Universal.Tests;

/// <summary>The server's offers and notifications mapped to what the pages show (Alice's wallet and the listings).</summary>
public class MapperTests
{
    /// <summary>
    /// Card number for the calls that take a card, redemptions and clubs, rather than the numeric
    /// ids passed to the other wallet calls.
    /// </summary>
    const string AliceCard = "636326033300000011";

    /// <summary>
    /// Builds the date part of a mapped Subtext: today plus the given days, formatted
    /// month/day/year, so Expires(30) is the date 30 days ahead.
    /// </summary>
    static string Expires(int days) => $"{DateTime.Today.AddDays(days):MM/dd/yyyy}";

    [Fact]
    public async Task OffersOfEachKindBecomeTheirClassWithTheValuesThePagesRead()
    {
        // Mapped image sources are the server's base URL plus an Images/ folder and the file name,
        // so this prefix is compared in full.
        var images = TestApp.Server.BaseUrl + "Images/";

        // Assert.Single with a predicate both picks the offer and fails if its id is missing or
        // repeated in the list.
        var deal = Deal.MapFromSyrenoAppDeal(Assert.Single(await SharedClient.GetWalletDeals(5001, 1431), d => d.PromotionId == 101));
        Assert.Equal((101, "2 for $4 Energy Drinks", "Any two 16 oz energy drinks", DealTypes.PromoDeal, true), (deal.Id, deal.Title, deal.Description, deal.DealType, deal.IsFavorite));
        // The expiration date must be exact to the day, and the Subtext is "Expires " followed by
        // that same date formatted.
        Assert.Equal((DateTime.Today.AddDays(30), "Expires " + Expires(30)), (deal.ExpirationDate, deal.Subtext));
        Assert.Equal((images + "deal_101.png", "012345678905", "BEVERAGES"), (deal.ImageSource, deal.UPC, deal.CategoryName));

        var coupon = Coupon.MapFromSyrenoAppDeal(Assert.Single(await SharedClient.GetWalletCoupons(5001, 1431), d => d.PromotionId == 201));
        Assert.Equal((DealTypes.Coupons, 2, true, true, "022345678904"), (coupon.DealType, coupon.TypeId, coupon.IsCoupon, coupon.IsFavorite, coupon.UPC));

        BaseDeal forMe = ForMeDeal.MapFromSyrenoAppDeal(Assert.Single(await SharedClient.GetWalletForMeDeals(5001), d => d.PromotionId == 251));
        Assert.Equal(("Double Points on Car Washes", DealTypes.ForMeDeal, "Expires " + Expires(14)), (forMe.Title, forMe.DealType, forMe.Subtext));
        // The for-me deal, typed here only as BaseDeal, must also be a Coupon.
        Assert.IsAssignableFrom<Coupon>(forMe);

        // The rebate is the only deal GetDeals returns for the search text "Motor Oil"; only the
        // end of its Subtext is fixed.
        var rebate = Rebate.MapFromSyrenoAppDeal(Assert.Single(await SharedClient.GetDeals(5001, 1431, "Motor Oil", 1)));
        Assert.Equal((301, DealTypes.RebateDeal, false, DateTime.Today.AddDays(60)), (rebate.Id, rebate.DealType, rebate.IsFavorite, rebate.ExpirationDate));
        Assert.EndsWith(Expires(60), rebate.Subtext);

        var lfp = LfpDeal.MapFromSyrenoAppDeal(Assert.Single(await SharedClient.GetAgeRestrictedLfpDeals(""), d => d.PromotionId == 351));
        Assert.Equal((DealTypes.LFPDeal, images + "lfp_351.png", "042345678902", "Buy 2 Packs, Save $1"), (lfp.DealType, lfp.ImageSource, lfp.UPC, lfp.Title));

        var redemption = Redemption.MapFromSyrenoRedemption(Assert.Single(await SharedClient.GetWalletRedemptions(AliceCard), r => r.PromotionId == 501));
        Assert.Equal((DealTypes.Redemptions, 200, true, true), (redemption.DealType, redemption.PointsNeeded, redemption.IsInstantRedemption, redemption.IsFavorite));
        Assert.Equal((images + "redeem_501.png", "052345678901"), (redemption.ImageSource, redemption.UPC));

        var club = CardClub.MapFromSyrenoCardClub(Assert.Single(await SharedClient.GetWalletClubs(AliceCard), c => c.PromotionId == 401));
        // Percentage is CurrentItems over ItemsNeeded: 3 / 5 = 0.6.
        Assert.Equal((DealTypes.Clubs, 3, 5, 0.6), (club.DealType, club.CurrentItems, club.ItemsNeeded, club.Percentage));
        // One slot per item needed, the first CurrentItems of them filled: five slots, three true.
        Assert.Equal(new[] { true, true, true, false, false }, club.ProgressBar);

        // A 12-digit PLU code gets its UPC-A check digit from its first 11 digits (the server's 201, 351 and 501 carry
        // other last digits); an untyped deal is a promo deal.
        var untyped = Deal.MapFromSyrenoAppDeal(new SyrenoAppDeal { PLUCode = "012345678900" });
        // Traced through UPC-A: digits in odd places 0+2+4+6+8+0 = 20, times 3 is 60, plus even
        // places 1+3+5+7+9 = 25 gives 85, and 10 - 5 makes the check digit 5.
        Assert.Equal(("012345678905", DealTypes.PromoDeal), (untyped.UPC, untyped.DealType));

        // Every notification the server returns is converted, and two are then picked out by id.
        var notifications = (await SharedClient.GetNotifications(1431, 0)).Select(Notification.ConvertSyrenoAppNotification).ToList();
        var linked = Assert.Single(notifications, n => n.NotificationId == 9002);
        // A notification that carries promotion 101, the deal checked above, is not message-only.
        Assert.Equal(("Energy drinks: 2 for $4", 101, NotificationPriorities.Medium, false), (linked.Title, linked.PromotionId, linked.PriorityId, linked.MessageOnly));
        // SentDate is two days before today at 12:30, the 12.5 hours being added to midnight.
        Assert.Equal((true, false, DateTime.Today.AddDays(-2).AddHours(12.5)), (linked.Active, linked.Dismissed, linked.SentDate));
        var welcome = Assert.Single(notifications, n => n.NotificationId == 9001);
        // With no promotion, id 0, the notification is message-only.
        Assert.Equal((0, true), (welcome.PromotionId, welcome.MessageOnly));
    }
}
