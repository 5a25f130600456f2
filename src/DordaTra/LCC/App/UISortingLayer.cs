namespace DordaTra.LCC.App
{
    /// <summary>
    /// Explicit order values with gaps; Cursor is highest at 100, MessageBox at 99.
    /// </summary>
    public enum UISortingLayer
    {
        None = 0,
        Normal = 1,
        ModelImporter = 7,
        TitleBar = 8,
        ToolBar = 9,
        Loading = 10,
        MessageBox = 99,
        Cursor = 100
    }

}
