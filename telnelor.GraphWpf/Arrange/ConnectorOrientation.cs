/*
 * Names the side of a node where a connector attaches, or none.
 */
using System.Windows;
using System.Windows.Controls;


namespace telnelor.GraphWpf.Arrange
{
    public enum ConnectorOrientation { None, Left, Top, Right, Bottom }
}
