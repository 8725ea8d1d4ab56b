using System;

namespace P3Tools2.Protocols
{
  /// <summary>
  /// Carries the outcome of a finished reception to event handlers; the status is fixed at
  /// construction.
  /// </summary>
  public class RxCompleteEventArgs : EventArgs
  {
    private RxCompleteStatus _Status;
    public RxCompleteEventArgs(RxCompleteStatus status)
    {
      _Status = status;
    }
    public RxCompleteStatus Status
    {
      get { return _Status; }
    }
  }
}
