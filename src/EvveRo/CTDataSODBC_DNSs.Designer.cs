namespace EvveRo
{
    partial class CTDataSODBC_DNSs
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSODBC_DNSs));
            this.FTitle = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lSelect = new System.Windows.Forms.ListBox();
            this.bCancel = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editCredentialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BConnsct = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bSaveN = new System.Windows.Forms.Button();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tAlias = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.chkColumn = new System.Windows.Forms.CheckBox();
            this.chkTable = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tRightDel = new System.Windows.Forms.TextBox();
            this.tLeftDel = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.Password = new System.Windows.Forms.TextBox();
            this.Username = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.changeDsButton1 = new EvveRo.RENBELIX.CustomControls.ChangeDsButton();
            this.agentConfigButton1 = new EvveRo.RENBELIX.CustomControls.AgentConfigButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F);
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.ODBC_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.FTitle.Location = new System.Drawing.Point(355, 11);
            this.FTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(377, 36);
            this.FTitle.TabIndex = 50;
            this.FTitle.Text = "ODBC DataSources ";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(109, 257);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 16);
            this.label3.TabIndex = 55;
            this.label3.Text = "Name  ";
            // 
            // lSelect
            // 
            this.lSelect.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lSelect.ItemHeight = 18;
            this.lSelect.Location = new System.Drawing.Point(8, 281);
            this.lSelect.Margin = new System.Windows.Forms.Padding(4);
            this.lSelect.Name = "lSelect";
            this.lSelect.Size = new System.Drawing.Size(1049, 328);
            this.lSelect.TabIndex = 0;
            this.lSelect.SelectedIndexChanged += new System.EventHandler(this.lSelect_SelectedIndexChanged);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(745, 655);
            this.bCancel.Margin = new System.Windows.Forms.Padding(4);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(100, 28);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.button2_Click);
            // 
            // bSave
            // 
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Location = new System.Drawing.Point(959, 655);
            this.bSave.Margin = new System.Windows.Forms.Padding(4);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(100, 28);
            this.bSave.TabIndex = 1;
            this.bSave.Text = "Connect";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSaveall_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(0, 642);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1069, 1);
            this.panel1.TabIndex = 53;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox1.Location = new System.Drawing.Point(-9, 635);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(1079, 5);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 49;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.WaitOnLoad = true;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(4, 651);
            this.lResale.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(58, 16);
            this.lResale.TabIndex = 57;
            this.lResale.Text = "Resales";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(340, 257);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 16);
            this.label1.TabIndex = 59;
            this.label1.Text = "Driver";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editCredentialsToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(183, 28);
            // 
            // editCredentialsToolStripMenuItem
            // 
            this.editCredentialsToolStripMenuItem.Name = "editCredentialsToolStripMenuItem";
            this.editCredentialsToolStripMenuItem.Size = new System.Drawing.Size(182, 24);
            this.editCredentialsToolStripMenuItem.Text = "Edit Credentials";
            this.editCredentialsToolStripMenuItem.Click += new System.EventHandler(this.editCredentialsToolStripMenuItem_Click);
            // 
            // BConnsct
            // 
            this.BConnsct.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BConnsct.Location = new System.Drawing.Point(740, 655);
            this.BConnsct.Margin = new System.Windows.Forms.Padding(4);
            this.BConnsct.Name = "BConnsct";
            this.BConnsct.Size = new System.Drawing.Size(100, 28);
            this.BConnsct.TabIndex = 64;
            this.BConnsct.Text = "Connect";
            this.BConnsct.UseVisualStyleBackColor = true;
            this.BConnsct.Visible = false;
            this.BConnsct.Click += new System.EventHandler(this.BConnsct_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(631, 655);
            this.BSkip.Margin = new System.Windows.Forms.Padding(4);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(100, 28);
            this.BSkip.TabIndex = 63;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(4, 257);
            this.FTitle2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(70, 17);
            this.FTitle2.TabIndex = 81;
            this.FTitle2.Text = "Text File";
            this.FTitle2.UseWaitCursor = true;
            // 
            // bSaveN
            // 
            this.bSaveN.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSaveN.Location = new System.Drawing.Point(852, 655);
            this.bSaveN.Margin = new System.Windows.Forms.Padding(4);
            this.bSaveN.Name = "bSaveN";
            this.bSaveN.Size = new System.Drawing.Size(100, 28);
            this.bSaveN.TabIndex = 83;
            this.bSaveN.Text = "Save";
            this.bSaveN.UseVisualStyleBackColor = true;
            this.bSaveN.Click += new System.EventHandler(this.bSaveN_Click);
            // 
            // chkSchema
            // 
            this.chkSchema.AutoSize = true;
            this.chkSchema.Location = new System.Drawing.Point(513, 100);
            this.chkSchema.Margin = new System.Windows.Forms.Padding(4);
            this.chkSchema.Name = "chkSchema";
            this.chkSchema.Size = new System.Drawing.Size(79, 20);
            this.chkSchema.TabIndex = 93;
            this.chkSchema.Text = "Schema";
            this.chkSchema.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(4, 100);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 17);
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tAlias
            // 
            this.tAlias.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tAlias.Location = new System.Drawing.Point(55, 97);
            this.tAlias.Margin = new System.Windows.Forms.Padding(4);
            this.tAlias.Name = "tAlias";
            this.tAlias.Size = new System.Drawing.Size(449, 23);
            this.tAlias.TabIndex = 91;
            this.tAlias.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(960, 5);
            this.bhelp.Margin = new System.Windows.Forms.Padding(4);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(36, 31);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.chkColumn);
            this.groupBox1.Controls.Add(this.chkTable);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.tRightDel);
            this.groupBox1.Controls.Add(this.tLeftDel);
            this.groupBox1.Location = new System.Drawing.Point(555, 140);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(432, 107);
            this.groupBox1.TabIndex = 196;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Delimiters";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(8, 82);
            this.label7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(362, 17);
            this.label7.TabIndex = 79;
            this.label7.Text = "Sample: SELECT [Column1] FROM [TableName1]";
            // 
            // chkColumn
            // 
            this.chkColumn.AutoSize = true;
            this.chkColumn.Checked = true;
            this.chkColumn.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkColumn.Location = new System.Drawing.Point(211, 49);
            this.chkColumn.Margin = new System.Windows.Forms.Padding(4);
            this.chkColumn.Name = "chkColumn";
            this.chkColumn.Size = new System.Drawing.Size(131, 20);
            this.chkColumn.TabIndex = 78;
            this.chkColumn.Text = "Column\'s Names";
            this.chkColumn.UseVisualStyleBackColor = true;
            // 
            // chkTable
            // 
            this.chkTable.AutoSize = true;
            this.chkTable.Checked = true;
            this.chkTable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkTable.Location = new System.Drawing.Point(211, 28);
            this.chkTable.Margin = new System.Windows.Forms.Padding(4);
            this.chkTable.Name = "chkTable";
            this.chkTable.Size = new System.Drawing.Size(122, 20);
            this.chkTable.TabIndex = 77;
            this.chkTable.Text = "Table\'s Names";
            this.chkTable.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(115, 28);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(38, 16);
            this.label8.TabIndex = 76;
            this.label8.Text = "Right";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(11, 28);
            this.label9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(28, 16);
            this.label9.TabIndex = 75;
            this.label9.Text = "Left";
            // 
            // tRightDel
            // 
            this.tRightDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tRightDel.Location = new System.Drawing.Point(119, 49);
            this.tRightDel.Margin = new System.Windows.Forms.Padding(4);
            this.tRightDel.Name = "tRightDel";
            this.tRightDel.Size = new System.Drawing.Size(31, 24);
            this.tRightDel.TabIndex = 1;
            this.tRightDel.Text = "]";
            this.tRightDel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tLeftDel
            // 
            this.tLeftDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tLeftDel.Location = new System.Drawing.Point(12, 49);
            this.tLeftDel.Margin = new System.Windows.Forms.Padding(4);
            this.tLeftDel.Name = "tLeftDel";
            this.tLeftDel.Size = new System.Drawing.Size(31, 24);
            this.tLeftDel.TabIndex = 0;
            this.tLeftDel.Text = "[";
            this.tLeftDel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Menu;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(8, 47);
            this.textBox1.Margin = new System.Windows.Forms.Padding(4);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ShortcutsEnabled = false;
            this.textBox1.Size = new System.Drawing.Size(1061, 23);
            this.textBox1.TabIndex = 197;
            this.textBox1.Text = "If you don\'t see your ODBC listed, be sure ETL+ and the ODBC driver use the same 3" +
    "2 or 64-bit build.";
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle3.Location = new System.Drawing.Point(320, 7);
            this.FTitle3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(371, 36);
            this.FTitle3.TabIndex = 82;
            this.FTitle3.Text = "ddd Microsoft SQL Server ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Location = new System.Drawing.Point(4, 69);
            this.lpassword.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(70, 16);
            this.lpassword.TabIndex = 203;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(31, 33);
            this.lusername.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(43, 16);
            this.lusername.TabIndex = 202;
            this.lusername.Text = "Login:";
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(79, 65);
            this.Password.Margin = new System.Windows.Forms.Padding(4);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(344, 22);
            this.Password.TabIndex = 199;
            // 
            // Username
            // 
            this.Username.Location = new System.Drawing.Point(79, 30);
            this.Username.Margin = new System.Windows.Forms.Padding(4);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(344, 22);
            this.Username.TabIndex = 198;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lpassword);
            this.groupBox2.Controls.Add(this.Username);
            this.groupBox2.Controls.Add(this.lusername);
            this.groupBox2.Controls.Add(this.Password);
            this.groupBox2.Location = new System.Drawing.Point(55, 140);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(432, 107);
            this.groupBox2.TabIndex = 204;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Credentials (if applicable)";
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.Model.DataSource_Type.ODBC;
            this.changeDsButton1.Location = new System.Drawing.Point(1026, 7);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(31, 28);
            this.changeDsButton1.TabIndex = 205;
            // 
            // agentConfigButton1
            // 
            this.agentConfigButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.agentConfigButton1.CurrentDatasourceKey = 0;
            this.agentConfigButton1.Location = new System.Drawing.Point(995, 8);
            this.agentConfigButton1.Margin = new System.Windows.Forms.Padding(0);
            this.agentConfigButton1.Name = "agentConfigButton1";
            this.agentConfigButton1.Size = new System.Drawing.Size(31, 28);
            this.agentConfigButton1.TabIndex = 206;
            // 
            // CTDataSODBC_DNSs
            // 
            this.AcceptButton = this.BConnsct;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(1067, 690);
            this.Controls.Add(this.agentConfigButton1);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tAlias);
            this.Controls.Add(this.bSaveN);
            this.Controls.Add(this.BConnsct);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lSelect);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.FTitle3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "CTDataSODBC_DNSs";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - ODBC DataSources ";
            this.Load += new System.EventHandler(this.ODBCLSDNS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListBox lSelect;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem editCredentialsToolStripMenuItem;
        private System.Windows.Forms.Button BConnsct;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button bSaveN;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tAlias;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox chkColumn;
        private System.Windows.Forms.CheckBox chkTable;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tRightDel;
        private System.Windows.Forms.TextBox tLeftDel;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.Label lpassword;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.GroupBox groupBox2;
		private RENBELIX.CustomControls.ChangeDsButton changeDsButton1;
		private RENBELIX.CustomControls.AgentConfigButton agentConfigButton1;
	}
}
