/*
 * Runs the main form with visual styles on, and shows any exception that escapes it in an
 * exception dialog.
 */
using System;
using System.Windows.Forms;
using P3Tools2.Forms;

namespace P3Tools2
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Run blocks until the main form closes, so the catch covers the whole session.
                Application.Run(new MainForm());
            }
            catch(Exception ex)
            {
                frmException frm = new frmException();
                frm.Exception = ex;
                frm.ShowDialog();
            }
        }
    }
}
