namespace DordaTra.LCC.App
{
    /// <summary>
    /// Model import stages: None, then Importing, then Preview.
    /// </summary>
    public enum ModelImportStatus
    {
        None, 
        Importing,
        Preview,
    }

}
