namespace Charstats
{
    /// <summary>
    /// Unlike System.Threading.TimerCallback, this one takes no state argument.
    /// </summary>
    public delegate void TimerCallback();

    /// <summary>
    /// Data holds the keys of Data.dis.
    /// </summary>
    public delegate void StartupCallback(bool success, SON.Setting data);

    /// <summary>
    /// The website's answer, or the error's message when success is false.
    /// </summary>
    public delegate void RequestCallback(bool success, string message);

    /// <summary>
    /// Items is null when success is false.
    /// </summary>
    public delegate void EventListCallback(bool success, System.Collections.Generic.List<EventCalendar.EventItem> items);
}
