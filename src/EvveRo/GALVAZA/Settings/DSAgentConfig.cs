/*
 * Lets the user choose which agent device runs one data source. The grid shows a "None" row and
 * then one row per entry in Default.lDevices, and each row's checkbox cell holds the string "1" or
 * "0". Load fills the grid from the source's stored vDeviceName, and the cell-click handler keeps
 * at most one row checked. Both buttons write the checked row back into the shared
 * Default.dicDataSource entry, and only Save then calls Default.SetAgentDevice.
 */
using System;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using EvveRo.Properties;
using EvveRo.RENBELIX;

namespace EvveRo.GALVAZA.Settings
{
    public partial class DSAgentConfig : System.Windows.Forms.Form
    {
        /// <summary>
        /// Key into Default.dicDataSource. It must be set before the form loads, because the
        /// parameterless constructor leaves it at 0.
        /// </summary>
        public int dsKey { get; set; }
        /// <summary>
        /// These strings both build each row's label and are stripped from it to recover the device
        /// name, so a change to one affects both sides.
        /// </summary>
        public string sAgenttext = "Agent:";
        public string sDevicetext = " (this device)";
        public string sNonetext = "None";

        public DSAgentConfig()
        {
            InitializeComponent();
        }

        public DSAgentConfig(int dsKey)
        {
            InitializeComponent();
            this.dsKey = dsKey;
        }

        private void DSAgentConfig_Load(object sender, EventArgs e)
        {
            var sName = Default.dicDataSource[dsKey].vDataSource_Name;
            lblDsConfig.Text = $@"Source: {sName}";
            // Index 7 is the space after "Source:". For a name "Sales", the selection covers 6
            // characters, the space and the name, and that text is then bolded.
            lblDsConfig.Select(7, sName.Length+1);
            lblDsConfig.SelectionFont = new Font(lblDsConfig.Font, FontStyle.Bold);
            
            // A source with no stored device name counts as running here, which checks the "None"
            // row.
            if (!string.IsNullOrEmpty(Default.dicDataSource[dsKey].vDeviceName))
            {
                Default.dicDataSource[dsKey].IsDeviceHere = false;
            }
            else
            {
                Default.dicDataSource[dsKey].IsDeviceHere = true;
            }

            var iCont = 0;
            foreach (var item in Default.lDevices)
            {
                // The stored name is compared with the prefix and suffix removed, so a stored
                // "SRV01" matches the row "Agent:SRV01 (this device)". A dsKey of 0 never matches.
                var isDeviceNameHere = dsKey > 0 && !string.IsNullOrEmpty(Default.dicDataSource[dsKey].vDeviceName) && Default.dicDataSource[dsKey].vDeviceName == item.ToString().Replace(sAgenttext, "").Replace(sDevicetext, "").Trim();

                // The "None" row is added before the first device. With an empty device list it
                // is added after the loop, so both save handlers always find Rows[0].
                if (iCont == 0)
                {
                    dgvAgentConfig.Rows.Add(new object[] { (Default.dicDataSource[dsKey].IsDeviceHere) ? "1" : "0", Properties.Resources.source_refresh, sNonetext });
                }

                // The suffix marks the row whose name, trimmed, equals Default.EnvrmFullNam.
                dgvAgentConfig.Rows.Add(new object[] { (isDeviceNameHere) ? "1" : "0", Properties.Resources.source_refreshagent, $"{sAgenttext}{item}{((Default.EnvrmFullNam.Trim() == item.ToString().Trim()) ? sDevicetext : "" )}" });

                iCont++;
            }

            if (iCont == 0)
            {
                dgvAgentConfig.Rows.Add(new object[] { (Default.dicDataSource[dsKey].IsDeviceHere) ? "1" : "0", Properties.Resources.source_refresh, sNonetext });
            }
        }

        private void bPermanent_Click(object sender, EventArgs e)
        {
            // Row 0 is the "None" row, and checking it clears the device name. Otherwise the first
            // checked row wins. If no row is checked, the entry keeps its old values.
            if (dgvAgentConfig.Rows[0].Cells[0].Value.ToString() == "1")
            {
                Default.dicDataSource[dsKey].IsDeviceHere = true;
                Default.dicDataSource[dsKey].vDeviceName = "";              
            }
            else
            {
                foreach (DataGridViewRow row in dgvAgentConfig.Rows)
                {
                    if (row.Cells[0].Value.ToString() == "1")
                    {
                        Default.dicDataSource[dsKey].IsDeviceHere = false;
                        Default.dicDataSource[dsKey].vDeviceName = row.Cells[2].Value.ToString().Replace(sAgenttext, "").Replace(sDevicetext, "").Trim();
                        break;
                    }
                }
            }
            // Persists the choice. bThisSession_Click makes the same edits without this call.
            Default.SetAgentDevice(dsKey);
        }

        private void bThisSession_Click(object sender, EventArgs e)
        {
            if (dgvAgentConfig.Rows[0].Cells[0].Value.ToString() == "1")
            {
                Default.dicDataSource[dsKey].IsDeviceHere = true;
                Default.dicDataSource[dsKey].vDeviceName = "";
            }
            else
            {
                foreach (DataGridViewRow row in dgvAgentConfig.Rows)
                {
                    if (row.Cells[0].Value.ToString() == "1")
                    {
                        Default.dicDataSource[dsKey].IsDeviceHere = false;
                        Default.dicDataSource[dsKey].vDeviceName = row.Cells[2].Value.ToString().Replace(sAgenttext, "").Replace(sDevicetext, "").Trim();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The checkbox column is read-only, so its value is set here by hand. The clicked row
        /// toggles between "1" and "0" and every other row becomes "0", leaving one checked row, or
        /// none after a second click on the same row.
        /// </summary>
        private void dgvAgentConfig_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            var grid = (DataGridView)sender;
            foreach (DataGridViewRow row in dgvAgentConfig.Rows)
            {
                if (e.RowIndex == row.Index)
                {
                    grid.EndEdit();
                    dgvAgentConfig.Rows[row.Index].Cells[0].Value = (dgvAgentConfig.Rows[row.Index].Cells[0].Value.ToString() == "0") ? "1" : "0";
                }
                else
                {
                    dgvAgentConfig.Rows[row.Index].Cells[0].Value = "0";
                }
            }

        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            var helpProcess = new Process { StartInfo = new ProcessStartInfo("https://kb.vendor.example/kb/etl-source-s-default-agent") };
            helpProcess.Start();
        }
    }
}
