namespace EvveRo
{
    partial class CTDataWSQL
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataWSQL));
            this.label6 = new System.Windows.Forms.Label();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.AutenticationSQL = new System.Windows.Forms.RadioButton();
            this.AutenticationW = new System.Windows.Forms.RadioButton();
            this.bCancel = new System.Windows.Forms.Button();
            this.Password = new System.Windows.Forms.TextBox();
            this.Username = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cDBName = new System.Windows.Forms.ComboBox();
            this.BSave = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bRefresh = new System.Windows.Forms.Button();
            this.tSchema = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cPublic = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.bCreatenow = new System.Windows.Forms.Button();
            this.Autentication = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 233);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Database name:";
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Location = new System.Drawing.Point(9, 176);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(56, 13);
            this.lpassword.TabIndex = 50;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(9, 153);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(36, 13);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "Login:";
            // 
            // AutenticationSQL
            // 
            this.AutenticationSQL.AutoSize = true;
            this.AutenticationSQL.Location = new System.Drawing.Point(170, 121);
            this.AutenticationSQL.Name = "AutenticationSQL";
            this.AutenticationSQL.Size = new System.Drawing.Size(99, 17);
            this.AutenticationSQL.TabIndex = 2;
            this.AutenticationSQL.TabStop = true;
            this.AutenticationSQL.Text = "MS SQL Server";
            this.AutenticationSQL.UseVisualStyleBackColor = true;
            this.AutenticationSQL.CheckedChanged += new System.EventHandler(this.AutenticationSQL_CheckedChanged);
            // 
            // AutenticationW
            // 
            this.AutenticationW.AutoSize = true;
            this.AutenticationW.Location = new System.Drawing.Point(94, 121);
            this.AutenticationW.Name = "AutenticationW";
            this.AutenticationW.Size = new System.Drawing.Size(69, 17);
            this.AutenticationW.TabIndex = 1;
            this.AutenticationW.TabStop = true;
            this.AutenticationW.Tag = "";
            this.AutenticationW.Text = "Windows";
            this.AutenticationW.UseVisualStyleBackColor = true;
            this.AutenticationW.CheckedChanged += new System.EventHandler(this.AutenticationW_CheckedChanged);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(174, 300);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // Password
            // 
            this.Password.Enabled = false;
            this.Password.Location = new System.Drawing.Point(94, 173);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(293, 20);
            this.Password.TabIndex = 4;
            this.Password.UseSystemPasswordChar = true;
            // 
            // Username
            // 
            this.Username.Enabled = false;
            this.Username.Location = new System.Drawing.Point(94, 150);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(293, 20);
            this.Username.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 124);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 41;
            this.label3.Text = "Authentication:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Location = new System.Drawing.Point(3, 13);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(415, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Data Warehouse";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(94, 95);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(294, 20);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 98);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Server name:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(7, 289);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(3, 55);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(415, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // cDBName
            // 
            this.cDBName.FormattingEnabled = true;
            this.cDBName.Location = new System.Drawing.Point(94, 230);
            this.cDBName.Name = "cDBName";
            this.cDBName.Size = new System.Drawing.Size(270, 21);
            this.cDBName.TabIndex = 5;
            this.cDBName.Enter += new System.EventHandler(this.comboBox1_Enter);
            this.cDBName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cDBName_KeyDown);
            this.cDBName.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.cDBName_MouseDoubleClick);
            // 
            // BSave
            // 
            this.BSave.Location = new System.Drawing.Point(255, 300);
            this.BSave.Name = "BSave";
            this.BSave.Size = new System.Drawing.Size(75, 23);
            this.BSave.TabIndex = 7;
            this.BSave.Text = "Save";
            this.BSave.UseVisualStyleBackColor = true;
            this.BSave.Click += new System.EventHandler(this.BSave_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(3, 73);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(128, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "Microsoft SQL Server";
            this.FTitle2.Visible = false;
            // 
            // bRefresh
            // 
            this.bRefresh.Image = global::EvveRo.Properties.Resources.list_refresh;
            this.bRefresh.Location = new System.Drawing.Point(364, 229);
            this.bRefresh.Margin = new System.Windows.Forms.Padding(2);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(23, 22);
            this.bRefresh.TabIndex = 66;
            this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);
            // 
            // tSchema
            // 
            this.tSchema.Location = new System.Drawing.Point(94, 204);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(293, 20);
            this.tSchema.TabIndex = 67;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 207);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 13);
            this.label2.TabIndex = 68;
            this.label2.Text = "Schema:";
            // 
            // cPublic
            // 
            this.cPublic.AutoSize = true;
            this.cPublic.Checked = true;
            this.cPublic.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cPublic.Location = new System.Drawing.Point(94, 257);
            this.cPublic.Name = "cPublic";
            this.cPublic.Size = new System.Drawing.Size(15, 14);
            this.cPublic.TabIndex = 69;
            this.cPublic.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 257);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(69, 13);
            this.label4.TabIndex = 70;
            this.label4.Text = "Multi-Tenant:";
            // 
            // bCreatenow
            // 
            this.bCreatenow.Location = new System.Drawing.Point(336, 300);
            this.bCreatenow.Name = "bCreatenow";
            this.bCreatenow.Size = new System.Drawing.Size(75, 23);
            this.bCreatenow.TabIndex = 71;
            this.bCreatenow.Text = "Create now";
            this.bCreatenow.UseVisualStyleBackColor = true;
            this.bCreatenow.Click += new System.EventHandler(this.bCreatenow_Click);
            // 
            // Autentication
            // 
            this.Autentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Autentication.FormattingEnabled = true;
            this.Autentication.Items.AddRange(new object[] {
            "Windows Authentication",
            "SQL Server Authentication",
            "Azure Active Directory - Universal with MFA",
            "Azure Active Directory - Password",
            "Azure Active Directory - Integrated"});
            this.Autentication.Location = new System.Drawing.Point(94, 121);
            this.Autentication.Name = "Autentication";
            this.Autentication.Size = new System.Drawing.Size(294, 21);
            this.Autentication.TabIndex = 197;
            this.Autentication.SelectedIndexChanged += new System.EventHandler(this.Autentication_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(285, 257);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(81, 13);
            this.label5.TabIndex = 199;
            this.label5.Text = "PelvoTor Cloud:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Enabled = false;
            this.checkBox1.Location = new System.Drawing.Point(373, 257);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(15, 14);
            this.checkBox1.TabIndex = 198;
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // CTDataWSQL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(421, 328);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.Autentication);
            this.Controls.Add(this.bCreatenow);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cPublic);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.bRefresh);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.BSave);
            this.Controls.Add(this.cDBName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lpassword);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.AutenticationSQL);
            this.Controls.Add(this.AutenticationW);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataWSQL";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Data Warehouse - MS SQL Server";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lpassword;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.RadioButton AutenticationSQL;
        private System.Windows.Forms.RadioButton AutenticationW;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cDBName;
        private System.Windows.Forms.Button BSave;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button bRefresh;
        private System.Windows.Forms.TextBox tSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cPublic;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button bCreatenow;
        private System.Windows.Forms.ComboBox Autentication;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox checkBox1;
    }
}
