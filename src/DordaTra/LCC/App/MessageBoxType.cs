namespace DordaTra.LCC.App
{
    /// <summary>
    /// Message box styles; None is the zero default, then OK, Whether, Prompt.
    /// </summary>
    public enum MessageBoxType
    {
        None,
        OK,
        Whether,
        Prompt,
    }

}
