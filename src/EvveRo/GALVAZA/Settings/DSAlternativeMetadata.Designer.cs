namespace EvveRo.GALVAZA.Settings
{
    partial class DSAlternativeMetadata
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSAlternativeMetadata));
            this.FTitle2 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.AutenticationSQL = new System.Windows.Forms.RadioButton();
            this.AutenticationW = new System.Windows.Forms.RadioButton();
            this.tPassword = new System.Windows.Forms.TextBox();
            this.tUsername = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tDataBase = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(12, 105);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(127, 13);
            this.FTitle2.TabIndex = 78;
            this.FTitle2.Text = "Metadata Server Info";
            this.FTitle2.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 239);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 13);
            this.label6.TabIndex = 77;
            this.label6.Text = "Database name:";
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Enabled = false;
            this.lpassword.Location = new System.Drawing.Point(12, 215);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(56, 13);
            this.lpassword.TabIndex = 76;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Enabled = false;
            this.lusername.Location = new System.Drawing.Point(12, 191);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(36, 13);
            this.lusername.TabIndex = 75;
            this.lusername.Text = "Login:";
            // 
            // AutenticationSQL
            // 
            this.AutenticationSQL.AutoSize = true;
            this.AutenticationSQL.Location = new System.Drawing.Point(102, 166);
            this.AutenticationSQL.Name = "AutenticationSQL";
            this.AutenticationSQL.Size = new System.Drawing.Size(99, 17);
            this.AutenticationSQL.TabIndex = 69;
            this.AutenticationSQL.Text = "MS SQL Server";
            this.AutenticationSQL.UseVisualStyleBackColor = true;
            // 
            // AutenticationW
            // 
            this.AutenticationW.AutoSize = true;
            this.AutenticationW.Checked = true;
            this.AutenticationW.Location = new System.Drawing.Point(102, 149);
            this.AutenticationW.Name = "AutenticationW";
            this.AutenticationW.Size = new System.Drawing.Size(69, 17);
            this.AutenticationW.TabIndex = 68;
            this.AutenticationW.TabStop = true;
            this.AutenticationW.Tag = "";
            this.AutenticationW.Text = "Windows";
            this.AutenticationW.UseVisualStyleBackColor = true;
            this.AutenticationW.CheckedChanged += new System.EventHandler(this.AutenticationW_CheckedChanged);
            // 
            // tPassword
            // 
            this.tPassword.Location = new System.Drawing.Point(100, 211);
            this.tPassword.Name = "tPassword";
            this.tPassword.PasswordChar = '*';
            this.tPassword.Size = new System.Drawing.Size(293, 20);
            this.tPassword.TabIndex = 71;
            // 
            // tUsername
            // 
            this.tUsername.Location = new System.Drawing.Point(100, 188);
            this.tUsername.Name = "tUsername";
            this.tUsername.Size = new System.Drawing.Size(293, 20);
            this.tUsername.TabIndex = 70;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 152);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 74;
            this.label3.Text = "Authentication:";
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(100, 123);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(294, 20);
            this.tServerName.TabIndex = 67;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 126);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 73;
            this.label1.Text = "Server name:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Location = new System.Drawing.Point(0, 9);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(422, 29);
            this.FTitle.TabIndex = 81;
            this.FTitle.Text = "Metadata Server";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(5, 51);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(422, 14);
            this.pictureBox1.TabIndex = 80;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(216, 305);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 82;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(318, 305);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 83;
            this.button2.Text = "Save";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(5, 287);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 84;
            // 
            // tDataBase
            // 
            this.tDataBase.Location = new System.Drawing.Point(100, 235);
            this.tDataBase.Name = "tDataBase";
            this.tDataBase.Size = new System.Drawing.Size(293, 20);
            this.tDataBase.TabIndex = 85;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(22, 305);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(82, 23);
            this.button3.TabIndex = 86;
            this.button3.Text = "Default (dw3)";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // DSAlternativeMetadata
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(418, 351);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.tDataBase);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lpassword);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.AutenticationSQL);
            this.Controls.Add(this.AutenticationW);
            this.Controls.Add(this.tPassword);
            this.Controls.Add(this.tUsername);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSAlternativeMetadata";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Alternative Metadata";
            this.Load += new System.EventHandler(this.DSAlternativeMetadata_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lpassword;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.RadioButton AutenticationSQL;
        private System.Windows.Forms.RadioButton AutenticationW;
        private System.Windows.Forms.TextBox tPassword;
        private System.Windows.Forms.TextBox tUsername;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox tDataBase;
        private System.Windows.Forms.Button button3;
    }
}
