/*
 * Lists layering methods for arranging nodes; None has the explicit value 100.
 */
using System.Windows;
using System.Windows.Controls;

namespace telnelor.GraphWpf.Arrange
{
    enum LayeringStrategy
    {
        LongestPath,
        ShortestPath,
        Simplex,
        CoffmanGraham,
        Squared,
        None = 100
    }
}
