/*
 * Builds DateSelection's three pickers on their own, without a page, and checks the 21-year
 * cut-off and that the day list follows the picked month.
 */
using Universal.Utilities;
using Xunit;

namespace Universal.Tests;

public class AlcoholAgeGateTests
{
    /// <summary>
    /// Sets the year by its text first, then month and day by indexes from zero, each on the main
    /// thread, as the gate popup test does.
    /// </summary>
    static DateSelection Pick(DateTime birthDate)
    {
        var date = new DateSelection();
        date.BuildControl();
        TestApp.OnMainThread(() => date.p[2].SelectedIndex = date.p[2].Items.IndexOf(birthDate.Year.ToString()));
        TestApp.OnMainThread(() => date.p[0].SelectedIndex = birthDate.Month - 1);
        TestApp.OnMainThread(() => date.p[1].SelectedIndex = birthDate.Day - 1);
        return date;
    }

    [Fact]
    public void PickedBirthDateVerifiesOnlyFromTheTwentyFirstBirthday()
    {
        var today = DateTime.Today;
        // Exactly 21 years before today verifies; one day later does not.
        Assert.True(Pick(today.AddYears(-21)).Verified);
        Assert.False(Pick(today.AddYears(-21).AddDays(1)).Verified);
    }

    [Fact]
    public void DayListFollowsThePickedMonth()
    {
        var date = Pick(new DateTime(2000, 1, 31));
        // Moving from the 31st of the first month to the second month of a leap year leaves 29
        // days in the list and clamps selectedDate to the 29th.
        TestApp.OnMainThread(() => date.p[0].SelectedIndex = 1);
        Assert.Equal(29, date.p[1].Items.Count);
        Assert.Equal(new DateTime(2000, 2, 29), date.selectedDate);
    }
}
