/*
 * Copy operation choices by scope: none, pattern, part or bank.
 */
namespace P3Tools2.Controls
{
    public enum Operation
    {
        NoOp,
        CopyPattern,
        CopyPart,
        CopyBank
    }
}
