using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX.CustomControls;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    partial class CTDataSOdata
    {
        private System.ComponentModel.IContainer components = null;
        private Label FTitle, lAlias, lURL, lScheme, lUsername, lPassword, lRead, lPause, lResale;
        private TextBox tAlias, tURL, Username, Password;
        private ComboBox cScheme;
        private NumericUpDown nRead, nPause;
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
            this.FTitle = new Label { Font = new Font("Microsoft Sans Serif", 18F), Location = new Point(92, 20), Size = new Size(279, 36), Text = "OData", TextAlign = ContentAlignment.MiddleCenter };
            this.lAlias = new Label { AutoSize = true, Location = new Point(5, 74), Text = "Alias:" };
            this.tAlias = new TextBox { Location = new Point(110, 70), Size = new Size(230, 20), TabIndex = 0 };
            this.checkBox1 = new CheckBox { AutoSize = true, Location = new Point(350, 72), Text = "Schema", TabIndex = 1 };
            this.lURL = new Label { AutoSize = true, Location = new Point(5, 114), Text = "Service URL:" };
            this.tURL = new TextBox { Location = new Point(110, 110), Size = new Size(320, 20), TabIndex = 2 };
            this.lScheme = new Label { AutoSize = true, Location = new Point(5, 140), Text = "Authentication:" };
            this.cScheme = new ComboBox { Location = new Point(110, 136), Size = new Size(120, 21), Text = "Basic", TabIndex = 3 };
            this.cScheme.Items.Add("Basic");
            this.lUsername = new Label { AutoSize = true, Location = new Point(5, 166), Text = "Login:" };
            this.Username = new TextBox { Location = new Point(110, 162), Size = new Size(320, 20), TabIndex = 4 };
            this.lPassword = new Label { AutoSize = true, Location = new Point(5, 192), Text = "Password:" };
            this.Password = new TextBox { Location = new Point(110, 188), Size = new Size(320, 20), PasswordChar = '*', TabIndex = 5 };
            this.lRead = new Label { AutoSize = true, Location = new Point(5, 230), Text = "Rows per read:" };
            this.nRead = new NumericUpDown { Location = new Point(110, 226), Size = new Size(80, 20), Minimum = 1, Maximum = 1000000, Value = 2000, TabIndex = 6 };
            this.lPause = new Label { AutoSize = true, Location = new Point(220, 230), Text = "Pause (ms):" };
            this.nPause = new NumericUpDown { Location = new Point(300, 226), Size = new Size(80, 20), Maximum = 60000, Value = 2000, TabIndex = 7 };
            this.bCancel = new Button { Location = new Point(150, 270), Size = new Size(90, 25), Text = "Back", TabIndex = 10 };
            this.BSave = new Button { Location = new Point(245, 270), Size = new Size(90, 25), Text = "Save", TabIndex = 9 };
            this.BCommit = new Button { Location = new Point(340, 270), Size = new Size(90, 25), Text = "Connect", TabIndex = 8 };
            this.lResale = new Label { AutoSize = true, Location = new Point(3, 302), Text = "Resales" };
            this.changeDsButton1 = new ChangeDsButton { CurrentDatasourceType = DataSource_Type.ODATA, Location = new Point(407, 4), Size = new Size(28, 26), TabIndex = 12 };
            this.agentConfigButton1 = new AgentConfigButton { CurrentDatasourceKey = 0, Location = new Point(376, 4), Size = new Size(28, 26), TabIndex = 11 };
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            this.BSave.Click += new System.EventHandler(this.bSaveN_Click);
            this.BCommit.Click += new System.EventHandler(this.bSaveall_Click);
            this.SuspendLayout();
            this.ClientSize = new Size(440, 322);
            this.Controls.AddRange(new Control[] { FTitle, lAlias, tAlias, checkBox1, lURL, tURL, lScheme, cScheme, lUsername, Username, lPassword, Password,
                lRead, nRead, lPause, nPause, bCancel, BSave, BCommit, lResale, changeDsButton1, agentConfigButton1 });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CTDataSOdata";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - OData";
            this.Load += new System.EventHandler(this.DataS_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
