/*
 * Declares an arranger type that has no members.
 */
namespace telnelor.GraphWpf.Arrange
{
    class Force
    {
    }
}
