using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX.CustomControls;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    partial class CTDataSOracle
    {
        private System.ComponentModel.IContainer components = null;
        private Label FTitle, lAlias, lServer, lPort, lService, lUsername, lPassword, lResale;
        private TextBox tAlias, tServerName, tPort, tService, Username, Password;
        private CheckBox checkBox1;
        private Button bCancel, BSave, BCommit;
        private ChangeDsButton changeDsButton1;
        private AgentConfigButton agentConfigButton1;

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
            this.FTitle = new Label { Font = new Font("Microsoft Sans Serif", 18F), Location = new Point(92, 20), Size = new Size(279, 36), Text = "Oracle", TextAlign = ContentAlignment.MiddleCenter };
            this.lAlias = new Label { AutoSize = true, Location = new Point(5, 74), Text = "Alias:" };
            this.tAlias = new TextBox { Location = new Point(110, 70), Size = new Size(230, 20), TabIndex = 0 };
            this.checkBox1 = new CheckBox { AutoSize = true, Location = new Point(350, 72), Text = "Schema", TabIndex = 1 };
            this.lServer = new Label { AutoSize = true, Location = new Point(5, 114), Text = "Server name:" };
            this.tServerName = new TextBox { Location = new Point(110, 110), Size = new Size(320, 20), TabIndex = 2 };
            this.lPort = new Label { AutoSize = true, Location = new Point(5, 140), Text = "Port:" };
            this.tPort = new TextBox { Location = new Point(110, 136), Size = new Size(60, 20), MaxLength = 6, Text = "1521", TabIndex = 3 };
            this.lService = new Label { AutoSize = true, Location = new Point(5, 166), Text = "Service name:" };
            this.tService = new TextBox { Location = new Point(110, 162), Size = new Size(320, 20), TabIndex = 4 };
            this.lUsername = new Label { AutoSize = true, Location = new Point(5, 206), Text = "Login:" };
            this.Username = new TextBox { Location = new Point(110, 202), Size = new Size(320, 20), TabIndex = 5 };
            this.lPassword = new Label { AutoSize = true, Location = new Point(5, 232), Text = "Password:" };
            this.Password = new TextBox { Location = new Point(110, 228), Size = new Size(320, 20), PasswordChar = '*', TabIndex = 6 };
            this.bCancel = new Button { Location = new Point(150, 270), Size = new Size(90, 25), Text = "Back", TabIndex = 9 };
            this.BSave = new Button { Location = new Point(245, 270), Size = new Size(90, 25), Text = "Save", TabIndex = 8 };
            this.BCommit = new Button { Location = new Point(340, 270), Size = new Size(90, 25), Text = "Connect", TabIndex = 7 };
            this.lResale = new Label { AutoSize = true, Location = new Point(3, 302), Text = "Resales" };
            this.changeDsButton1 = new ChangeDsButton { CurrentDatasourceType = DataSource_Type.ORACLE, Location = new Point(407, 4), Size = new Size(28, 26), TabIndex = 11 };
            this.agentConfigButton1 = new AgentConfigButton { CurrentDatasourceKey = 0, Location = new Point(376, 4), Size = new Size(28, 26), TabIndex = 10 };
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            this.BSave.Click += new System.EventHandler(this.bSaveN_Click);
            this.BCommit.Click += new System.EventHandler(this.bSaveall_Click);
            this.SuspendLayout();
            this.ClientSize = new Size(440, 322);
            this.Controls.AddRange(new Control[] { FTitle, lAlias, tAlias, checkBox1, lServer, tServerName, lPort, tPort, lService, tService, lUsername, Username,
                lPassword, Password, bCancel, BSave, BCommit, lResale, changeDsButton1, agentConfigButton1 });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CTDataSOracle";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Oracle";
            this.Load += new System.EventHandler(this.DataS_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
