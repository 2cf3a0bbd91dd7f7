/*
 * Exercises the app's SQLite repositories directly, writing through the App instances and often
 * reading back through freshly created repositories, so each check sees what reached the device
 * file rather than state held in one object. One test also opens the file with SQLiteConnection to
 * count rows in the table itself. The locale and location tests remove their rows when done;
 * culture changes are undone in finally.
 */
using System.Globalization;
using Microsoft.Maui.ApplicationModel;
using SQLite;
using Universal.Models;
using Universal.SqliteRepositories;
using Xunit;

namespace Universal.Tests;

/// <summary>The app's own SQLite repositories on the device's file (LocalApplicationData/AppInfo.PackageName).</summary>
public class RepositoryTests
{
    /// <summary>
    /// The device file under TestApp.DeviceFolder named by the package, opened here to check rows
    /// without a repository.
    /// </summary>
    static readonly string DeviceFile = Path.Combine(TestApp.DeviceFolder, AppInfo.PackageName);

    [Fact]
    public void DeviceSpecUpsertKeepsOneRowWithTheLastValue()
    {
        // A new key on every run, so a row left by an earlier run cannot make the first lookup
        // succeed.
        var key = "TestSpec" + Guid.NewGuid().ToString("N");
        Assert.False(App.DeviceSpecRepo.TryGetDeviceSpecValue(key, out var missing));
        Assert.Null(missing);

        // Both calls report one row: the first inserts, the second overwrites.
        Assert.Equal(1, App.DeviceSpecRepo.UpSertDeviceSpec(key, "first"));
        Assert.Equal(1, App.DeviceSpecRepo.UpSertDeviceSpec(key, "second"));

        // A new repository instance reads the file, so the value was stored and not only held by
        // App.DeviceSpecRepo.
        Assert.True(new DeviceSpecRepository().TryGetDeviceSpecValue(key, out var value));
        Assert.Equal("second", value);
        using var file = new SQLiteConnection(DeviceFile);
        // Counting in the table proves the second upsert replaced the row instead of adding one.
        Assert.Equal(1, file.ExecuteScalar<int>("SELECT COUNT(*) FROM DeviceSpecs WHERE KeyName = ?", key));
    }

    [Fact]
    public void WalletLocationIsAddedUpdatedReadAndRemoved()
    {
        var store = new SyrenoAppLocation
        {
            StoreId = 9901, Name = "Test Store", Address1 = "1 Test St", City = "Columbus", State = "OH", ZipCode = "43215",
            Latitude = 39.9625, Longitude = -83.0007, Distance = 1.5, BrandLogoFileNameUrl = "brand.png", CorporateLogoFileNameUrl = "corp.png",
        };
        Assert.Equal(1, App.WalletRepository.AddLocation(store));
        store.Name = "Renamed Store";
        store.Latitude = 40.0992;
        // Adding a store already saved updates it in place, again returning 1.
        Assert.Equal(1, App.WalletRepository.AddLocation(store));

        var saved = Assert.Single(new WalletRepository().GetLocations(), l => l.StoreId == 9901);
        Assert.Equal(("Renamed Store", "1 Test St", "Columbus", "OH", "43215"), (saved.Name, saved.Address1, saved.City, saved.State, saved.ZipCode));
        Assert.Equal((40.0992, -83.0007, 1.5), (saved.Latitude, saved.Longitude, saved.Distance));
        // IsFavorite was never set on the input, yet the saved location reads true.
        Assert.Equal(("brand.png", "corp.png", true), (saved.BrandLogoFileNameUrl, saved.CorporateLogoFileNameUrl, saved.IsFavorite));

        Assert.Equal(1, App.WalletRepository.RemoveLocation(9901));
        Assert.DoesNotContain(App.WalletRepository.GetLocations(), l => l.StoreId == 9901);
        // Removing a store that is not there returns 0 rather than throwing.
        Assert.Equal(0, App.WalletRepository.RemoveLocation(9901));
    }

    [Fact]
    public void WalletLocationSavedInOneLocaleIsReadInAnother()
    {
        var culture = CultureInfo.CurrentCulture;
        var store = new SyrenoAppLocation { StoreId = 9902, Name = "Test Store", Latitude = 39.9625, Longitude = -83.0007, Distance = 1.5 };
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal(1, App.WalletRepository.AddLocation(store));
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // the phone's language changed: a decimal comma
            var saved = Assert.Single(App.WalletRepository.GetLocations(), l => l.StoreId == 9902);
            // The doubles come back exactly under a decimal comma, so reading does not depend on
            // the current culture.
            Assert.Equal((39.9625, -83.0007, 1.5), (saved.Latitude, saved.Longitude, saved.Distance));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            // Restoring the culture and removing the row in finally keeps a failure from affecting
            // later tests.
            App.WalletRepository.RemoveLocation(9902);
        }
    }

    [Fact]
    public void NotificationIsStoredOnceAndHiddenOnceDismissed()
    {
        var sent = new DateTime(2025, 3, 4, 9, 30, 0);
        var notification = Notification.ConvertSyrenoAppNotification(new SyrenoAppNotification
        {
            NotificationId = 99001, Title = "Test title", BodyText = "Test body", SubText = "Test", PriorityId = 2, PromotionId = 101, SentDate = sent,
        });
        // The first add returns 1; adding the same NotificationId again returns -1.
        Assert.Equal(1, App.NotificationRepository.AddNotification(notification));
        Assert.Equal(-1, App.NotificationRepository.AddNotification(notification));

        var stored = Assert.Single(new NotificationRepository().GetNotifications(), n => n.NotificationId == 99001);
        Assert.Equal(("Test title", "Test body", "Test", 101, sent), (stored.Title, stored.BodyText, stored.SubText, stored.PromotionId, stored.SentDate));
        // PriorityId 2 maps to Medium, and a converted notification starts active and not
        // dismissed.
        Assert.Equal((Enums.NotificationPriorities.Medium, true, false), (stored.PriorityId, stored.Active, stored.Dismissed));

        stored.Active = false;
        Assert.Equal(1, App.NotificationRepository.EditNotification(stored));
        // An inactive notification is still listed.
        Assert.False(Assert.Single(App.NotificationRepository.GetNotifications(), n => n.NotificationId == 99001).Active);

        stored.Dismissed = true;
        Assert.Equal(1, App.NotificationRepository.EditNotification(stored));
        // Once dismissed, it is no longer returned by GetNotifications.
        Assert.DoesNotContain(App.NotificationRepository.GetNotifications(), n => n.NotificationId == 99001);
        // Editing an id that was never added returns -1.
        Assert.Equal(-1, App.NotificationRepository.EditNotification(new Notification { NotificationId = 99002 }));
    }
}
