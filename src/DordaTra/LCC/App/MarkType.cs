namespace DordaTra.LCC.App
{
    /// <summary>
    /// Mark states: None, the zero default, or Edit.
    /// </summary>
    public enum MarkType
    {
        None,
        Edit
    }

}
