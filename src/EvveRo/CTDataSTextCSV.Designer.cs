using System;
using System.Windows.Forms;
namespace EvveRo
{
    partial class CTDataSTextCSV
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Windows Form Designer

        /// <summary>
        /// Método necessário para suporte do Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSTextCSV));
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.FilePath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lResale = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Header = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.Format = new System.Windows.Forms.ComboBox();
            this.TDelimited = new System.Windows.Forms.Label();
            this.CDelimited = new System.Windows.Forms.TextBox();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.BConnsct = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.bSaveN = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.changeDsButton1 = new EvveRo.RENBELIX.CustomControls.ChangeDsButton();
            this.agentConfigButton1 = new EvveRo.RENBELIX.CustomControls.AgentConfigButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(5, 166);
            this.lusername.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(62, 16);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "File Path:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(308, 309);
            this.bCancel.Margin = new System.Windows.Forms.Padding(4);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(100, 28);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // FilePath
            // 
            this.FilePath.Location = new System.Drawing.Point(73, 162);
            this.FilePath.Margin = new System.Windows.Forms.Padding(4);
            this.FilePath.Name = "FilePath";
            this.FilePath.Size = new System.Drawing.Size(368, 22);
            this.FilePath.TabIndex = 1;
            this.FilePath.TextChanged += new System.EventHandler(this.FilePath_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(5, 207);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(52, 16);
            this.label3.TabIndex = 41;
            this.label3.Text = "Format:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.CSV_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(147, 27);
            this.FTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(219, 36);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Text File";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bSave
            // 
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Location = new System.Drawing.Point(413, 309);
            this.bSave.Margin = new System.Windows.Forms.Padding(4);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(100, 28);
            this.bSave.TabIndex = 3;
            this.bSave.Text = "Connect";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-5, 298);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(543, 1);
            this.panel1.TabIndex = 45;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(3, 338);
            this.lResale.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(58, 16);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-5, 80);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(544, 17);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // Header
            // 
            this.Header.AutoSize = true;
            this.Header.Checked = true;
            this.Header.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Header.Enabled = false;
            this.Header.Location = new System.Drawing.Point(9, 252);
            this.Header.Margin = new System.Windows.Forms.Padding(4);
            this.Header.Name = "Header";
            this.Header.Size = new System.Drawing.Size(195, 20);
            this.Header.TabIndex = 73;
            this.Header.Text = "First row has Column names";
            this.Header.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(445, 161);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(69, 26);
            this.button1.TabIndex = 74;
            this.button1.Text = "Browser";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Format
            // 
            this.Format.Enabled = false;
            this.Format.Items.AddRange(new object[] {
            "Delimited",
            "Fixed",
            "TabDelimitad"});
            this.Format.Location = new System.Drawing.Point(72, 203);
            this.Format.Margin = new System.Windows.Forms.Padding(4);
            this.Format.Name = "Format";
            this.Format.Size = new System.Drawing.Size(167, 24);
            this.Format.TabIndex = 75;
            this.Format.SelectionChangeCommitted += new System.EventHandler(this.Format_SelectionChangeCommitted);
            // 
            // TDelimited
            // 
            this.TDelimited.AutoSize = true;
            this.TDelimited.Enabled = false;
            this.TDelimited.Location = new System.Drawing.Point(328, 207);
            this.TDelimited.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.TDelimited.Name = "TDelimited";
            this.TDelimited.Size = new System.Drawing.Size(63, 16);
            this.TDelimited.TabIndex = 77;
            this.TDelimited.Text = "Delimiter:";
            // 
            // CDelimited
            // 
            this.CDelimited.Enabled = false;
            this.CDelimited.Location = new System.Drawing.Point(412, 203);
            this.CDelimited.Margin = new System.Windows.Forms.Padding(4);
            this.CDelimited.Name = "CDelimited";
            this.CDelimited.Size = new System.Drawing.Size(29, 22);
            this.CDelimited.TabIndex = 78;
            this.CDelimited.Text = ",";
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(-1, 122);
            this.FTitle2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(70, 17);
            this.FTitle2.TabIndex = 79;
            this.FTitle2.Text = "Text File";
            this.FTitle2.Visible = false;
            // 
            // BConnsct
            // 
            this.BConnsct.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BConnsct.Location = new System.Drawing.Point(201, 309);
            this.BConnsct.Margin = new System.Windows.Forms.Padding(4);
            this.BConnsct.Name = "BConnsct";
            this.BConnsct.Size = new System.Drawing.Size(100, 28);
            this.BConnsct.TabIndex = 82;
            this.BConnsct.Text = "Connect";
            this.BConnsct.UseVisualStyleBackColor = true;
            this.BConnsct.Visible = false;
            this.BConnsct.Click += new System.EventHandler(this.BConnsct_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(93, 309);
            this.BSkip.Margin = new System.Windows.Forms.Padding(4);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(100, 28);
            this.BSkip.TabIndex = 81;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // bSaveN
            // 
            this.bSaveN.Location = new System.Drawing.Point(308, 309);
            this.bSaveN.Margin = new System.Windows.Forms.Padding(4);
            this.bSaveN.Name = "bSaveN";
            this.bSaveN.Size = new System.Drawing.Size(100, 28);
            this.bSaveN.TabIndex = 83;
            this.bSaveN.Text = "Save";
            this.bSaveN.UseVisualStyleBackColor = true;
            this.bSaveN.Click += new System.EventHandler(this.bSaveN_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(405, 92);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(4);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(79, 20);
            this.checkBox1.TabIndex = 93;
            this.checkBox1.Text = "Schema";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(5, 94);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 17);
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            this.tDNS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new System.Drawing.Point(73, 90);
            this.tDNS.Margin = new System.Windows.Forms.Padding(4);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new System.Drawing.Size(320, 23);
            this.tDNS.TabIndex = 91;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(428, 6);
            this.bhelp.Margin = new System.Windows.Forms.Padding(4);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(36, 31);
            this.bhelp.TabIndex = 192;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle3.Location = new System.Drawing.Point(-4, -6);
            this.FTitle3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(541, 36);
            this.FTitle3.TabIndex = 80;
            this.FTitle3.Text = "ddd Microsoft SQL Server ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.Model.DataSource_Type.CSV;
            this.changeDsButton1.Location = new System.Drawing.Point(496, 6);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(31, 28);
            this.changeDsButton1.TabIndex = 193;
            // 
            // agentConfigButton1
            // 
            this.agentConfigButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.agentConfigButton1.CurrentDatasourceKey = 0;
            this.agentConfigButton1.Location = new System.Drawing.Point(463, 6);
            this.agentConfigButton1.Margin = new System.Windows.Forms.Padding(0);
            this.agentConfigButton1.Name = "agentConfigButton1";
            this.agentConfigButton1.Size = new System.Drawing.Size(31, 28);
            this.agentConfigButton1.TabIndex = 194;
            // 
            // CTDataSTextCSV
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 379);
            this.Controls.Add(this.agentConfigButton1);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bSaveN);
            this.Controls.Add(this.BConnsct);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.CDelimited);
            this.Controls.Add(this.TDelimited);
            this.Controls.Add(this.Format);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.Header);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.FilePath);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "CTDataSTextCSV";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Text";
            this.Load += new System.EventHandler(this.DataText_Load_1);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox FilePath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.CheckBox Header;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox Format;
        private System.Windows.Forms.Label TDelimited;
        private System.Windows.Forms.TextBox CDelimited;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button BConnsct;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Button bSaveN;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.Label FTitle3;
        private RENBELIX.CustomControls.ChangeDsButton changeDsButton1;
        private RENBELIX.CustomControls.AgentConfigButton agentConfigButton1;
    }
}
