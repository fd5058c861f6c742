// Stand-in for the UI date picker asset (UI.Dates): the date the player picked, and its text.
namespace UI.Dates
{
    public class DatePicker
    {
        // Stays at a harmless date when none is picked.
        public DateTime SelectedDate { get; set; }
    }

    public static class DateExtensions
    {
        public static string ToDateString(this DateTime date) => date.ToString("yyyy-MM-dd");
    }
}
