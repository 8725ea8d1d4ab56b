/*
 * Holds one BarCell and one Operation as two settable properties with no logic of their own.
 */
namespace P3Tools2.Controls
{
  public class SharedData
  {
    private BarCell _CopyCell;
    private Operation _Operation;
    public BarCell CopyCell
    {
      get { return _CopyCell; }
      set { _CopyCell = value; }
    }
    public Operation Operation
    {
      get { return _Operation; }
      set { _Operation = value; }
    }

  }
}
