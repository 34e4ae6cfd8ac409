namespace EvveRo
{
    partial class CTDataSMySql
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSMySql));
            this.label6 = new System.Windows.Forms.Label();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.Password = new System.Windows.Forms.TextBox();
            this.Username = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.BCommit = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cDBName = new System.Windows.Forms.ComboBox();
            this.lResale = new System.Windows.Forms.Label();
            this.BSave = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.BConnsct = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.bRefresh = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.tPort = new System.Windows.Forms.TextBox();
            this.changeDsButton1 = new EvveRo.RENBELIX.CustomControls.ChangeDsButton();
            this.agentConfigButton1 = new EvveRo.RENBELIX.CustomControls.AgentConfigButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 235);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Database name:";
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Location = new System.Drawing.Point(23, 208);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(56, 13);
            this.lpassword.TabIndex = 50;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(23, 185);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(36, 13);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "Login:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(149, 276);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(92, 205);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(293, 20);
            this.Password.TabIndex = 4;
            // 
            // Username
            // 
            this.Username.Location = new System.Drawing.Point(92, 182);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(293, 20);
            this.Username.TabIndex = 3;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(4, 146);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 41;
            this.lblPort.Text = "Port:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.MySQL24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(128, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(153, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "MySQL";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(92, 117);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(294, 20);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 120);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Server name:";
            // 
            // BCommit
            // 
            this.BCommit.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BCommit.Location = new System.Drawing.Point(311, 276);
            this.BCommit.Name = "BCommit";
            this.BCommit.Size = new System.Drawing.Size(75, 23);
            this.BCommit.TabIndex = 6;
            this.BCommit.Text = "Connect";
            this.BCommit.UseVisualStyleBackColor = true;
            this.BCommit.Click += new System.EventHandler(this.bSaveall_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-4, 267);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-4, 64);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(408, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // cDBName
            // 
            this.cDBName.FormattingEnabled = true;
            this.cDBName.Location = new System.Drawing.Point(92, 232);
            this.cDBName.Name = "cDBName";
            this.cDBName.Size = new System.Drawing.Size(271, 21);
            this.cDBName.TabIndex = 5;
            this.cDBName.SelectedIndexChanged += new System.EventHandler(this.cDBName_SelectedIndexChanged);
            this.cDBName.Enter += new System.EventHandler(this.comboBox1_Enter);
            this.cDBName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cDBName_KeyDown);
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(2, 299);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // BSave
            // 
            this.BSave.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BSave.Location = new System.Drawing.Point(230, 276);
            this.BSave.Name = "BSave";
            this.BSave.Size = new System.Drawing.Size(75, 23);
            this.BSave.TabIndex = 7;
            this.BSave.Text = "Save";
            this.BSave.UseVisualStyleBackColor = true;
            this.BSave.Click += new System.EventHandler(this.bSaveN_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(149, 306);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(75, 23);
            this.BSkip.TabIndex = 61;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // BConnsct
            // 
            this.BConnsct.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BConnsct.Location = new System.Drawing.Point(311, 306);
            this.BConnsct.Name = "BConnsct";
            this.BConnsct.Size = new System.Drawing.Size(75, 23);
            this.BConnsct.TabIndex = 62;
            this.BConnsct.Text = "Connect";
            this.BConnsct.UseVisualStyleBackColor = true;
            this.BConnsct.Visible = false;
            this.BConnsct.Click += new System.EventHandler(this.BConnsct_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(4, 99);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(105, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "MySQL Database";
            this.FTitle2.Visible = false;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(2, -7);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(406, 29);
            this.FTitle3.TabIndex = 64;
            this.FTitle3.Text = "ddd MySQL ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.None;
            this.button1.Location = new System.Drawing.Point(230, 305);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 65;
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // bRefresh
            // 
            this.bRefresh.Image = global::EvveRo.Properties.Resources.list_refresh;
            this.bRefresh.Location = new System.Drawing.Point(364, 231);
            this.bRefresh.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(23, 23);
            this.bRefresh.TabIndex = 66;
            this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(308, 75);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(65, 17);
            this.checkBox1.TabIndex = 93;
            this.checkBox1.Text = "Schema";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(4, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            this.tDNS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new System.Drawing.Point(92, 73);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new System.Drawing.Size(209, 20);
            this.tDNS.TabIndex = 91;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(319, 1);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // tPort
            // 
            this.tPort.Location = new System.Drawing.Point(92, 139);
            this.tPort.MaxLength = 6;
            this.tPort.Name = "tPort";
            this.tPort.Size = new System.Drawing.Size(52, 20);
            this.tPort.TabIndex = 194;
            this.tPort.Text = "3306";
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.Model.DataSource_Type.MYSQL;
            this.changeDsButton1.Location = new System.Drawing.Point(372, 3);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(23, 23);
            this.changeDsButton1.TabIndex = 195;
            // 
            // agentConfigButton1
            // 
            this.agentConfigButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.agentConfigButton1.CurrentDatasourceKey = 0;
            this.agentConfigButton1.Location = new System.Drawing.Point(346, 2);
            this.agentConfigButton1.Margin = new System.Windows.Forms.Padding(0);
            this.agentConfigButton1.Name = "agentConfigButton1";
            this.agentConfigButton1.Size = new System.Drawing.Size(23, 23);
            this.agentConfigButton1.TabIndex = 196;
            // 
            // CTDataSMySql
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 332);
            this.Controls.Add(this.agentConfigButton1);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.tPort);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bRefresh);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.BConnsct);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.BSave);
            this.Controls.Add(this.BCommit);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.cDBName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lpassword);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSMySql";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - MySQL";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lpassword;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button BCommit;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cDBName;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button BSave;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Button BConnsct;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button bRefresh;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.TextBox tPort;
        private EvveRo.RENBELIX.CustomControls.ChangeDsButton changeDsButton1;
        private EvveRo.RENBELIX.CustomControls.AgentConfigButton agentConfigButton1;
    }
}
