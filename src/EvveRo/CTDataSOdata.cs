/*
 * Editor for an OData source, built on CTDataSForm and working on the source found in
 * Default.dicDataSource by the given key. Load copies the URL, scheme, paging values and
 * credentials into the controls. SaveDs reads them back and passes SaveDataSource two things: a
 * delegate that writes the fields onto a source object, and named values for the same settings.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class CTDataSOdata : CTDataSForm
    {
        public CTDataSOdata(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            Default.gAppFlagLockAtivate = false;
            tURL.Text = currDataSource.vDataSource_OURL;
            // An empty stored scheme shows as "Basic", the combo's only item.
            cScheme.Text = string.IsNullOrEmpty(currDataSource.vDataSource_OSchema) ? "Basic" : currDataSource.vDataSource_OSchema;
            // For key 0 the designer defaults stay in place: 2000 rows per read and a 2000 ms
            // pause.
            if (currDataSource.vDataSource_Key != 0)
            {
                // Clamps stored values into each control's range, since setting Value outside
                // Minimum/Maximum throws; for example, a stored ORead of 0 shows as 1 and a pause
                // of 90000 shows as 60000.
                nRead.Value = Math.Max(nRead.Minimum, Math.Min(nRead.Maximum, currDataSource.vDataSource_ORead));
                nPause.Value = Math.Max(nPause.Minimum, Math.Min(nPause.Maximum, currDataSource.vDataSource_OPause));
            }
            tAlias.Text = currDataSource.vDataSource_Name;
            Username.Text = currDataSource.vDataSource_Username;
            Password.Text = currDataSource.vDataSource_Password;
            ShowSourceOptions(checkBox1, lResale, changeDsButton1, agentConfigButton1);
        }

        protected override bool SaveDs()
        {
            return SaveDataSource(tAlias.Text.Trim(), checkBox1.Checked, DataSource_Type.ODATA, "OData", "credentials", dts =>
            {
                dts.vDataSource_OURL = tURL.Text.Trim();
                dts.vDataSource_OSchema = cScheme.Text.Trim();
                dts.vDataSource_ORead = (int)nRead.Value;
                dts.vDataSource_OPause = (int)nPause.Value;
                dts.vDataSource_Username = Username.Text.Trim();
                dts.vDataSource_Password = Password.Text.Trim();
                dts.vDataSource_AutenticationType = 0;
                dts.vDataSource_PWDisplay = true;
            }, ("Username", Username.Text.Trim()), ("PasswordE", new RENBELIXCrypto().PSencrypt(Password.Text.Trim(), true)),
               ("OURL", tURL.Text.Trim()), ("OSchema", cScheme.Text.Trim()), ("ORead", (int)nRead.Value), ("OPause", (int)nPause.Value));
        }
    }
}
