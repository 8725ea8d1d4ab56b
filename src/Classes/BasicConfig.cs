/*
 * A serializable settings object holding a folder path that defaults to C:\, an integer delay and
 * a boolean flag, each behind a plain property.
 */
using System;

namespace P3Tools2.Classes
{
  [Serializable()]
  public class BasicConfig
  {
    private string _SyxFolder = @"C:\";
    private int _BasicSyxDelay;
    private bool _Agreed;

    public string SyxFolder
    {
      get { return _SyxFolder; }
      set { _SyxFolder = value; }
    }

    public int BasicSyxDelay
    {
      get { return _BasicSyxDelay; }
      set { _BasicSyxDelay = value; }
    }

    public bool Agreed
    {
      get { return _Agreed; }
      set { _Agreed = value; }
    }
  }
}
