namespace DordaTra.LCC.App
{
    /// <summary>
    /// Menu entries; 101 and 102 are kept apart from the small values 1 and 2.
    /// </summary>
    public enum MenuType
    {
        None = 0,
        SaveAs = 1,
        ImportModel = 2,
        PLY = 101,
        LCC = 102,
    }

}
