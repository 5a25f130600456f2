namespace DordaTra.LCC.App
{
    /// <summary>
    /// Starts at 1, so a zero value matches neither Metric nor Imperial.
    /// </summary>
    public enum MeasurementUnitType
    {
        Metric = 1,
        Imperial,
    }

}
