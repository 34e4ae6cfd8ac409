using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX.CustomControls;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    partial class CTDataSGSheet
    {
        private System.ComponentModel.IContainer components = null;
        private Label FTitle, lAlias, lSheetID, lRange, lResale;
        private TextBox tAlias, tSheetID, tRange;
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
            this.FTitle = new Label { Font = new Font("Microsoft Sans Serif", 18F), Location = new Point(92, 20), Size = new Size(279, 36), Text = "Google Sheets", TextAlign = ContentAlignment.MiddleCenter };
            this.lAlias = new Label { AutoSize = true, Location = new Point(5, 74), Text = "Alias:" };
            this.tAlias = new TextBox { Location = new Point(110, 70), Size = new Size(230, 20), TabIndex = 0 };
            this.checkBox1 = new CheckBox { AutoSize = true, Location = new Point(350, 72), Text = "Schema", TabIndex = 1 };
            this.lSheetID = new Label { AutoSize = true, Location = new Point(5, 114), Text = "Spreadsheet ID:" };
            this.tSheetID = new TextBox { Location = new Point(110, 110), Size = new Size(320, 20), TabIndex = 2 };
            this.lRange = new Label { AutoSize = true, Location = new Point(5, 140), Text = "Range:" };
            this.tRange = new TextBox { Location = new Point(110, 136), Size = new Size(320, 20), TabIndex = 3 };
            this.bCancel = new Button { Location = new Point(150, 180), Size = new Size(90, 25), Text = "Back", TabIndex = 6 };
            this.BSave = new Button { Location = new Point(245, 180), Size = new Size(90, 25), Text = "Save", TabIndex = 5 };
            this.BCommit = new Button { Location = new Point(340, 180), Size = new Size(90, 25), Text = "Connect", TabIndex = 4 };
            this.lResale = new Label { AutoSize = true, Location = new Point(3, 212), Text = "Resales" };
            this.changeDsButton1 = new ChangeDsButton { CurrentDatasourceType = DataSource_Type.GSHEET, Location = new Point(407, 4), Size = new Size(28, 26), TabIndex = 8 };
            this.agentConfigButton1 = new AgentConfigButton { CurrentDatasourceKey = 0, Location = new Point(376, 4), Size = new Size(28, 26), TabIndex = 7 };
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            this.BSave.Click += new System.EventHandler(this.bSaveN_Click);
            this.BCommit.Click += new System.EventHandler(this.bSaveall_Click);
            this.SuspendLayout();
            this.ClientSize = new Size(440, 232);
            this.Controls.AddRange(new Control[] { FTitle, lAlias, tAlias, checkBox1, lSheetID, tSheetID, lRange, tRange, bCancel, BSave, BCommit, lResale,
                changeDsButton1, agentConfigButton1 });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CTDataSGSheet";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Google Sheets";
            this.Load += new System.EventHandler(this.DataS_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
