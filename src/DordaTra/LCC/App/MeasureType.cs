namespace DordaTra.LCC.App
{
    /// <summary>
    /// Measurement kinds; the lowercase string forms are kept separately in Const.
    /// </summary>
    public enum MeasureType
    {
        None,
        Distance,
        Area,
    }

}
