namespace DordaTra.LCC.App
{
    /// <summary>
    /// None is 0; Normal and Rotating follow as 1 and 2.
    /// </summary>
    public enum LoadingMode
    {
        None,
        /// <summary>
        /// Loading Indicator
        /// </summary>
        Normal,
        /// <summary>
        /// Logo Image Rotating
        /// </summary>
        Rotating,
        }
}
