/*
 * Declares one parameterless void Arrange call, so implementers must hold whatever state arranging
 * needs.
 */
namespace telnelor.GraphWpf.Arrangement
{
    public interface IArrangement
    {
        void Arrange();
    }
}
