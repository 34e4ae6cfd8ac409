using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX.CustomControls;
using EvveRo.RENBELIX.Model;
using EvveRo.Properties;

namespace EvveRo
{
    partial class CTDataAccess
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataAccess));
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.FilePath = new System.Windows.Forms.TextBox();
            this.FTitle = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lResale = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.BConnsct = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bSaveN = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.lPassword = new System.Windows.Forms.Label();
            this.tPassword = new System.Windows.Forms.TextBox();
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
            this.bCancel.Location = new System.Drawing.Point(199, 309);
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
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.MsAccess_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(97, 27);
            this.FTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(345, 36);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Microsoft Access";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bSave
            // 
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Location = new System.Drawing.Point(415, 309);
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
            this.lResale.Location = new System.Drawing.Point(3, 337);
            this.lResale.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(58, 16);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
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
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-5, 80);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(544, 17);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // BConnsct
            // 
            this.BConnsct.Location = new System.Drawing.Point(193, 309);
            this.BConnsct.Margin = new System.Windows.Forms.Padding(4);
            this.BConnsct.Name = "BConnsct";
            this.BConnsct.Size = new System.Drawing.Size(100, 28);
            this.BConnsct.TabIndex = 76;
            this.BConnsct.Text = "Connect";
            this.BConnsct.UseVisualStyleBackColor = true;
            this.BConnsct.Visible = false;
            this.BConnsct.Click += new System.EventHandler(this.BConnsct_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(16, 309);
            this.BSkip.Margin = new System.Windows.Forms.Padding(4);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(100, 28);
            this.BSkip.TabIndex = 75;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(-3, -9);
            this.FTitle3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(541, 36);
            this.FTitle3.TabIndex = 78;
            this.FTitle3.Text = "ddd Microsoft SQL Server ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(5, 122);
            this.FTitle2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(130, 17);
            this.FTitle2.TabIndex = 77;
            this.FTitle2.Text = "Microsoft Access";
            this.FTitle2.Visible = false;
            // 
            // bSaveN
            // 
            this.bSaveN.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSaveN.Location = new System.Drawing.Point(305, 309);
            this.bSaveN.Margin = new System.Windows.Forms.Padding(4);
            this.bSaveN.Name = "bSaveN";
            this.bSaveN.Size = new System.Drawing.Size(100, 28);
            this.bSaveN.TabIndex = 79;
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
            this.checkBox1.TabIndex = 96;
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
            this.label2.TabIndex = 95;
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
            this.tDNS.TabIndex = 94;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(421, 11);
            this.bhelp.Margin = new System.Windows.Forms.Padding(4);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(36, 31);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // lPassword
            // 
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(5, 204);
            this.lPassword.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(70, 16);
            this.lPassword.TabIndex = 41;
            this.lPassword.Text = "Password:";
            // 
            // tPassword
            // 
            this.tPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tPassword.Location = new System.Drawing.Point(73, 201);
            this.tPassword.Margin = new System.Windows.Forms.Padding(4);
            this.tPassword.Name = "tPassword";
            this.tPassword.PasswordChar = '*';
            this.tPassword.Size = new System.Drawing.Size(320, 23);
            this.tPassword.TabIndex = 194;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = DataSource_Type.ACCESS;
            this.changeDsButton1.Location = new System.Drawing.Point(496, 13);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(31, 28);
            this.changeDsButton1.TabIndex = 195;
            // 
            // agentConfigButton1
            // 
            this.agentConfigButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.agentConfigButton1.CurrentDatasourceKey = 0;
            this.agentConfigButton1.Location = new System.Drawing.Point(461, 13);
            this.agentConfigButton1.Margin = new System.Windows.Forms.Padding(0);
            this.agentConfigButton1.Name = "agentConfigButton1";
            this.agentConfigButton1.Size = new System.Drawing.Size(31, 28);
            this.agentConfigButton1.TabIndex = 196;
            // 
            // CTDataAccess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 377);
            this.Controls.Add(this.agentConfigButton1);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.tPassword);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bSaveN);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.BConnsct);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.FilePath);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "CTDataAccess";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - MS Access";
            this.Load += new System.EventHandler(this.DataAccess_Load_1);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox FilePath;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button BConnsct;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button bSaveN;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.TextBox tPassword;
        private ChangeDsButton changeDsButton1;
        private AgentConfigButton agentConfigButton1;
    }
}
