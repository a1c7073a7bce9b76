/*
 * Lists the outline shapes available for drawing a node.
 */
namespace telnelor.GraphWpf
{
    public enum NodeShape
    {
        RoundRect,
        Rectangle,
        Circle,
        TrianglePeakUp,
        TrianglePeakDown,
        Caret,
        None
    }
}
