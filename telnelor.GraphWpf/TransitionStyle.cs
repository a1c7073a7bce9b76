/*
 * Picks whether an edge is drawn as straight segments or Bézier curves.
 */
using System.Windows;
using System.Windows.Controls;

namespace telnelor.GraphWpf
{
    public enum TransitionStyle
    {
        Straight,
        Bezier
    }
}
