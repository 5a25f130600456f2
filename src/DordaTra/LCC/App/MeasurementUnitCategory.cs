namespace DordaTra.LCC.App
{
    /// <summary>
    /// Starts at 1, so default(MeasurementUnitCategory), which is 0, matches no named unit.
    /// </summary>
    public enum MeasurementUnitCategory
    {
        Meter = 1,
        Centimeter,
        Feet,
        Inch,
    }

}
