namespace DordaTra.LCC.App
{
    /// <summary>
    /// Video playback states, from None through Prepared and Playing to Complete.
    /// </summary>
    public enum VideoStatus
    {
        None,
        Prepared,
        Playing,
        Pause,
        Resume,
        Stop,
        Complete,
    }

}
