namespace EvveRo
{
    partial class DSSettings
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSSettings));
            this.bAbout = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.lResale = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.bBack = new System.Windows.Forms.Button();
            this.bDW = new System.Windows.Forms.Button();
            this.bClientInfo = new System.Windows.Forms.Button();
            this.cAddColumnContrl = new System.Windows.Forms.CheckBox();
            this.Debugmode = new System.Windows.Forms.ComboBox();
            this.dSecs = new System.Windows.Forms.DomainUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.tNotify = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.tSubject = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cNotificationType = new System.Windows.Forms.ComboBox();
            this.lVersion = new System.Windows.Forms.Label();
            this.cLicense = new System.Windows.Forms.ComboBox();
            this.lLicense = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.cbPnLType = new System.Windows.Forms.ComboBox();
            this.cbFYrStart = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tCYEDesc = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cReportDate = new System.Windows.Forms.ComboBox();
            this.bAttribute = new System.Windows.Forms.Button();
            this.cVersions = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.lSetDebug = new System.Windows.Forms.Label();
            this.bPathWork = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.lPathWork = new System.Windows.Forms.Label();
            this.bPath = new System.Windows.Forms.Button();
            this.MenuPath = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.PathApp = new System.Windows.Forms.ToolStripMenuItem();
            this.PathWork = new System.Windows.Forms.ToolStripMenuItem();
            this.tNotificationandAccessControl = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.MenuPath.SuspendLayout();
            this.SuspendLayout();
            // 
            // bAbout
            // 
            this.bAbout.Location = new System.Drawing.Point(345, 246);
            this.bAbout.Name = "bAbout";
            this.bAbout.Size = new System.Drawing.Size(122, 23);
            this.bAbout.TabIndex = 48;
            this.bAbout.Text = "About";
            this.bAbout.UseVisualStyleBackColor = true;
            this.bAbout.Click += new System.EventHandler(this.bAbout_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-1, 355);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(568, 1);
            this.panel1.TabIndex = 49;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(-1, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(572, 29);
            this.label2.TabIndex = 40;
            this.label2.Text = "Settings";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(3, 365);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 67;
            this.lResale.Text = "Resales";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox1.Location = new System.Drawing.Point(2, 63);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(568, 4);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.WaitOnLoad = true;
            // 
            // bBack
            // 
            this.bBack.Location = new System.Drawing.Point(477, 366);
            this.bBack.Name = "bBack";
            this.bBack.Size = new System.Drawing.Size(81, 23);
            this.bBack.TabIndex = 86;
            this.bBack.Text = "Back";
            this.bBack.UseVisualStyleBackColor = true;
            this.bBack.Click += new System.EventHandler(this.Back_Click);
            // 
            // bDW
            // 
            this.bDW.Location = new System.Drawing.Point(12, 246);
            this.bDW.Name = "bDW";
            this.bDW.Size = new System.Drawing.Size(122, 23);
            this.bDW.TabIndex = 85;
            this.bDW.Text = "Data Warehouse";
            this.bDW.UseVisualStyleBackColor = true;
            this.bDW.Click += new System.EventHandler(this.bDW_Click);
            // 
            // bClientInfo
            // 
            this.bClientInfo.Location = new System.Drawing.Point(12, 74);
            this.bClientInfo.Name = "bClientInfo";
            this.bClientInfo.Size = new System.Drawing.Size(122, 23);
            this.bClientInfo.TabIndex = 127;
            this.bClientInfo.Text = "Client Info";
            this.bClientInfo.UseVisualStyleBackColor = true;
            this.bClientInfo.Click += new System.EventHandler(this.bClientInfo_Click);
            // 
            // cAddColumnContrl
            // 
            this.cAddColumnContrl.AutoSize = true;
            this.cAddColumnContrl.Location = new System.Drawing.Point(21, 214);
            this.cAddColumnContrl.Name = "cAddColumnContrl";
            this.cAddColumnContrl.Size = new System.Drawing.Size(113, 17);
            this.cAddColumnContrl.TabIndex = 128;
            this.cAddColumnContrl.Text = "0_EntityID Column";
            this.cAddColumnContrl.UseVisualStyleBackColor = true;
            this.cAddColumnContrl.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cAddColumnContrl_MouseClick);
            // 
            // Debugmode
            // 
            this.Debugmode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Debugmode.FormattingEnabled = true;
            this.Debugmode.Items.AddRange(new object[] {
            "Debug Off",
            "Debug Level 0",
            "Debug Level 1",
            "Debug Level 2"});
            this.Debugmode.Location = new System.Drawing.Point(12, 112);
            this.Debugmode.Name = "Debugmode";
            this.Debugmode.Size = new System.Drawing.Size(121, 21);
            this.Debugmode.TabIndex = 129;
            this.Debugmode.SelectedIndexChanged += new System.EventHandler(this.DebugMode_SelectedIndexChanged);
            // 
            // dSecs
            // 
            this.dSecs.Enabled = false;
            this.dSecs.Items.Add("3");
            this.dSecs.Items.Add("5");
            this.dSecs.Items.Add("10");
            this.dSecs.Items.Add("15");
            this.dSecs.Items.Add("20");
            this.dSecs.Items.Add("25");
            this.dSecs.Items.Add("30");
            this.dSecs.Items.Add("60");
            this.dSecs.Location = new System.Drawing.Point(231, 159);
            this.dSecs.MaximumSize = new System.Drawing.Size(240, 0);
            this.dSecs.MinimumSize = new System.Drawing.Size(10, 0);
            this.dSecs.Name = "dSecs";
            this.dSecs.Size = new System.Drawing.Size(42, 20);
            this.dSecs.TabIndex = 130;
            this.dSecs.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.dSecs.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Enabled = false;
            this.label1.Location = new System.Drawing.Point(277, 163);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(146, 13);
            this.label1.TabIndex = 131;
            this.label1.Text = "seconds between error retries";
            this.label1.Visible = false;
            // 
            // tNotify
            // 
            this.tNotify.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
            this.tNotify.Location = new System.Drawing.Point(77, 320);
            this.tNotify.Name = "tNotify";
            this.tNotify.Size = new System.Drawing.Size(476, 20);
            this.tNotify.TabIndex = 136;
            this.tNotify.TextChanged += new System.EventHandler(this.tNotify_TextChanged);
            this.tNotify.Leave += new System.EventHandler(this.tNotify_Leave);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(27, 323);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(38, 13);
            this.label10.TabIndex = 137;
            this.label10.Text = "Email :";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(14, 278);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(108, 13);
            this.label8.TabIndex = 134;
            this.label8.Text = "Job Notification Email";
            // 
            // tSubject
            // 
            this.tSubject.Location = new System.Drawing.Point(77, 293);
            this.tSubject.Name = "tSubject";
            this.tSubject.Size = new System.Drawing.Size(315, 20);
            this.tSubject.TabIndex = 132;
            this.tSubject.TextChanged += new System.EventHandler(this.tSubject_TextChanged);
            this.tSubject.Leave += new System.EventHandler(this.tSubject_Leave);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(27, 298);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(52, 13);
            this.label7.TabIndex = 133;
            this.label7.Text = "Subject : ";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel2.Location = new System.Drawing.Point(12, 285);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(549, 60);
            this.panel2.TabIndex = 135;
            // 
            // cNotificationType
            // 
            this.cNotificationType.DisplayMember = "1";
            this.cNotificationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cNotificationType.FormattingEnabled = true;
            this.cNotificationType.Items.AddRange(new object[] {
            "Always Notify",
            "Notify on Error",
            "Cloud - Always Notify",
            "Cloud - Notify on Error",
            "No Notification"});
            this.cNotificationType.Location = new System.Drawing.Point(397, 293);
            this.cNotificationType.Name = "cNotificationType";
            this.cNotificationType.Size = new System.Drawing.Size(155, 21);
            this.cNotificationType.TabIndex = 172;
            this.cNotificationType.ValueMember = "1";
            this.cNotificationType.SelectedIndexChanged += new System.EventHandler(this.cNotificationType_SelectedIndexChanged);
            // 
            // lVersion
            // 
            this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lVersion.Location = new System.Drawing.Point(377, 48);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(192, 12);
            this.lVersion.TabIndex = 190;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cLicense
            // 
            this.cLicense.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cLicense.FormattingEnabled = true;
            this.cLicense.Items.AddRange(new object[] {
            "PelvoTor ETL+",
            "VAR",
            "DIY",
            "Advanced",
            "Pro",
            "Enterprise"});
            this.cLicense.Location = new System.Drawing.Point(231, 94);
            this.cLicense.Name = "cLicense";
            this.cLicense.Size = new System.Drawing.Size(121, 21);
            this.cLicense.TabIndex = 191;
            this.cLicense.Visible = false;
            // 
            // lLicense
            // 
            this.lLicense.AutoSize = true;
            this.lLicense.Location = new System.Drawing.Point(228, 79);
            this.lLicense.Name = "lLicense";
            this.lLicense.Size = new System.Drawing.Size(44, 13);
            this.lLicense.TabIndex = 192;
            this.lLicense.Text = "License";
            this.lLicense.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(228, 117);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(91, 13);
            this.label4.TabIndex = 194;
            this.label4.Text = "Data Load Speed";
            this.label4.Visible = false;
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Items.AddRange(new object[] {
            "Minimum",
            "Slow",
            "Average",
            "Fast",
            "Very fast",
            "Maximum"});
            this.comboBox2.Location = new System.Drawing.Point(231, 130);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(121, 21);
            this.comboBox2.TabIndex = 193;
            this.comboBox2.Visible = false;
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(531, 12);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 195;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // cbPnLType
            // 
            this.cbPnLType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPnLType.FormattingEnabled = true;
            this.cbPnLType.Items.AddRange(new object[] {
            "P&L: EBITDA",
            "P&L: Standard"});
            this.cbPnLType.Location = new System.Drawing.Point(345, 74);
            this.cbPnLType.Name = "cbPnLType";
            this.cbPnLType.Size = new System.Drawing.Size(135, 21);
            this.cbPnLType.TabIndex = 196;
            this.cbPnLType.SelectedIndexChanged += new System.EventHandler(this.cbPnLType_SelectedIndexChanged);
            // 
            // cbFYrStart
            // 
            this.cbFYrStart.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFYrStart.FormattingEnabled = true;
            this.cbFYrStart.Items.AddRange(new object[] {
            "FYear Start: Jan",
            "FYear Start: Feb",
            "FYear Start: Mar",
            "FYear Start: Apr",
            "FYear Start: May",
            "FYear Start: Jun",
            "FYear Start: Jul",
            "FYear Start: Aug",
            "FYear Start: Sep",
            "FYear Start: Oct",
            "FYear Start: Nov",
            "FYear Start: Dec",
            "Custom FYear"});
            this.cbFYrStart.Location = new System.Drawing.Point(345, 117);
            this.cbFYrStart.Name = "cbFYrStart";
            this.cbFYrStart.Size = new System.Drawing.Size(135, 21);
            this.cbFYrStart.TabIndex = 197;
            this.cbFYrStart.SelectedIndexChanged += new System.EventHandler(this.cbFYrStart_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(345, 188);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 198;
            this.label3.Text = "CYE Value:";
            // 
            // tCYEDesc
            // 
            this.tCYEDesc.Location = new System.Drawing.Point(345, 203);
            this.tCYEDesc.MaxLength = 50;
            this.tCYEDesc.Multiline = true;
            this.tCYEDesc.Name = "tCYEDesc";
            this.tCYEDesc.Size = new System.Drawing.Size(212, 21);
            this.tCYEDesc.TabIndex = 199;
            this.tCYEDesc.TextChanged += new System.EventHandler(this.tCYEDesc_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(345, 145);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(82, 13);
            this.label5.TabIndex = 200;
            this.label5.Text = "Reporting Date:";
            // 
            // cReportDate
            // 
            this.cReportDate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cReportDate.FormattingEnabled = true;
            this.cReportDate.Items.AddRange(new object[] {
            "Today",
            "Yesterday",
            "Last Month's End"});
            this.cReportDate.Location = new System.Drawing.Point(345, 160);
            this.cReportDate.Name = "cReportDate";
            this.cReportDate.Size = new System.Drawing.Size(135, 21);
            this.cReportDate.TabIndex = 201;
            this.cReportDate.SelectedIndexChanged += new System.EventHandler(this.cReportDate_SelectedIndexChanged);
            // 
            // bAttribute
            // 
            this.bAttribute.Location = new System.Drawing.Point(230, 230);
            this.bAttribute.Name = "bAttribute";
            this.bAttribute.Size = new System.Drawing.Size(122, 23);
            this.bAttribute.TabIndex = 202;
            this.bAttribute.Text = "Attribute";
            this.bAttribute.UseVisualStyleBackColor = true;
            this.bAttribute.Visible = false;
            this.bAttribute.Click += new System.EventHandler(this.bAttribute_Click);
            // 
            // cVersions
            // 
            this.cVersions.FormattingEnabled = true;
            this.cVersions.Location = new System.Drawing.Point(233, 203);
            this.cVersions.Name = "cVersions";
            this.cVersions.Size = new System.Drawing.Size(212, 21);
            this.cVersions.TabIndex = 203;
            this.cVersions.Visible = false;
            this.cVersions.SelectionChangeCommitted += new System.EventHandler(this.cVersions_SelectionChangeCommitted);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(233, 188);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(173, 13);
            this.label6.TabIndex = 204;
            this.label6.Text = "Restore ETL SQL Statements as of";
            this.label6.Visible = false;
            // 
            // lSetDebug
            // 
            this.lSetDebug.AutoSize = true;
            this.lSetDebug.Location = new System.Drawing.Point(143, 121);
            this.lSetDebug.Name = "lSetDebug";
            this.lSetDebug.Size = new System.Drawing.Size(73, 13);
            this.lSetDebug.TabIndex = 205;
            this.lSetDebug.Text = "Cloud log only";
            this.lSetDebug.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // bPathWork
            // 
            this.bPathWork.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bPathWork.ForeColor = System.Drawing.SystemColors.Control;
            this.bPathWork.Image = global::EvveRo.Properties.Resources.target_edit;
            this.bPathWork.Location = new System.Drawing.Point(12, 171);
            this.bPathWork.Name = "bPathWork";
            this.bPathWork.Size = new System.Drawing.Size(27, 23);
            this.bPathWork.TabIndex = 207;
            this.bPathWork.UseVisualStyleBackColor = true;
            this.bPathWork.Click += new System.EventHandler(this.bPathWork_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(39, 148);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(151, 13);
            this.label9.TabIndex = 208;
            this.label9.Text = "Log and Working Files Folder: ";
            // 
            // lPathWork
            // 
            this.lPathWork.Location = new System.Drawing.Point(39, 176);
            this.lPathWork.Name = "lPathWork";
            this.lPathWork.Size = new System.Drawing.Size(299, 13);
            this.lPathWork.TabIndex = 209;
            this.lPathWork.Text = "C:\\Users\\Public\\PelvoTor";
            this.lPathWork.TextChanged += new System.EventHandler(this.lPathWork_TextChanged);
            // 
            // bPath
            // 
            this.bPath.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bPath.ForeColor = System.Drawing.SystemColors.Control;
            this.bPath.Image = global::EvveRo.Properties.Resources.WorkFolder;
            this.bPath.Location = new System.Drawing.Point(12, 142);
            this.bPath.Name = "bPath";
            this.bPath.Size = new System.Drawing.Size(27, 25);
            this.bPath.TabIndex = 210;
            this.bPath.UseVisualStyleBackColor = true;
            this.bPath.Click += new System.EventHandler(this.bPath_Click);
            // 
            // MenuPath
            // 
            this.MenuPath.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PathApp,
            this.PathWork});
            this.MenuPath.Name = "MenuPath";
            this.MenuPath.Size = new System.Drawing.Size(175, 48);
            // 
            // PathApp
            // 
            this.PathApp.Name = "PathApp";
            this.PathApp.Size = new System.Drawing.Size(174, 22);
            this.PathApp.Text = "ETL+ App Folder";
            this.PathApp.Click += new System.EventHandler(this.PathApp_Click);
            // 
            // PathWork
            // 
            this.PathWork.Name = "PathWork";
            this.PathWork.Size = new System.Drawing.Size(174, 22);
            this.PathWork.Text = "ETL+ Working Files";
            this.PathWork.Click += new System.EventHandler(this.PathWork_Click);
            // 
            // tNotificationandAccessControl
            // 
            this.tNotificationandAccessControl.Enabled = true;
            this.tNotificationandAccessControl.Interval = 500;
            this.tNotificationandAccessControl.Tick += new System.EventHandler(this.tNotificationandAccessControl_Tick);
            // 
            // DSSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(572, 395);
            this.Controls.Add(this.cReportDate);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tCYEDesc);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbFYrStart);
            this.Controls.Add(this.bAbout);
            this.Controls.Add(this.bPath);
            this.Controls.Add(this.lPathWork);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.bPathWork);
            this.Controls.Add(this.lSetDebug);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cVersions);
            this.Controls.Add(this.bAttribute);
            this.Controls.Add(this.cbPnLType);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.lLicense);
            this.Controls.Add(this.cLicense);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.cNotificationType);
            this.Controls.Add(this.tNotify);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.tSubject);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dSecs);
            this.Controls.Add(this.Debugmode);
            this.Controls.Add(this.cAddColumnContrl);
            this.Controls.Add(this.bClientInfo);
            this.Controls.Add(this.bBack);
            this.Controls.Add(this.bDW);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DSSettings";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DSSettings_FormClosing);
            this.Load += new System.EventHandler(this.DSSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.MenuPath.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button bAbout;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button bBack;
        private System.Windows.Forms.Button bDW;
        private System.Windows.Forms.Button bClientInfo;
        private System.Windows.Forms.CheckBox cAddColumnContrl;
        private System.Windows.Forms.ComboBox Debugmode;
        private System.Windows.Forms.DomainUpDown dSecs;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tNotify;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tSubject;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ComboBox cNotificationType;
        private System.Windows.Forms.Label lVersion;
        private System.Windows.Forms.ComboBox cLicense;
        private System.Windows.Forms.Label lLicense;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.ComboBox cbPnLType;
        private System.Windows.Forms.ComboBox cbFYrStart;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tCYEDesc;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cReportDate;
        private System.Windows.Forms.Button bAttribute;
        private System.Windows.Forms.ComboBox cVersions;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lSetDebug;
        private System.Windows.Forms.Button bPathWork;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lPathWork;
        private System.Windows.Forms.Button bPath;
        private System.Windows.Forms.ContextMenuStrip MenuPath;
        private System.Windows.Forms.ToolStripMenuItem PathApp;
        private System.Windows.Forms.ToolStripMenuItem PathWork;
        private System.Windows.Forms.Timer tNotificationandAccessControl;
    }
}
