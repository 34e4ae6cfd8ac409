/*
 * About dialog whose controls are all built in code; it shows the product name, the version and an
 * about text. Load takes the text from the txDoc_About setting. Only when that setting is empty
 * does it read a file, trying Default.FileCliAbout first and then Default.FileTClAbout.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EvveRo
{
    /// <summary>Shows the About text: the cached setting txDoc_About, else the About file Download_LICENSE fetched.</summary>
    public class DSAbout : Form
    {
        private Label lTitle;
        private TextBox tAbout;
        private Button bOK;

        public DSAbout()
        {
            lTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold), Location = new Point(10, 10),
                Text = Default.gAppCnstETLProdNam + "  " + Default.gAppCnstETLTopVrsn };
            tAbout = new TextBox { Location = new Point(10, 42), Size = new Size(520, 300), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            bOK = new Button { Location = new Point(450, 352), Size = new Size(80, 25), Text = "OK", DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { lTitle, tAbout, bOK });
            AcceptButton = CancelButton = bOK;
            ClientSize = new Size(540, 386);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About " + Default.gAppCnstETLProdNam;
            Load += DSAbout_Load;
        }

        private void DSAbout_Load(object sender, EventArgs e)
        {
            string about = Properties.Settings.Default.txDoc_About;
            if (string.IsNullOrEmpty(about))
            {
                // A path that is set but missing on disk is skipped. If neither file exists, about
                // stays null and the box shows empty.
                if (!string.IsNullOrEmpty(Default.FileCliAbout) && File.Exists(Default.FileCliAbout)) about = File.ReadAllText(Default.FileCliAbout);
                else if (!string.IsNullOrEmpty(Default.FileTClAbout) && File.Exists(Default.FileTClAbout)) about = File.ReadAllText(Default.FileTClAbout);
            }
            // Turns every line break into CRLF, which a multiline TextBox needs to break lines.
            // Replacing CRLF with LF first keeps existing CRLF pairs from becoming CR CR LF.
            tAbout.Text = (about ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n");
            // Leaves an empty selection at the start, so the box opens at the top with no text
            // highlighted.
            tAbout.Select(0, 0);
        }
    }
}
