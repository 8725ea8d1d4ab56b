/*
 * A dialog that shows an exception's full text, read-only and scrollable, and closes with OK
 * through its Close button, which is also the accept button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace P3Tools2.Forms
{
    /// <summary>
    /// Shows an exception that ended the program.
    /// </summary>
    public class frmException : Form
    {
        private Exception _Exception;
        private TextBox txtException;
        private Button btnClose;

        public frmException()
        {
            InitializeComponent();
        }

        public Exception Exception
        {
            get { return _Exception; }
            set
            {
                _Exception = value;
                // Uses ToString, so the type, message and stack trace are all shown; null shows
                // nothing.
                txtException.Text = value == null ? "" : value.ToString();
            }
        }

        private void InitializeComponent()
        {
            this.txtException = new TextBox();
            this.btnClose = new Button();
            this.SuspendLayout();
            //
            // txtException
            //
            this.txtException.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtException.Location = new Point(12, 12);
            this.txtException.Multiline = true;
            this.txtException.Name = "txtException";
            this.txtException.ReadOnly = true;
            this.txtException.ScrollBars = ScrollBars.Both;
            this.txtException.Size = new Size(510, 250);
            this.txtException.TabIndex = 0;
            //
            // btnClose
            //
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(447, 270);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            //
            // frmException
            //
            this.AcceptButton = this.btnClose;
            this.ClientSize = new Size(534, 305);
            this.Controls.Add(this.txtException);
            this.Controls.Add(this.btnClose);
            this.Name = "frmException";
            this.Text = "Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
