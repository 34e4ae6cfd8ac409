using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EvveRo
{
    /// <summary>
    /// The licence agreement that DSLicenseandAgree shows while txDoc_IAgree is empty. Only "I agree"
    /// records the acceptance (txDoc_IAgree = the agreed text); closing or declining leaves the gate
    /// to show it again at the next start.
    /// </summary>
    public class DSLicense : Form
    {
        private Label lTitle;
        private TextBox tLicense;
        private Button bAgree, bDecline;

        public DSLicense()
        {
            lTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold), Location = new Point(10, 10),
                Text = Default.gAppCnstETLProdNam + " - License Agreement" };
            tLicense = new TextBox { Location = new Point(10, 42), Size = new Size(560, 330), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            bDecline = new Button { Location = new Point(360, 382), Size = new Size(100, 25), Text = "I do not agree", DialogResult = DialogResult.Cancel };
            bAgree = new Button { Location = new Point(470, 382), Size = new Size(100, 25), Text = "I agree" };
            bAgree.Click += bAgree_Click;
            Controls.AddRange(new Control[] { lTitle, tLicense, bDecline, bAgree });
            CancelButton = bDecline;
            ClientSize = new Size(580, 416);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Default.gAppCnstETLProdNam + " - License";
            Load += DSLicense_Load;
        }

        private void DSLicense_Load(object sender, EventArgs e)
        {
            // The EULA file Download_LICENSE fetched (the client's copy first); once DSLicenseandAgree
            // has cleared the files, the text cached in txDoc_About.
            string license = null;
            if (!string.IsNullOrEmpty(Default.FileClIAgree) && File.Exists(Default.FileClIAgree)) license = File.ReadAllText(Default.FileClIAgree);
            else if (!string.IsNullOrEmpty(Default.FileTCIAgree) && File.Exists(Default.FileTCIAgree)) license = File.ReadAllText(Default.FileTCIAgree);
            if (string.IsNullOrEmpty(license)) license = Properties.Settings.Default.txDoc_About;
            tLicense.Text = (license ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n");
            tLicense.Select(0, 0);
            // Nothing can be agreed to while no licence text is available.
            bAgree.Enabled = tLicense.Text.Trim() != string.Empty;
        }

        private void bAgree_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.txDoc_IAgree = tLicense.Text;
            Properties.Settings.Default.Save();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
