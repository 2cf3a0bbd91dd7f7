/*
 * Builds a three-column month, day and year picker grid and keeps the day list, the chosen date
 * and an age check consistent as the user picks. BuildControl creates the pickers into the shared
 * array p, fills months 1–12, the days of the current month, and years from the current year down
 * to 1900, then wires every picker to SetDaysInMonth. On each change that handler rebuilds the day
 * list when month or year moved, clamps the day, then sets selectedDate and Verified. The pickers
 * exist only after BuildControl runs, and the constructor's date is never pushed into them.
 */
namespace Universal.Utilities
{
    public class DateSelection
    {
        public bool Verified { get; set; }

        /// <summary>
        /// Index 0 is the month picker, 1 the day picker and 2 the year picker; every entry is null
        /// until BuildControl fills it.
        /// </summary>
        public Picker[] p = new Picker[3];

        public DateTime selectedDate = new DateTime();
        public DateSelection()
        {
        }

        public DateSelection(DateTime dt)
        {
            selectedDate = dt;
        }

        public Grid BuildControl()
        {
            DateTime dt = DateTime.Now;

            var grid = new Grid();
            
            for (int i = 0; i < 3; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var stack = new VerticalStackLayout
                {
                    Margin = 5
                };

                var topLabel = new Label
                {
                    Text = i is 0 ? "Month" : i is 1 ? "Day" : "Year",
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                };

                var pickerborder = new Border
                {
                    HeightRequest = 50,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(10) }
                };

                var pickergrid = new Grid();
                pickergrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                pickergrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

                p[i] = new Picker
                {
                    FontSize = 20,
                    BackgroundColor = Colors.White,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                if (i == 0)
                {
                    for (int j = 1; j <= 12; j++)
                        p[i].Items.Add(j.ToString());
                } 
                else if (i == 1)
                {
                    var days = DateTime.DaysInMonth(dt.Year, dt.Month);
                    for (int j = 1; j <= days; j++)
                        p[i].Items.Add(j.ToString());
                }
                else if (i == 2)
                {
                    for (int j = dt.Year; j >= 1900; j--)
                        p[i].Items.Add(j.ToString());
                }

                p[i].SelectedIndexChanged += SetDaysInMonth;

                pickerborder.Content = p[i];

                stack.Add(topLabel);
                stack.Add(pickerborder);
                grid.Add(stack);
                grid.SetColumn(stack, i);
            }
            // Each assignment raises SelectedIndexChanged; the month and day calls return early
            // because no year is chosen yet, so the year selection last (index 0, the current
            // year) is what rebuilds the days and sets selectedDate to today.
            p[0].SelectedIndex = dt.Month - 1;
            p[1].SelectedIndex = dt.Day - 1;
            p[2].SelectedIndex = 0;
            return grid;
        }

        private void SetDaysInMonth(object sender, EventArgs e)
        {
            // Month and year are both needed to size the day list, so nothing happens until both
            // have a selection.
            if (p[0] == null || p[2] == null || p[0].SelectedItem == null || p[2].SelectedItem == null) return;
            int y;
            int m;
            int d;

            // Only a month or year change can alter the number of days, so a day change skips
            // straight to computing the date.
            if (sender != p[1])
            {
                y = int.Parse(p[2].SelectedItem.ToString());
                m = int.Parse(p[0].SelectedItem.ToString());
                d = 1;
                // The previous day is kept so it can be restored after the list is rebuilt,
                // defaulting to 1 when none was chosen.
                if (p[1] != null && p[1].SelectedItem != null) d = int.Parse(p[1].SelectedItem.ToString());
                int days = GetDaysInMonth(y, m);

                // Re-selecting a day after refilling raises this handler again with the day picker
                // as sender, which computes the date.
                p[1].Items.Clear();

                for (int j = 1; j <= days; j++)
                    p[1].Items.Add(j.ToString());

                // Clamps the day to the new month: day 31 with month 2 of a non-leap year gives 28
                // days, so 31 is not below 28 and index 27 selects day 28.
                if (d < days)
                    p[1].SelectedIndex = d - 1;
                else
                    p[1].SelectedIndex = days - 1;
            }

            if (p[0] != null && p[0].SelectedItem != null && p[0].SelectedItem.ToString().Length > 0 &&
                p[1] != null && p[1].SelectedItem != null && p[1].SelectedItem.ToString().Length > 0 &&
                p[2] != null && p[2].SelectedItem != null && p[2].SelectedItem.ToString().Length > 0)
            {
                y = int.Parse(p[2].SelectedItem.ToString());
                m = int.Parse(p[0].SelectedItem.ToString());
                d = int.Parse(p[1].SelectedItem.ToString());

                selectedDate = new DateTime(y, m, d);

                int age = getAgeInYears(selectedDate, DateTime.Now.Date);
                // Verified is true only when the age on today's date is 21 or more.
                Verified = age >= 21;
            }

            return;
        }

        /// <summary>
        /// Subtracts the years, then removes one if the birthday has not yet come this year; day 15
        /// of month 6 checked against day 14 of month 6 gives the year difference minus one.
        /// </summary>
        public int getAgeInYears(DateTime birthdate, DateTime presentDate)
        {
            int age = presentDate.Year - birthdate.Year;
            if (birthdate.Month > presentDate.Month || (birthdate.Month == presentDate.Month && birthdate.Day > presentDate.Day)) age--;

            return age;
        }

        private int GetDaysInMonth(int year, int month)
        {
            return DateTime.DaysInMonth(year, month);
        }
    }
}
