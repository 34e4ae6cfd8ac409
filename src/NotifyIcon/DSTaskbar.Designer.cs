namespace NotifyIcon
{
    partial class DSTaskbar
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
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (System.Exception) {
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.PelvoTorETL = new System.Windows.Forms.NotifyIcon(this.components);
            this.tProcessExecutionNotification = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // PelvoTorETL
            // 
            // There is no .resx in the tree: the tray and the window take the program's own icon.
            this.PelvoTorETL.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            this.PelvoTorETL.Text = "PelvoTor ETL";
            this.PelvoTorETL.Visible = true;
            this.PelvoTorETL.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PelvoTorETL_MouseDown);
            // 
            // tProcessExecutionNotification
            // 
            this.tProcessExecutionNotification.Interval = 1000;
            this.tProcessExecutionNotification.Tick += new System.EventHandler(this.tProcessExecutionNotification_Tick);
            // 
            // DSTaskbar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(104, 24);
            this.Icon = this.PelvoTorETL.Icon;
            this.Name = "DSTaskbar";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DSTaskbar";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.NotifyIcon PelvoTorETL;
        private System.Windows.Forms.Timer tProcessExecutionNotification;
    }
}
