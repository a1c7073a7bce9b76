/*
 * A plain data holder pairing an operation code with its operand and offset.
 */
namespace DependencyAnalysis
{
    public class Instruction
    {
        public long Offset { get; set; }
        public object Operand { get; set; }
        public OperationCode OpCode { get; set; }
    }
}
