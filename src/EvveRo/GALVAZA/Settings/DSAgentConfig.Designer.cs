namespace EvveRo.GALVAZA.Settings
{
    partial class DSAgentConfig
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
            System.Windows.Forms.DataGridViewCellStyle alternatingCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle rowsCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvAgentConfig = new System.Windows.Forms.DataGridView();
            this.ChkAgent = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ImgRefresh = new System.Windows.Forms.DataGridViewImageColumn();
            this.Agent = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnCancel = new System.Windows.Forms.Button();
            this.bThisSession = new System.Windows.Forms.Button();
            this.bPermanent = new System.Windows.Forms.Button();
            this.lblDsConfig = new System.Windows.Forms.RichTextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.bhelp = new System.Windows.Forms.Button();
            this.btnCloseX = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgentConfig)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvAgentConfig
            // 
            this.dgvAgentConfig.AllowUserToAddRows = false;
            this.dgvAgentConfig.AllowUserToDeleteRows = false;
            this.dgvAgentConfig.AllowUserToResizeColumns = false;
            this.dgvAgentConfig.AllowUserToResizeRows = false;
            alternatingCellStyle.BackColor = System.Drawing.SystemColors.Control;
            alternatingCellStyle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            alternatingCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
            alternatingCellStyle.SelectionForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.dgvAgentConfig.AlternatingRowsDefaultCellStyle = alternatingCellStyle;
            this.dgvAgentConfig.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvAgentConfig.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvAgentConfig.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgvAgentConfig.ColumnHeadersHeight = 29;
            this.dgvAgentConfig.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvAgentConfig.ColumnHeadersVisible = false;
            this.dgvAgentConfig.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ChkAgent,
            this.ImgRefresh,
            this.Agent});
            this.dgvAgentConfig.Cursor = System.Windows.Forms.Cursors.Hand;
            this.dgvAgentConfig.GridColor = System.Drawing.SystemColors.Control;
            this.dgvAgentConfig.Location = new System.Drawing.Point(0, 65);
            this.dgvAgentConfig.Margin = new System.Windows.Forms.Padding(2);
            this.dgvAgentConfig.MultiSelect = false;
            this.dgvAgentConfig.Name = "dgvAgentConfig";
            this.dgvAgentConfig.ReadOnly = true;
            this.dgvAgentConfig.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvAgentConfig.RowHeadersVisible = false;
            this.dgvAgentConfig.RowHeadersWidth = 51;
            rowsCellStyle.BackColor = System.Drawing.SystemColors.Control;
            rowsCellStyle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            rowsCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
            rowsCellStyle.SelectionForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.dgvAgentConfig.RowsDefaultCellStyle = rowsCellStyle;
            this.dgvAgentConfig.RowTemplate.Height = 24;
            this.dgvAgentConfig.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvAgentConfig.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvAgentConfig.Size = new System.Drawing.Size(363, 128);
            this.dgvAgentConfig.TabIndex = 0;
            this.dgvAgentConfig.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAgentConfig_CellContentClick);
            // 
            // ChkAgent
            // 
            this.ChkAgent.DataPropertyName = "ChkAgent";
            this.ChkAgent.FalseValue = "0";
            this.ChkAgent.HeaderText = "";
            this.ChkAgent.MinimumWidth = 6;
            this.ChkAgent.Name = "ChkAgent";
            this.ChkAgent.ReadOnly = true;
            this.ChkAgent.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ChkAgent.TrueValue = "1";
            this.ChkAgent.Width = 30;
            // 
            // ImgRefresh
            // 
            this.ImgRefresh.DataPropertyName = "ImgRefresh";
            this.ImgRefresh.HeaderText = "";
            this.ImgRefresh.Image = global::EvveRo.Properties.Resources.source_agentoff;
            this.ImgRefresh.MinimumWidth = 6;
            this.ImgRefresh.Name = "ImgRefresh";
            this.ImgRefresh.ReadOnly = true;
            this.ImgRefresh.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ImgRefresh.Width = 30;
            // 
            // Agent
            // 
            this.Agent.DataPropertyName = "Agent";
            this.Agent.HeaderText = "Agent Name";
            this.Agent.MinimumWidth = 6;
            this.Agent.Name = "Agent";
            this.Agent.ReadOnly = true;
            this.Agent.Width = 292;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(198, 202);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(74, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // bThisSession
            // 
            this.bThisSession.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bThisSession.Location = new System.Drawing.Point(11, 202);
            this.bThisSession.Margin = new System.Windows.Forms.Padding(2);
            this.bThisSession.Name = "bThisSession";
            this.bThisSession.Size = new System.Drawing.Size(82, 25);
            this.bThisSession.TabIndex = 3;
            this.bThisSession.Text = "This Session";
            this.bThisSession.UseVisualStyleBackColor = true;
            this.bThisSession.Click += new System.EventHandler(this.bThisSession_Click);
            // 
            // bPermanent
            // 
            this.bPermanent.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bPermanent.Location = new System.Drawing.Point(276, 202);
            this.bPermanent.Margin = new System.Windows.Forms.Padding(2);
            this.bPermanent.Name = "bPermanent";
            this.bPermanent.Size = new System.Drawing.Size(76, 25);
            this.bPermanent.TabIndex = 4;
            this.bPermanent.Text = "Save";
            this.bPermanent.UseVisualStyleBackColor = true;
            this.bPermanent.Click += new System.EventHandler(this.bPermanent_Click);
            // 
            // lblDsConfig
            // 
            this.lblDsConfig.BackColor = System.Drawing.SystemColors.Control;
            this.lblDsConfig.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblDsConfig.Location = new System.Drawing.Point(6, 29);
            this.lblDsConfig.Name = "lblDsConfig";
            this.lblDsConfig.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.lblDsConfig.Size = new System.Drawing.Size(357, 31);
            this.lblDsConfig.TabIndex = 5;
            this.lblDsConfig.Text = "A\nB\nC";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(108, 6);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(153, 15);
            this.lblTitle.TabIndex = 6;
            this.lblTitle.Text = "Source's Default Agent";
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(308, 2);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 28);
            this.bhelp.TabIndex = 181;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // btnCloseX
            // 
            this.btnCloseX.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCloseX.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCloseX.ForeColor = System.Drawing.SystemColors.Control;
            this.btnCloseX.Image = global::EvveRo.Properties.Resources.source_delete;
            this.btnCloseX.Location = new System.Drawing.Point(334, 2);
            this.btnCloseX.Name = "btnCloseX";
            this.btnCloseX.Size = new System.Drawing.Size(27, 28);
            this.btnCloseX.TabIndex = 182;
            this.btnCloseX.UseVisualStyleBackColor = true;
            // 
            // DSAgentConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(363, 232);
            this.Controls.Add(this.btnCloseX);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.bPermanent);
            this.Controls.Add(this.bThisSession);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.dgvAgentConfig);
            this.Controls.Add(this.lblDsConfig);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "DSAgentConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DSAgentConfig";
            this.Load += new System.EventHandler(this.DSAgentConfig_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgentConfig)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.DataGridView dgvAgentConfig;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button bThisSession;
        private System.Windows.Forms.Button bPermanent;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ChkAgent;
        private System.Windows.Forms.DataGridViewImageColumn ImgRefresh;
        private System.Windows.Forms.DataGridViewTextBoxColumn Agent;
        private System.Windows.Forms.RichTextBox lblDsConfig;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.Button btnCloseX;
    }
}
