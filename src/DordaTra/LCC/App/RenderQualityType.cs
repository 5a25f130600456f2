namespace DordaTra.LCC.App
{
    /// <summary>
    /// No None member, so the default zero value is Performance.
    /// </summary>
    public enum RenderQualityType
    {
        Performance,
        Balance,
        Ultra,
    }
}
