using System.Drawing;
using System.Windows.Forms;

namespace EvveRo
{
    partial class CTDataSODBC_Cred
    {
        private System.ComponentModel.IContainer components = null;
        private Label lDSN, lUsername, lPassword;
        private TextBox Username, Password;
        private Button bOK, bCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lDSN = new Label { AutoSize = true, Location = new Point(8, 10), Text = "DSN:" };
            this.lUsername = new Label { AutoSize = true, Location = new Point(8, 40), Text = "Login:" };
            this.Username = new TextBox { Location = new Point(80, 36), Size = new Size(250, 20), TabIndex = 0 };
            this.lPassword = new Label { AutoSize = true, Location = new Point(8, 66), Text = "Password:" };
            this.Password = new TextBox { Location = new Point(80, 62), Size = new Size(250, 20), PasswordChar = '*', TabIndex = 1 };
            this.bCancel = new Button { Location = new Point(160, 96), Size = new Size(80, 25), Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 3 };
            this.bOK = new Button { Location = new Point(250, 96), Size = new Size(80, 25), Text = "OK", TabIndex = 2 };
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            this.SuspendLayout();
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(340, 130);
            this.Controls.AddRange(new Control[] { lDSN, lUsername, Username, lPassword, Password, bCancel, bOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CTDataSODBC_Cred";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ODBC - Edit Credentials";
            this.Load += new System.EventHandler(this.CTDataSODBC_Cred_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
