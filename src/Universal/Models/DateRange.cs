namespace Universal.Models
{
    // One calendar month, as offered in the transactions month picker.
    public class DateRange
    {
        // The current month.
        public DateRange() : this(DateTime.Now) { }

        private DateRange(DateTime dayInMonth)
        {
            Start = new DateTime(dayInMonth.Year, dayInMonth.Month, 1);
            End = Start.AddMonths(1).AddTicks(-1);
        }

        // First moment of the month.
        public DateTime Start { get; }

        // Last moment of the month.
        public DateTime End { get; }

        public bool Contains(DateTime date) => date >= Start && date <= End;

        // The month before.
        public static DateRange operator --(DateRange range) => new(range.Start.AddMonths(-1));

        // Same month, same range: TransactionsVM keeps SelectedDateRange across reloads that rebuild DateRanges,
        // and the picker finds it among them by Equals.
        public override bool Equals(object obj) => obj is DateRange other && other.Start == Start;

        public override int GetHashCode() => Start.GetHashCode();

        // Picker text, e.g. "December 2026".
        public override string ToString() => Start.ToString("MMMM yyyy");
    }
}
