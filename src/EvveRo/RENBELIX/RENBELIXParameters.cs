/*
 * Moves persisted application parameters between a JSON file in the application data folder and
 * the static Default state. GetProgramDataParams reads the file through GetProgramDataContent and
 * copies each field into Default, parsing the date and counter strings. SaveParameters goes the
 * other way: PrepareEntityParameter snapshots Default into a new instance, JavaScriptSerializer
 * turns it into JSON, and RENBELIXInitialFile.Dssave writes it. Every property is a string, so
 * dates and numbers are stored as text and parsed on load. Read and write failures are logged and
 * replaced by defaults or a false result rather than thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using EvveRo.Properties;
using System.Globalization;

namespace EvveRo.RENBELIX
{
    public class RENBELIXParameters : IComparable<RENBELIXParameters>
    {
        public string DSCP_Select_Entity_Entity_PK { get; set; }
        public string DSCP_Select_Entity_Name_Entity { get; set; }
        public string DSCP_User_UserToken { get; set; }
        public string DSCP_User_UserName { get; set; }
        public string DSCP_User_UserPassword { get; set; }
        public string DSCP_WTS_User { get; set; }
        public string DSCP_WTS_Password { get; set; }
        /// <summary>
        /// Stored as "yyyy-MM-dd HH:mm:ss.fff" text, the same pattern that GetProgramDataParams
        /// parses with ParseExact, so the two formats must stay identical.
        /// </summary>
        public string DSCP_Login_WaitTime { get; set; }
        /// <summary>
        /// Login count and the following counters hold decimal text; int.Parse on load throws on
        /// anything else, which aborts the rest of the load into its catch block.
        /// </summary>
        public string DSCP_Login_Count { get; set; }
        public string DSCP_OnDemand_StartP { get; set; }
        public string DSCP_pOnDemand_StartC { get; set; }
        public string DSCP_iRefresh_Type { get; set; }
        public string DSCP_IsAlternativeMetadata { get; set; }
        public string DSCP_AlternativeMetadata { get; set; }

        public string DSCP_PathDirectoryWork { get; set; }
        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through
        /// IComparable&lt;RENBELIXParameters&gt;, for example by List.Sort. It orders by the entity
        /// PK string using culture-sensitive comparison, and a null other sorts before this
        /// instance.
        /// </summary>
        int IComparable<RENBELIXParameters>.CompareTo(RENBELIXParameters other)
        {
            if (other == null)
            {
                return 1;
            }
            return this.DSCP_Select_Entity_Entity_PK.CompareTo(other.DSCP_Select_Entity_Entity_PK);
        }

        /// <summary>
        /// The defaults are chosen so a fresh instance survives the parsing in
        /// GetProgramDataParams: the counters are "0" and the wait time is formatted text. For
        /// example, an instance created at 10:00:00.000 local time gets a wait time of 09:55:00.000
        /// on the same day. The two alternative-metadata properties are not set here and stay null.
        /// </summary>
        public RENBELIXParameters()
        {
            DSCP_Select_Entity_Entity_PK = string.Empty;
            DSCP_Select_Entity_Name_Entity = string.Empty;

            DSCP_User_UserToken = string.Empty;
            DSCP_User_UserName = string.Empty;
            DSCP_User_UserPassword = string.Empty;

            DSCP_WTS_User = string.Empty;
            DSCP_WTS_Password = string.Empty;

            DateTime vDte = DateTime.Now;
            vDte = vDte.AddMinutes(-5);
            DSCP_Login_WaitTime = vDte.ToString("yyyy-MM-dd HH:mm:ss.fff");
            DSCP_Login_Count = "0";
            DSCP_OnDemand_StartP = "0";
            DSCP_pOnDemand_StartC = "0";
            DSCP_iRefresh_Type = "0";
            DSCP_PathDirectoryWork = Default.PathDirectoryWork;

        }

        /// <summary>
        /// Key 0 always yields false without consulting the dictionary; any other key is looked up
        /// in Default.dicDataSource.
        /// </summary>
        public static bool CheckIfExistControlConnectElement(int _DataSource_Key)
        {
            if (_DataSource_Key == 0)
                return false;
            else
                return Default.dicDataSource.ContainsKey(_DataSource_Key);
        }

        /// <summary>
        /// Loads the saved parameters into Default in two guarded phases. The first phase obtains
        /// an instance, falling back to defaults. The second phase copies fields, and an exception
        /// part way through leaves Default with the fields already copied before it.
        /// </summary>
        public static void GetProgramDataParams(RENBELIXCommonApplicationData cad)
        {
            RENBELIXParameters param = new RENBELIXParameters();
            try
            {
                param = RENBELIXParameters.GetProgramDataContent(cad);
                if (param == null)
                    param = new RENBELIXParameters();
            }
            catch (Exception ex)
            {
                param = new RENBELIXParameters();
                Default.DSUtilLog("GetProgramDataParams  failed! \r\n " + ex.Message, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
            }
            try
            {
                if (param == null)
                {
                    param = new RENBELIXParameters();
                }

                // The alternative metadata is logged only when a value was loaded.
                if (!(string.IsNullOrEmpty(param.DSCP_AlternativeMetadata)))
                {
                    Default.DSUtilLog(" Alternative Metadata " + param.DSCP_AlternativeMetadata + "\r\n" +
                        "                        " + param.DSCP_IsAlternativeMetadata, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
                }

                // An empty stored PK takes this branch, which is the only one that also restores
                // the login wait time and the login count. The else branch below leaves those two
                // values in Default unchanged.
                if (string.IsNullOrEmpty(param.DSCP_Select_Entity_Entity_PK))
                {
                    Default.DSUtilLog("Entity PK1: '" + param.DSCP_Select_Entity_Entity_PK + "'", "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
                    Default.savepSelect_Entity_Entity_Key = param.DSCP_Select_Entity_Entity_PK;
                    Default.savepSelect_Entity_Name_Entity = param.DSCP_Select_Entity_Name_Entity;

                    // When the stored user name differs from the current one, all three
                    // credentials are replaced, even with empty values. For the same user, the
                    // current token and password are kept unless the file supplies non-empty ones.
                    if (Default.savepvUser_UserName != param.DSCP_User_UserName)
                    {
                        Default.savepvUser_UserName = param.DSCP_User_UserName;
                        Default.savepvUser_UserPassword = param.DSCP_User_UserPassword;
                        Default.savepvUser_UserToken = param.DSCP_User_UserToken;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(param.DSCP_User_UserToken)) Default.savepvUser_UserToken = param.DSCP_User_UserToken;
                        if (!string.IsNullOrEmpty(param.DSCP_User_UserPassword)) Default.savepvUser_UserPassword = param.DSCP_User_UserPassword;
                    }

                    Default.savepWTS_User = param.DSCP_WTS_User;
                    Default.savepWTS_Password = param.DSCP_WTS_Password;
                    // ParseExact with the invariant culture must match the format written by
                    // PrepareEntityParameter; any other text throws FormatException into the catch
                    // below.
                    Default.savepLogin_WaitTime = DateTime.ParseExact(param.DSCP_Login_WaitTime, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    Default.savepLogin_Count = int.Parse(param.DSCP_Login_Count);
                    Default.savepOnDemand_StartP = int.Parse(param.DSCP_OnDemand_StartP);
                    Default.savepiRefresh_Type = int.Parse(param.DSCP_iRefresh_Type);
                    Default.saveAlternativeMetadata = param.DSCP_AlternativeMetadata;
                    Default.saveIsAlternativeMetadata = param.DSCP_IsAlternativeMetadata;
                    Default.PathDirectoryWork = param.DSCP_PathDirectoryWork;
                }
                else
                {
                    Default.DSUtilLog("Entity PK2: '" + param.DSCP_Select_Entity_Entity_PK + "'", "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
                    Default.savepSelect_Entity_Entity_Key = param.DSCP_Select_Entity_Entity_PK;
                    Default.savepSelect_Entity_Name_Entity = param.DSCP_Select_Entity_Name_Entity;

                    if (Default.savepvUser_UserName != param.DSCP_User_UserName)
                    {
                        Default.savepvUser_UserName = param.DSCP_User_UserName;
                        Default.savepvUser_UserPassword = param.DSCP_User_UserPassword;
                        Default.savepvUser_UserToken = param.DSCP_User_UserToken;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(param.DSCP_User_UserToken)) Default.savepvUser_UserToken = param.DSCP_User_UserToken;
                        if (!string.IsNullOrEmpty(param.DSCP_User_UserPassword)) Default.savepvUser_UserPassword = param.DSCP_User_UserPassword;
                    }

                    Default.savepWTS_User = param.DSCP_WTS_User;
                    Default.savepWTS_Password = param.DSCP_WTS_Password;
                    Default.savepOnDemand_StartP = int.Parse(param.DSCP_OnDemand_StartP);
                    Default.savepiRefresh_Type = int.Parse(param.DSCP_iRefresh_Type);
                    Default.saveAlternativeMetadata = param.DSCP_AlternativeMetadata;
                    Default.saveIsAlternativeMetadata = param.DSCP_IsAlternativeMetadata;
                    Default.PathDirectoryWork = param.DSCP_PathDirectoryWork;
                }


                // When neither Default nor the file names an entity and the admin key list is not
                // empty, the first listed entity is selected. Its key and name are taken from the
                // same index 0 of the parallel key and name lists.
                if (Default.vEntity_Key == "" && param.DSCP_Select_Entity_Entity_PK == "" && Default.vCtlLstADM_EKey.Count > 0)
                {
                    Default.vEntity_Key = Default.vCtlLstADM_EKey[0].ToString();
                    Default.vEditEntity_Name_Entity = Default.vCtlLstADM_EName[0].ToString();
                    Default.savepSelect_Entity_Entity_Key = Default.vEntity_Key;
                    param.DSCP_Select_Entity_Entity_PK = Default.vEntity_Key;
                    param.DSCP_Select_Entity_Name_Entity = Default.vEditEntity_Name_Entity;
                }

                Default.DSUtilLog("Load Config in " + cad.ApplicationFolderPath + "\\" + Default.fileConf + " ", "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
            }
            catch (Exception ex)
            {
                param = new RENBELIXParameters();
                Default.DSUtilLog("GetProgramDataParams  failed! \r\n " + ex.Message, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
            }

        }

        /// <summary>
        /// Returns a parameter instance that is never null. Missing file, read error, null content
        /// or bad JSON all yield a default-constructed instance, and each failure is logged rather
        /// than thrown.
        /// </summary>
        private static RENBELIXParameters GetProgramDataContent(RENBELIXCommonApplicationData cad)
        {
            dynamic obj = null;
            RENBELIXParameters param = new RENBELIXParameters();
            try
            {
                Default.DSUtilLog("Get Program DataContent", "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);

                try
                {
                    // The path is built by appending a backslash to ApplicationFolderPath before
                    // Path.Combine adds the file name.
                    using (StreamReader reader = new StreamReader(Path.Combine(cad.ApplicationFolderPath + "\\", Default.fileConf)))
                    {
                        obj = RENBELIXInitialFile.Dsrestore(reader);
                        reader.Close();
                    }

                }
                catch
                {

                }

                try
                {
                    // Any read failure is swallowed above and leaves obj null, so this throw
                    // routes that case into the logged fallback below.
                    if (obj == null)
                        throw new InvalidOperationException("undetermined failure to read users file.");
                    var serializer = new JavaScriptSerializer();
                    // obj is dynamic, so the Deserialize overload is bound at run time; the string
                    // overload is picked only when Dsrestore returned a string. Properties absent
                    // from the JSON keep the constructor defaults, because the serializer creates
                    // the object with the parameterless constructor before setting the properties
                    // it finds.
                    param = serializer.Deserialize<RENBELIXParameters>(obj);

                    Default.DSUtilLog("Get Program DataContent,serializer ", "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
                }
                catch (Exception ex)
                {
                    param = new RENBELIXParameters();

                    Default.DSUtilLog("Get Program DataContent failed! \r\n " + ex.Message, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            catch (Exception ex)
            {
                param = new RENBELIXParameters();

                Default.DSUtilLog("Get Program DataContent failed! \r\n " + ex.Message, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
            }


            // Deserializing the JSON literal null yields null, which is replaced here.
            if (param == null)
                param = new RENBELIXParameters();

            return param;
        }

        /// <summary>
        /// Saves Settings first and then writes the parameter JSON. It returns the Dssave result,
        /// or true when the write is skipped. A failed first write to an existing file leads to
        /// deleting that file and retrying once, and the retry decides the result.
        /// </summary>
        public static bool SaveParameters()
        {
            bool bokReturn = false;
            try
            {
                Settings.Default.Save();


                RENBELIXCommonApplicationData cad = new RENBELIXCommonApplicationData(Default.Companyfolder, Default.Applicationfolder, true);


                RENBELIXParameters param = RENBELIXParameters.PrepareEntityParameter();

                var serializer = new JavaScriptSerializer();
                // Default.json is updated even when the write below is skipped.
                Default.json = serializer.Serialize(param);

                // With an empty user name and an existing file, nothing is written and the
                // existing file is kept. For example, a save made before any login returns true
                // and leaves the earlier credentials on disk.
                if (string.IsNullOrEmpty(Default.savepvUser_UserName) && System.IO.File.Exists(cad.ApplicationFolderPath + "\\" + Default.fileConf))
                {
                    return true;
                }


                bokReturn = RENBELIXInitialFile.Dssave(Default.Companyfolder, Default.Applicationfolder, Default.fileConf, Default.json, true);
                if (!bokReturn && System.IO.File.Exists(cad.ApplicationFolderPath + "\\" + Default.fileConf))
                {
                    try
                    {
                        System.IO.File.Delete(cad.ApplicationFolderPath + "\\" + Default.fileConf);
                    }
                    catch
                    {

                    }

                    // Checks whether the delete actually succeeded, since any exception from
                    // File.Delete is swallowed, and logs the outcome.
                    if (System.IO.File.Exists(cad.ApplicationFolderPath + "\\" + Default.fileConf))
                    {
                        Default.DSUtilLog("File no Deleted " + cad.ApplicationFolderPath + "\\" + Default.fileConf, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
                    }
                    else
                    {
                        Default.DSUtilLog("File Deleted " + cad.ApplicationFolderPath + "\\" + Default.fileConf, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
                    }

                    bokReturn = RENBELIXInitialFile.Dssave(Default.Companyfolder, Default.Applicationfolder, Default.fileConf, Default.json, true);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("SaveParameters  failed! \r\n " + ex.Message, "", "Administrator login PelvoTor", 1, false, Default.gAppFlagDebugLevel_on, false, false);
            }

            return bokReturn;
        }

        /// <summary>
        /// Takes a snapshot of the current Default values into the string form used on disk. The
        /// wait time is formatted with the invariant culture in the exact pattern that
        /// GetProgramDataParams parses, so the value round-trips regardless of the machine's
        /// culture.
        /// </summary>
        private static RENBELIXParameters PrepareEntityParameter()
        {
            return new RENBELIXParameters
            {
                DSCP_Select_Entity_Entity_PK = Default.savepSelect_Entity_Entity_Key.ToString(),
                DSCP_Select_Entity_Name_Entity = Default.savepSelect_Entity_Name_Entity,
                DSCP_User_UserToken = Default.savepvUser_UserToken,
                DSCP_User_UserName = Default.savepvUser_UserName,
                DSCP_User_UserPassword = Default.savepvUser_UserPassword,
                DSCP_WTS_User = Default.savepWTS_User,
                DSCP_WTS_Password = Default.savepWTS_Password,
                DSCP_Login_WaitTime = Default.savepLogin_WaitTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                DSCP_Login_Count = Default.savepLogin_Count.ToString(),
                DSCP_OnDemand_StartP = Default.savepOnDemand_StartP.ToString(),
                DSCP_pOnDemand_StartC = Default.savepOnDemand_StartC.ToString(),
                DSCP_iRefresh_Type = Default.savepiRefresh_Type.ToString(),
                DSCP_AlternativeMetadata = Default.saveAlternativeMetadata,
                DSCP_IsAlternativeMetadata = Default.saveIsAlternativeMetadata,
                DSCP_PathDirectoryWork = Default.PathDirectoryWork
            };
        }
    }
}
