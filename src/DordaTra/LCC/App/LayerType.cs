namespace DordaTra.LCC.App
{
    /// <summary>
    /// Values are set explicitly and are not sequential; 5 is Unity's built-in UI layer.
    /// </summary>
    public enum LayerType
    {
        None = 0,
        UI = 5,
        Player = 6,
        Model = 8,
    }

}
