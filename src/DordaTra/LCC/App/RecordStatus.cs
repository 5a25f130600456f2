namespace DordaTra.LCC.App
{
    /// <summary>
    /// Recording states; None is the zero default, followed by Editing, Preview, Recording.
    /// </summary>
    public enum RecordStatus
    {
        None,
        Editing,
        Preview,
        Recording,
    }

}
