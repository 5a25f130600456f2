namespace DordaTra.LCC.App
{
    /// <summary>
    /// None is -1, so default(PerspectiveType), which is 0, is SelfMode rather than None.
    /// </summary>
    public enum PerspectiveType
    {
        None = -1,
        SelfMode = 0,
        PivotMode = 1,
        Avatar = 2,
    }

}
