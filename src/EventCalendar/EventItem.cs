namespace EventCalendar
{
    /// <summary>
    /// An event of the calendar and the user who leads it.
    /// </summary>
    public class EventItem
    {
        public string Name { get; set; }
        public string User { get; set; }
    }
}
