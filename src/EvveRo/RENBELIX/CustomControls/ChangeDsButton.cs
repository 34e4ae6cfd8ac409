/*
 * Builds one menu item per source kind at construction and drops the menu below itself on click.
 * Choosing a kind copies the form's source into Default.dataSourceToChange, hides the form and
 * runs Default.ConfigDTSource for the same key; it then clears the copy and closes the form.
 * RemoveCurrentDSoption must be called after CurrentDatasourceType is set, or the form's own kind
 * stays in the menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.CustomControls
{
    /// <summary>
    /// Offers every source kind but the form's own and reopens the form's source as the chosen
    /// kind through Default.ConfigDTSource. The original row is kept in Default.dataSourceToChange
    /// so that the new form's Back restores it.
    /// </summary>
    public class ChangeDsButton : Button
    {
        private readonly ContextMenuStrip dsMenu = new ContextMenuStrip();

        public DataSource_Type CurrentDatasourceType { get; set; }

        public ChangeDsButton()
        {
            Image = Properties.Resources.target_edit;
            new ToolTip().SetToolTip(this, "Change the source type");
            foreach (DataSource_Type dsType in Enum.GetValues(typeof(DataSource_Type)))
                dsMenu.Items.Add(new ToolStripMenuItem(TypeName(dsType), null, (s, e) => ChangeTo(dsType)) { Tag = dsType });
        }

        public void RemoveCurrentDSoption()
        {
            // The loop walks backwards so RemoveAt doesn't shift items not yet checked, and every
            // item of the current kind is removed.
            for (int i = dsMenu.Items.Count - 1; i >= 0; i--)
                if ((DataSource_Type)dsMenu.Items[i].Tag == CurrentDatasourceType)
                    dsMenu.Items.RemoveAt(i);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            dsMenu.Show(this, new Point(0, Height));
        }

        private static string TypeName(DataSource_Type dsType)
        {
            switch (dsType)
            {
                case DataSource_Type.MSSQL: return "MS SQL Server";
                case DataSource_Type.ODATA: return "OData";
                case DataSource_Type.EXCEL: return "MS Excel";
                case DataSource_Type.CSV: return "Text (csv)";
                case DataSource_Type.ACCESS: return "MS Access";
                case DataSource_Type.POSTGRES: return "PostgreSQL";
                case DataSource_Type.GSHEET: return "Google Sheets";
                case DataSource_Type.MYSQL: return "MySQL";
                case DataSource_Type.ORACLE: return "Oracle";
                // Kinds without a label here show their enum name.
                default: return dsType.ToString();
            }
        }

        private void ChangeTo(DataSource_Type dsType)
        {
            // Every source form exposes the source it edits as the public property currDataSource.
            Form form = FindForm();
            DSDatasource currDataSource = form?.GetType().GetProperty("currDataSource")?.GetValue(form) as DSDatasource;
            // Nothing happens when the form has no currDataSource property or its value isn't a
            // DSDatasource.
            if (currDataSource == null) return;

            Default.dataSourceToChange = new DSDatasource();
            currDataSource.Copy(Default.dataSourceToChange);
            Default.changeDataSource = currDataSource.vDataSource_Key;

            form.Hide();
            Default.ConfigDTSource(dsType, currDataSource.vDataSource_Key);
            // dataSourceToChange is set only while ConfigDTSource runs, whereas changeDataSource
            // keeps the key afterwards.
            Default.dataSourceToChange = null;
            form.Close();
        }
    }
}
