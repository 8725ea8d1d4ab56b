/*
 * Pairs each added button with a tab control and a new P3, keeping three parallel lists indexed
 * alike. Setting SelectedIndex bolds and highlights the matching button, shows only its tab and
 * pushes the selected P3's bank bar counts into BankStatus. The indexer replaces a P3 and
 * re-renders it when it is selected. BankStatus must be set before any selection or refresh, since
 * it is used without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using P3.V4;

namespace P3Tools2.Controls
{
  public class VisualP3Manager
  {
    private List<Button> _Buttons = new List<Button>();
    private List<TabControl> _Tabs = new List<TabControl>();
    private List<P3.V4.P3> _P3s = new List<P3.V4.P3>();
    private Font buttonFont; // Computed later.
    private Font boldButtonFont; // Computed later.
    private BankStatus _BankStatus;
    private int _SelectedIndex;

    public VisualP3Manager()
    {
      // Starts at -1 so no button is selected; the loop runs over an empty list here.
      SelectedIndex = -1;
    }

    public BankStatus BankStatus
    {
      get { return _BankStatus; }
      set { _BankStatus = value; }
    }

    public void Add(Button btn, TabControl tab)
    {
      // Fonts are taken from the first button added only, and every later button shares them.
      if (buttonFont == null)
      {
        buttonFont = new Font(btn.Font.FontFamily, btn.Font.Size);
        boldButtonFont = new Font(buttonFont, FontStyle.Bold);
      }

      _Buttons.Add(btn);
      _Tabs.Add(tab);
      foreach (TabPage tp in tab.TabPages)
      {
        if (tp is BankTabPage)
        {
          BankTabPage btp = (BankTabPage)tp;
          btp.VisualP3Manager = this;
        }
      }

      // The new P3 gets the next index, matching the positions of its button and tab in the
      // parallel lists.
      P3.V4.P3 ap3 = new P3.V4.P3();
      ap3.P3Num = _P3s.Count;
      _P3s.Add(ap3);
      RenderP3(tab, ap3);
    }

    public int SelectedIndex
    {
      get { return _SelectedIndex; }
      set
      {
        if (_SelectedIndex != value)
        {
          _SelectedIndex = value;
          for (int idx = 0; idx < _Buttons.Count; idx++)
          {
            // Bank status refresh runs only for the matched index; with -1 or an out-of-range
            // value, no button matches and every tab is hidden.
            if (idx == value)
            {
              _Buttons[idx].Font = boldButtonFont;
              _Buttons[idx].BackColor = Color.PaleTurquoise;
              _Tabs[idx].Visible = true;
              RefreshAllBankStatus();
            }
            else
            {
              _Buttons[idx].Font = buttonFont;
              _Buttons[idx].BackColor = SystemColors.Control;
              _Tabs[idx].Visible = false;
            }
          }
        }
      }
    }
    public List<TabControl> Tabs
    {
      get { return _Tabs; }
    }

    public List<P3.V4.P3> P3s
    {
      get { return _P3s; }
    }

    public P3.V4.P3 this[int p3Num]
    {
      get
      {
        P3.V4.P3 ap3 = null;
        if ((p3Num >= 0) && (p3Num < _P3s.Count))
        {
          ap3 = _P3s[p3Num];
        }
        return ap3;
      }
      set
      {
        if ((value != null) && (p3Num >= 0) && (p3Num < _P3s.Count))
        {
          _P3s[p3Num] = value;
          value.P3Num = p3Num;
          if (p3Num == this.SelectedIndex)
          {
            this.Refresh();
          }
        }
      }
    }
    public int Count
    {
      get { return _P3s.Count; }
    }
    public IEnumerator<P3.V4.P3> GetEnumerator()
    {
      foreach (P3.V4.P3 p3 in _P3s)
      {
        yield return p3;
      }
    }

    public void Refresh()
    {
      if ((_SelectedIndex >= 0) && (_SelectedIndex < Tabs.Count))
      {
        RenderP3(Tabs[_SelectedIndex], _P3s[_SelectedIndex]);
        Tabs[_SelectedIndex].Refresh();
        RefreshAllBankStatus();
      }
      GC.Collect();
    }
    private void RefreshAllBankStatus()
    {
      P3.V4.P3 p3 = _P3s[_SelectedIndex];
      foreach (P3.V4.Bank b in p3)
      {
        _BankStatus.SetActualBarCount(b.BankNum, b.CountOfBars);
      }
    }
    private void RenderP3(TabControl tab, P3.V4.P3 ap3)
    {
      if (ap3 != null)
      {
        ConfigTabPage cpage = (ConfigTabPage)tab.TabPages[0];
        cpage.Config = ap3.Config;
        // Expects tab page 0 to be a ConfigTabPage and pages 1 to 16 to be BankTabPages for banks
        // 0 to 15; any other layout throws on the cast or index.
        for (int bnk = 0; bnk < 16; bnk++)
        {
          BankTabPage bpage = (BankTabPage)tab.TabPages[bnk + 1];
          bpage.Bank = ap3[bnk];
        }
      }
    }
  }
}
