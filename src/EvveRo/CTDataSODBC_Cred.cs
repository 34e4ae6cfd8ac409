/*
 * Dialog that edits the user and password of one data source in Default.dicDataSource, found by
 * the key passed to the constructor. Load fills the fields from the stored source. OK hands
 * DSToolkit.DSDatasourceEdit a delegate that writes the new values onto the source object dtsAux
 * and then rebuilds its connection string.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    /// <summary>User and password of an ODBC source; OK puts them (and the DSN string built from them) on the source.</summary>
    public partial class CTDataSODBC_Cred : Form
    {
        private readonly int dataSourceKey;

        public CTDataSODBC_Cred(int dataSourceKey)
        {
            InitializeComponent();
            // The key must already be in Default.dicDataSource, because Load indexes the
            // dictionary with it and has no fallback.
            this.dataSourceKey = dataSourceKey;
        }

        private void CTDataSODBC_Cred_Load(object sender, EventArgs e)
        {
            DSDatasource currDataSource = Default.dicDataSource[dataSourceKey];
            lDSN.Text = "DSN: " + currDataSource.vDataSource_ODBC_DNS;
            Username.Text = currDataSource.vDataSource_Username;
            Password.Text = currDataSource.vDataSource_Password;
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            DSToolkit.DSDatasourceEdit(dataSourceKey, dtsAux =>
            {
                dtsAux.vDataSource_Username = Username.Text.Trim();
                dtsAux.vDataSource_Password = Password.Text.Trim();
                dtsAux.vDataSource_AutenticationType = 0;
                dtsAux.vDataSource_PWDisplay = true;
                // Runs last in the delegate, so MountStringConnection sees the trimmed user and
                // password set just above.
                dtsAux.vDataSource_StringConnection = DSToolkit.MountStringConnection(dtsAux);
            });
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
