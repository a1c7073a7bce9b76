/*
 * Enumerations for how a shape relates to another region and for which kind of geometry a shape
 * is.
 */
namespace telnelor.GeometryWpf
{
    public enum ShapeOverlapping
    {
        Contains = 1,
        Intersects = 2,
        Outside = 3
    }

    public enum ShapeType
    {
        Unknown = 0,
        Rectangle = 1,
        Circle = 2,
        Polygon = 3,
        Freeform = 4,
        Multishape = 5,
        Pointcloud = 6,
        Polyline = 7
    }
}
