/*
 * Dialog that edits the P&L attributes of the current entity, named by Default.vEntity_Key. Load
 * fetches the zEntityAttribute row; when none comes back it inserts one with defaults. The combos
 * then map stored codes to list positions. Save maps the positions back to codes, updates the row,
 * logs the action and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    /// <summary>Edits the entity's P&amp;L attributes (zEntityAttribute), with the same codes DSSettings uses.</summary>
    public class DSAttribute : Form
    {
        /// <summary>
        /// Set in Load and read in bSave_Click, so Save depends on Load having run first.
        /// </summary>
        private zEntityAttribute entityAttribute;
        private Label lPnLType, lFYrStart, lReportDate, lCYEDesc;
        private ComboBox cbPnLType, cbFYrStart, cReportDate;
        private TextBox tCYEDesc;
        private Button bSave, bCancel;

        public DSAttribute()
        {
            lPnLType = new Label { AutoSize = true, Location = new Point(10, 14), Text = "P&L type:" };
            cbPnLType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 10), Size = new Size(160, 21) };
            cbPnLType.Items.AddRange(new object[] { "P&L: EBITDA", "P&L: Standard" });
            lFYrStart = new Label { AutoSize = true, Location = new Point(10, 44), Text = "Fiscal year start:" };
            cbFYrStart = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 40), Size = new Size(160, 21) };
            cbFYrStart.Items.AddRange(new object[] { "FYear Start: Jan", "FYear Start: Feb", "FYear Start: Mar", "FYear Start: Apr", "FYear Start: May", "FYear Start: Jun",
                "FYear Start: Jul", "FYear Start: Aug", "FYear Start: Sep", "FYear Start: Oct", "FYear Start: Nov", "FYear Start: Dec", "Custom FYear" });
            lReportDate = new Label { AutoSize = true, Location = new Point(10, 74), Text = "Reporting Date:" };
            cReportDate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 70), Size = new Size(160, 21) };
            cReportDate.Items.AddRange(new object[] { "Today", "Yesterday", "Last Month's End" });
            lCYEDesc = new Label { AutoSize = true, Location = new Point(10, 104), Text = "CYE Value:" };
            tCYEDesc = new TextBox { Location = new Point(120, 100), Size = new Size(220, 20), MaxLength = 50 };
            bCancel = new Button { Location = new Point(170, 136), Size = new Size(80, 25), Text = "Back", DialogResult = DialogResult.Cancel };
            bSave = new Button { Location = new Point(260, 136), Size = new Size(80, 25), Text = "Save" };
            bCancel.Click += (s, e) => Close();
            bSave.Click += bSave_Click;
            Controls.AddRange(new Control[] { lPnLType, cbPnLType, lFYrStart, cbFYrStart, lReportDate, cReportDate, lCYEDesc, tCYEDesc, bCancel, bSave });
            CancelButton = bCancel;
            ClientSize = new Size(350, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Default.gAppCnstETLProdNam + " - Attributes";
            Load += DSAttribute_Load;
        }

        private void DSAttribute_Load(object sender, EventArgs e)
        {
            // Default.vEntity_Key is a string, and int.Parse throws if it is not a whole number.
            entityAttribute = new zEntityAttribute().GetZEntityAtribute(int.Parse(Default.vEntity_Key));
            // An Entity_Key of 0 is taken to mean that no row was found.
            if (entityAttribute.Entity_Key == 0)
            {
                // The defaults are a standard P&L, a fiscal year starting in the current month, an
                // empty CYE value and the reporting date "Today".
                entityAttribute = new zEntityAttribute
                {
                    EntityID = Default.vEntity_EntityID,
                    Entity_Key = int.Parse(Default.vEntity_Key),
                    PnLType = "S",
                    FYrStart_Int2 = DateTime.Now.Month,
                    CYE_Value = "",
                    ReportingDateSelection = 0
                };
                // Inserted straight away, so the row exists before Save calls
                // UpdateZEntityAtribute.
                entityAttribute.InsertZEntityAtribute(entityAttribute);
            }
            // FYrStart_Int2 is the month 1-12 (0 = custom fiscal year), PnLType "S" standard or "E" EBITDA.
            cbPnLType.SelectedIndex = entityAttribute.PnLType == "S" ? 1 : 0;
            // Month 3 selects index 2, "FYear Start: Mar". A value of 0 or any value outside 1-12
            // selects index 12, "Custom FYear".
            cbFYrStart.SelectedIndex = entityAttribute.FYrStart_Int2 >= 1 && entityAttribute.FYrStart_Int2 <= 12 ? entityAttribute.FYrStart_Int2 - 1 : 12;
            // A value outside the list falls back to index 0, "Today", because assigning
            // SelectedIndex outside the item range throws.
            cReportDate.SelectedIndex = entityAttribute.ReportingDateSelection >= 0 && entityAttribute.ReportingDateSelection < cReportDate.Items.Count ? entityAttribute.ReportingDateSelection : 0;
            tCYEDesc.Text = entityAttribute.CYE_Value;
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            // Index 0 saves "E" and index 1 saves "S". On load, any code other than "S" shows as
            // EBITDA, so an unknown code is saved back as "E".
            entityAttribute.PnLType = cbPnLType.SelectedIndex == 0 ? "E" : "S";
            // This is the inverse of the load mapping: index 2 saves 3, and index 12 saves 0 for a
            // custom fiscal year.
            entityAttribute.FYrStart_Int2 = cbFYrStart.SelectedIndex != 12 ? cbFYrStart.SelectedIndex + 1 : 0;
            // The index is stored directly: 0 is Today, 1 is Yesterday and 2 is Last Month's End.
            entityAttribute.ReportingDateSelection = cReportDate.SelectedIndex;
            entityAttribute.CYE_Value = tCYEDesc.Text;
            entityAttribute.UpdateZEntityAtribute(entityAttribute);
            // Logs the user name with "Attributes saved" under the UI action code.
            Default.DSUtilLog(Default.savepvUser_UserName + ",Attributes saved", "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode,
                true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            Close();
        }
    }
}
