/*
 * Lists the node layout choices: none, circular, tree and two layered.
 */
namespace telnelor.GraphWpf.Arrange
{
    public enum ArrangementStyle
    {
        None,
        Circular,
        Tree,
        LayeredShortest,
        LayeredLongest
    }
}
