/*
 * Signs in the seed member with five dated transactions, opens the Transactions page by route, and
 * checks that the picker offers one month per choice and that the list follows the month picked.
 * Expected ids come from the seed's days-ago offsets, so the test holds whatever today's date is.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Universal.Models;
using Universal.Pages;
using Universal.ViewModels;
using Xunit;

namespace Universal.Tests;

/// <summary>The Transactions page (TransactionsVM): the member's transactions month by month.</summary>
public class TransactionsTests
{
    // Alice's transactions in the seed: id and days ago.
    static readonly (int Id, int DaysAgo)[] Alices = [(70001, 0), (70002, 3), (70003, 17), (70004, 40), (70005, 75)];

    /// <summary>
    /// Each transaction is placed at noon, DaysAgo days before today, and kept if the month
    /// contains that moment; with today the 2nd, 70002 (3 days ago) falls in the previous month.
    /// </summary>
    static int[] In(DateRange month) => Alices.Where(t => month.Contains(DateTime.Today.AddDays(-t.DaysAgo).AddHours(12))).Select(t => t.Id).ToArray();

    static void Shows(TransactionsVM vm, int[] ids)
    {
        // On timeout the assertion runs once more, so a failure reports the ids actually shown
        // instead of a bare timeout.
        try { TestApp.Eventually(() => !vm.IsWorking && vm.Transactions.Select(t => t.TransactionId).SequenceEqual(ids)); }
        catch (TimeoutException) { Assert.Equal(ids, vm.Transactions.Select(t => t.TransactionId)); }
    }

    [Fact]
    public async Task TransactionsShowTheCurrentMonthThenTheMonthChosen()
    {
        var shell = TestApp.SignIn("636326033300000011", "Sunrise#2024");
        await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
        await TestApp.OnMainThread(() => shell.GoToAsync("Transactions"));
        var page = Assert.IsType<Transactions>(shell.CurrentPage);
        var vm = page.TransactionsVM;
        var picker = page.GetVisualTreeDescendants().OfType<Picker>().Single();

        // One month a choice, from this one back to the month of her first transaction (75 days ago).
        TestApp.Until(() => vm.DateRanges.Count > 1 && !vm.IsWorking);
        // A DateRange made without arguments is expected to equal the first choice, the current
        // month.
        var thisMonth = new DateRange();
        Assert.Equal(thisMonth, vm.DateRanges[0]);
        Assert.True(vm.DateRanges[^1].Contains(DateTime.Today.AddDays(-75)));
        Assert.True(picker.IsVisible);
        Shows(vm, In(thisMonth));

        // Changing SelectedIndex on the main thread acts as a user's choice, which must send
        // GetTransactions again with that month's start date.
        TestApp.OnMainThread(() => picker.SelectedIndex = 1);
        Shows(vm, In(vm.DateRanges[1]));
        // Keeps the comparison above from passing on two empty lists.
        Assert.NotEmpty(In(vm.DateRanges[1]));
        Assert.Contains(vm.DateRanges[1].Start.ToString("yyyy-MM-dd"), TestApp.Server.LastReceived("GetTransactions"));

        TestApp.OnMainThread(() => picker.SelectedIndex = 0);
        Shows(vm, In(thisMonth));
        await TestApp.OnMainThread(() => shell.GoToAsync(".."));
    }
}
