/*
 * Carries a TxCompleteStatus as a read-only event argument, set once through the constructor.
 */
using System;

namespace P3Tools2.Protocols
{
  public class TxCompleteEventArgs : EventArgs
  {
    private TxCompleteStatus _Status;
    public TxCompleteEventArgs(TxCompleteStatus status)
    {
      _Status = status;
    }
    public TxCompleteStatus Status
    {
      get { return _Status; }
    }
  }
}
