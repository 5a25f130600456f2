/*
 * Geometry kinds used for shapes: point, line or polygon, or None.
 */
namespace DordaTra.LCC.App
{
    public enum GeometryType
    {
        None,
        Point,
        Line,
        Polygon,
    }

}
