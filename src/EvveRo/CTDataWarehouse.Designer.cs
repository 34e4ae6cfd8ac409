namespace EvveRo
{
    partial class CTDataWarehouse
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataWarehouse));
            this.label2 = new System.Windows.Forms.Label();
            this.bNew = new System.Windows.Forms.Button();
            this.bModify = new System.Windows.Forms.Button();
            this.bConfirm = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dgDWS = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDWS)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F);
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(2, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(740, 29);
            this.label2.TabIndex = 24;
            this.label2.Text = "Data Warehouse List";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bNew
            // 
            this.bNew.Location = new System.Drawing.Point(526, 319);
            this.bNew.Name = "bNew";
            this.bNew.Size = new System.Drawing.Size(66, 23);
            this.bNew.TabIndex = 25;
            this.bNew.Text = "Add New";
            this.bNew.UseVisualStyleBackColor = true;
            this.bNew.Click += new System.EventHandler(this.bNew_Click);
            // 
            // bModify
            // 
            this.bModify.Location = new System.Drawing.Point(600, 319);
            this.bModify.Name = "bModify";
            this.bModify.Size = new System.Drawing.Size(66, 23);
            this.bModify.TabIndex = 26;
            this.bModify.Text = "Modify";
            this.bModify.UseVisualStyleBackColor = true;
            this.bModify.Click += new System.EventHandler(this.bModify_Click);
            // 
            // bConfirm
            // 
            this.bConfirm.Location = new System.Drawing.Point(673, 319);
            this.bConfirm.Name = "bConfirm";
            this.bConfirm.Size = new System.Drawing.Size(66, 23);
            this.bConfirm.TabIndex = 27;
            this.bConfirm.Text = "Save";
            this.bConfirm.UseVisualStyleBackColor = true;
            this.bConfirm.Click += new System.EventHandler(this.bConfirm_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(453, 319);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(66, 23);
            this.bCancel.TabIndex = 28;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(2, 52);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(740, 4);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 41;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Visible = false;
            this.pictureBox2.WaitOnLoad = true;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(4, 314);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 82;
            this.lResale.Text = "Resales";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(5, 304);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(735, 1);
            this.panel1.TabIndex = 81;
            // 
            // dgDWS
            // 
            this.dgDWS.AllowUserToAddRows = false;
            this.dgDWS.AllowUserToDeleteRows = false;
            this.dgDWS.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgDWS.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgDWS.BackgroundColor = System.Drawing.Color.White;
            this.dgDWS.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgDWS.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgDWS.Location = new System.Drawing.Point(1, 56);
            this.dgDWS.MultiSelect = false;
            this.dgDWS.Name = "dgDWS";
            this.dgDWS.ReadOnly = true;
            this.dgDWS.RowHeadersVisible = false;
            this.dgDWS.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgDWS.Size = new System.Drawing.Size(744, 242);
            this.dgDWS.TabIndex = 84;
            this.dgDWS.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgDWS_DataBindingComplete);
            this.dgDWS.SelectionChanged += new System.EventHandler(this.dgDWS_SelectionChanged);
            // 
            // CTDataWarehouse
            // 
            this.AcceptButton = this.bConfirm;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(744, 353);
            this.Controls.Add(this.dgDWS);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bConfirm);
            this.Controls.Add(this.bModify);
            this.Controls.Add(this.bNew);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataWarehouse";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Data Warehouse List";
            this.Load += new System.EventHandler(this.CTDataWarehouse_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDWS)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button bNew;
        private System.Windows.Forms.Button bModify;
        private System.Windows.Forms.Button bConfirm;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridView dgDWS;
    }
}
