namespace Charstats
{
    /// <summary>
    /// Unlike System.Threading.TimerCallback, this one takes no state argument.
    /// </summary>
    public delegate void TimerCallback();
}
