namespace DordaTra.LCC.App
{
    /// <summary>
    /// rotation direction (horizontal)
    /// </summary>
    public enum RotateDirection
    {
        /// <summary>
        /// None is 0, so an unassigned field means neither direction.
        /// </summary>
        None,
        Clockwise,
        Anticlockwise,
    }

}
