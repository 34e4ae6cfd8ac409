/*
 * Google Sheets source form. Load splits the stored spreadsheet value into the ID and range boxes;
 * SaveDs joins them again and saves through the base SaveDataSource.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class CTDataSGSheet : CTDataSForm
    {
        public CTDataSGSheet(int dsKey)
        {
            InitializeComponent();
            // An unknown dsKey throws before the form shows.
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            Default.gAppFlagLockAtivate = false;
            // GSpredsheetID is "id|range" (DSCGSheetMetaData.AssembleSpredsheetIdAndRange).
            string[] sheet = (currDataSource.vDataSource_GSpredsheetID ?? string.Empty).Split('|');
            // A null value becomes an empty string, so sheet always has at least one element.
            tSheetID.Text = sheet[0];
            if (sheet.Length > 1) tRange.Text = sheet[1];
            tAlias.Text = currDataSource.vDataSource_Name;
            ShowSourceOptions(checkBox1, lResale, changeDsButton1, agentConfigButton1);
        }

        protected override bool SaveDs()
        {
            // GSpredsheetID is "id|range".
            string spreadsheetId = tSheetID.Text.Trim() + "|" + tRange.Text.Trim();
            // The same joined text goes to the column and to the in-memory entry.
            return SaveDataSource(tAlias.Text.Trim(), checkBox1.Checked, DataSource_Type.GSHEET, "Google Sheets", "spreadsheet",
                dts => dts.vDataSource_GSpredsheetID = spreadsheetId, ("GSpredsheetID", spreadsheetId));
        }
    }
}
