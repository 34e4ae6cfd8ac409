/*
 * Editor for an Oracle source, built on CTDataSForm like the other source forms. The stored
 * ServerName holds host and port together. Load splits it into two boxes, and SaveDs joins them
 * again before passing SaveDataSource a field-writing delegate and named values.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class CTDataSOracle : CTDataSForm
    {
        public CTDataSOracle(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            Default.gAppFlagLockAtivate = false;
            // ServerName is "host:port", DBName the service name (DSToolkit.MountStringConnection).
            string[] server = (currDataSource.vDataSource_ServerName ?? string.Empty).Trim().Split(':');
            tServerName.Text = server[0];
            // A value without a colon gives a single element, so the port box keeps its designer
            // default of 1521. A null server name becomes an empty host, and "h:1522" gives host
            // "h" and port "1522".
            if (server.Length > 1) tPort.Text = server[1];
            tService.Text = currDataSource.vDataSource_DBName;
            tAlias.Text = currDataSource.vDataSource_Name;
            Username.Text = currDataSource.vDataSource_Username;
            Password.Text = currDataSource.vDataSource_Password;
            ShowSourceOptions(checkBox1, lResale, changeDsButton1, agentConfigButton1);
        }

        protected override bool SaveDs()
        {
            // Built once, so the delegate and the "ServerName" pair carry the same text. An empty
            // port still keeps the colon, giving "h:".
            string serverName = tServerName.Text.Trim() + ":" + tPort.Text.Trim();
            return SaveDataSource(tAlias.Text.Trim(), checkBox1.Checked, DataSource_Type.ORACLE, "Oracle", "credentials", dts =>
            {
                dts.vDataSource_ServerName = serverName;
                dts.vDataSource_DBName = tService.Text.Trim();
                dts.vDataSource_Username = Username.Text.Trim();
                dts.vDataSource_Password = Password.Text.Trim();
                dts.vDataSource_AutenticationType = 0;
                dts.vDataSource_PWDisplay = true;
            }, ("Username", Username.Text.Trim()), ("PasswordE", new RENBELIXCrypto().PSencrypt(Password.Text.Trim(), true)),
               ("ServerName", serverName), ("DBName", tService.Text.Trim()));
        }
    }
}
