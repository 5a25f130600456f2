namespace DordaTra.LCC.App
{
    /// <summary>
    /// Nine anchor positions in a three-by-three grid; there is no None, so the default is LeftTop.
    /// </summary>
    public enum PivotType
    {
        LeftTop,
        LeftMiddle,
        LeftBottom,
        CenterTop,
        CenterMiddle,
        CenterBottom,
        RightTop,
        RightMiddle,
        RightBottom
    }

}
