/*
 * Lists how an edge's bends are placed: freehand, as a bus, or with one or two bend points, each
 * vertical or horizontal.
 */
using System.Windows;
using System.Windows.Controls;

namespace telnelor.GraphWpf
{
    public enum RoutingStyle
    {
        FreeHand,
        BusVertical,
        BusHorizontal,
        OnePointVertical,
        OnePointHorizontal,
        TwoPointVertical,
        TwoPointHorizontal
    }
}
