/*
 * Clip kinds; DrawingBox is pinned at 9, leaving values 4 to 8 unused.
 */
namespace DordaTra.LCC.App
{
    public enum ClipCategory
    {
        None,
        Inner,
        Outer,
        Smear,
        DrawingBox = 9
    }
}
