/*
 * Holds process-wide state for the static partial class Default as public static fields and
 * auto-properties. This includes working paths, mail settings read through
 * RENBELIXCrypto.ReadSection, details of the current entity, data warehouse and schedule, SQL text
 * fragments and setup scripts, timers, and mode and debug flags. Initialisers in this file run
 * once, in textual order, when the type is first used, so a value built from another member only
 * sees that member if it is declared above it. C# does not fix the order of initialisers across
 * different files of one partial class. Nothing here takes a lock, so the UI, the timers and any
 * tasks read and write these members directly.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.Model;
using EvveRo.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace EvveRo
{
    internal static partial class Default
    {
        /// <summary>
        /// Path forders PelvoTor ETL <x>Local/Data</x>
        /// <x>MyDocument/PelvoTor.../ETL.../Packages/</x>
        /// </summary>
        public static string PathDirectoryName { get; set; } = string.Empty;

        /// <summary>
        /// These three paths start as empty strings, not null, and stay empty until some other code
        /// assigns them.
        /// </summary>
        public static string PathDirectoryWork = string.Empty;
        public static string PathDirectoryAPPD = string.Empty;
        public static string PathDirectoryUAPP = string.Empty;

        /// <summary>
        /// Starts empty. It is a plain mutable string, so whatever sets it last wins.
        /// </summary>
        public static string ArgUICode = string.Empty;

        // EDSC Default
        public static string Companyfolder = "PelvoTor Corporation";

        public static string Applicationfolder = "PelvoTor ETL Plus";

        /// <summary>
        /// Version PelvoTor
        /// Version to execute.
        /// </summary>
        public static string gAppCnstETLVersion = "MASTER";

        /// <summary>
        /// Current ETL+ minor Version.
        /// </summary>
        public static string gAppCnstETLTopVrsn = "MASTER";

        /// <summary>
        ///  version PelvoTor more date installation
        /// </summary>
        public static string gAppCnstETLVerFull = "MASTER - 64 bits";

        /// <summary>
        /// Copied from the project's resource class once, at type initialisation. Changing this
        /// field does not change the resource.
        /// </summary>
        public static string json = Resources.json;
        /// <summary>
        /// A bare file name with no directory part. Any code that opens it must combine it with a
        /// folder first.
        /// </summary>
        public static string fileConf = "DS_Config_2023.ds";
        /// <summary>
        /// GetExecutingAssembly returns the assembly that contains this code, and
        /// ManifestModule.Name gives that module's file name with its extension but without its
        /// directory.
        /// </summary>
        public static string manifestFileName = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;

        // *** Parameter setup for ETL Plus ***%
        public static string gAppCnstETLProdNam = "PelvoTor ETL Plus";
        /// <summary>
        /// Held as text "0" rather than an int, so any code that needs a number has to parse it
        /// first.
        /// </summary>
        public static string gAppCnstMailTimeout = "0";
        /// <summary>
        /// Read once at type initialisation through RENBELIXCrypto.ReadSection under the key MailType;
        /// the other Read calls follow the same pattern for their keys.
        /// </summary>
        public static string gAppCnstMailType = RENBELIXCrypto.ReadSection("MailType");
        /// <summary>
        /// Each ReadSection call runs inside the type initialiser. If one throws, Default fails to
        /// initialise with a TypeInitializationException, and every later use of any member of
        /// Default throws again.
        /// </summary>
        public static string gAppCnstMailHost = RENBELIXCrypto.ReadSection("MailHost");
        public static string gAppCnstMailSubject = string.Empty;
        public static string gAppCnstMailUsrName = RENBELIXCrypto.ReadSection("MailUsrName");
        /// <summary>
        /// A fixed display name, unlike the sender name and host above, which come from
        /// ReadSection.
        /// </summary>
        public static string gAppCnstMailUsrDispay = "Report PelvoTor";
        public static string gAppCnstMailUsrPass = RENBELIXCrypto.ReadSection("MailUsrPass");

        /// <summary>
        /// Computed once at type initialisation from the machine name and the user name. Each part
        /// passes through DSQuotMarks, and the two are joined by a slash. Because it runs in a
        /// field initialiser, DSQuotMarks must not depend on fields set by initialisers in other
        /// files of this partial class, whose order is not specified.
        /// </summary>
        public static string gAppEnv_DeviceUserName = DSQuotMarks(Environment.MachineName) + "/" + DSQuotMarks(Environment.UserName);

        /// <summary>
        /// A fixed message for a failed connection to the metadata store. It has no format
        /// placeholders, so nothing is substituted into it.
        /// </summary>
        public static string gAppCnstMessIPv4Metadata = "ETL+ can't connect to PelvoTor ETL+ cloud metadata. Please check your internet connection, PelvoTor IP whitelisting (check with support@vendor.example), and firewall (whitelist PelvoTor ETL+ outbound access via SSL SQL protocol).";
        /// <summary>
        /// The matching fixed message for a failed data warehouse connection. Like the one above,
        /// it is plain text, not a template.
        /// </summary>
        public static string gAppCnstMessIPv4DataWarehouse = "ETL+ can't connect to the data warehouse. Check the data warehouse configuration settings, internet access, PelvoTor IP whitelisting, and firewall (outbound HTTPS and SSL SQL protocols)";

        /// <summary>
        /// Starts at 10000 rows. Being a mutable static, any change to it applies to every later
        /// reader in the process.
        /// </summary>
        public static int gAppCnstETL_Defaut_Lines_BatchSize = 10000;
        public static int gAppCnstETL_Defaut_DataType = 0;

        /// <summary>
        /// The two flags start in opposite states. Login and metadata read as failed until code
        /// clears them, while the warehouse flag starts as not failed.
        /// </summary>
        public static bool gAppLoginFail = true;
        public static bool gAppCnstFailIPv4Metadata = true;
        public static bool gAppCnstFailIPDWarehouse = false;

        ////AGENT User Logon - Connection Change;
        public static int changeDataSource = -1;

        /// <summary>
        /// A single token source shared by the whole process. Once Cancel is called it stays
        /// cancelled, so any work started later with its token sees cancellation at once unless the
        /// field is replaced with a new CancellationTokenSource.
        /// </summary>
        public static CancellationTokenSource cancelToken = new CancellationTokenSource();

        /// <summary>
        /// These fields start empty and keep copies of the selected entity and the user's sign-in
        /// values as strings.
        /// </summary>
        public static string savepSelect_Entity_Entity_Key = string.Empty;
        public static string savepSelect_Entity_Name_Entity = string.Empty;
        public static string savepvUser_UserToken = string.Empty;
        public static string savepvUser_UserName = string.Empty;
        public static string savepvUser_UserPassword = string.Empty;
        public static string savepWTS_User = string.Empty;
        public static string savepWTS_Password = string.Empty;
        /// <summary>
        /// The "is alternative" setting is kept as a string, not a bool, so any test on it is a
        /// text comparison.
        /// </summary>
        public static string saveIsAlternativeMetadata = string.Empty;
        public static string saveAlternativeMetadata = string.Empty;

        //Tratar entidad bloqueadas
        public static string LockStatement_Key = string.Empty;

        //Inicializando no edit
        public static bool gAppCnstUIActive = false;
        /// <summary>
        /// Both activity flags start false.
        /// </summary>
        public static bool gAppCnstCLActive = false;

        //Controle de tempo da caixa de mensagem
        public static Timer Mboxtimer = new Timer();

        //Timer for the UI SQL Data refresh
        public static Timer RefreshClock = new Timer();

        //Control Async tasks for User Control and Entity
        public static Timer AsyncUICntrlUserWatchDog = new Timer();

        /// <summary>
        /// Each System.Timers.Timer here is created with the library defaults: Interval 100 ms,
        /// Enabled false, AutoReset true. Its Elapsed event runs on a thread-pool thread unless
        /// SynchronizingObject is set, so handlers that touch WinForms controls have to marshal to
        /// the UI thread.
        /// </summary>
        public static Timer AsyncUICntrlEnableTableItems = new Timer();
        public static Timer AsyncUICntrlEnableDataSource = new Timer();
        public static Timer AsyncUICntrlEnableAgentAtive = new Timer();

        /// <summary>
        /// Untyped ArrayLists return items as object, which callers must cast. Nothing here keeps
        /// these lists the same length, so code that reads them by a shared index depends on
        /// writers adding to each list in the same order.
        /// </summary>
        public static ArrayList savepEntity_EntityID = new ArrayList();
        public static ArrayList savepEdit_Entity_Name_Entity = new ArrayList();
        public static ArrayList savepEntity_Entity_Key = new ArrayList();
        public static ArrayList savepLicenced_Name = new ArrayList();
        public static ArrayList savepLicenced_Token = new ArrayList();

        /// <summary>
        /// The watchdog settings are kept as text. Only UserUIWDogEnabled below is a bool.
        /// </summary>
        public static string UserUIWDogActive = string.Empty;
        public static string UserUIWDNotificatin = string.Empty;
        public static string UserUIWDScBlockUse = string.Empty;

        public static bool UserUIWDogEnabled = false;
        public static bool UserUIRefreshOn = false;
        /// <summary>
        /// Plain ints of 2000 and 45000. The Timer fields above keep their default 100 ms interval
        /// until code copies a value into their Interval.
        /// </summary>
        public static int UserUIInterval = 2000;
        public static int UserUIMInterval = 45000;

        //Instacia do motor
        public static string Entity_Instance = DateTime.Now.ToString("yyMMddHHmmssfffffff");

        //Controle de Informacoes da Entidade atual
        public static int vEntity_DebugLevel = 0;

        /// <summary>
        /// Starts at 500 and is shared by every reader in the process.
        /// </summary>
        public static int gAppLimitDebugLine = 500;
        public static int vEntity_ColumnContrl = 0;

        /// <summary>
        /// Four lists hold one attribute each, instead of one list of records.
        /// </summary>
        public static ArrayList vCtlLstADM_EName = new ArrayList();
        public static ArrayList vCtlLstADM_EID = new ArrayList();
        public static ArrayList vCtlLstADM_EVersion = new ArrayList();
        public static ArrayList vCtlLstADM_EKey = new ArrayList();

        /// <summary>
        /// The second group uses the same suffixes as the first, but declares them in a different
        /// order: key before version.
        /// </summary>
        public static ArrayList vCtlLstADMO_EName = new ArrayList();
        public static ArrayList vCtlLstADMO_EID = new ArrayList();
        public static ArrayList vCtlLstADMO_EKey = new ArrayList();
        public static ArrayList vCtlLstADMO_EVersion = new ArrayList();

        public static string GetColumnList_stack = string.Empty;
        /// <summary>
        /// Even the key and the ID of the current entity are held as strings.
        /// </summary>
        public static string vEntity_Key = string.Empty;
        public static string vEntity_Name_Entity = string.Empty;
        public static string vEntity_EntityID = string.Empty;
        public static string vEntity_URL = string.Empty;
        public static string vEntity_SourceSystem = string.Empty;
        public static string vEntity_EmailNotificationSubject = string.Empty;
        public static string vEntity_Phone = string.Empty;
        public static string vEntity_EmailNotification = string.Empty;
        public static string vEntity_EntityEmailUsername = string.Empty;
        public static string vEntity_Version = string.Empty;

        public static int vEntity_EmailNotificationType = 0;
        /// <summary>
        /// Both offset values start at zero, so code that uses them before they are loaded applies
        /// no shift.
        /// </summary>
        public static int vEntity_UserDiffGMT2SRV = 0;
        public static int vEntity_UserDiffGMTDefault = 0;
        public static string vEntity_MetadataETLVersion = string.Empty;
        /// <summary>
        /// The saved-at values are strings. Comparing them orders them as text, which matches time
        /// order only if the stored format sorts that way.
        /// </summary>
        public static string vEntity_ETL_SavedAt = string.Empty;
        public static string vEntity_Source_SavedAt = string.Empty;
        public static string vEntity_Job_SavedAt = string.Empty;
        public static string vEntity_Page_Setting_SavedAt = string.Empty;
        public static string vEntity_ClientInfo_SavedAt = string.Empty;
        public static string vEntity_UpdatedAt = string.Empty;
        public static int vEntity_License = 0;

        // Controle de informação da licença
        public static zEntityAttribute vEntity_zEntityAttribute = new zEntityAttribute();

        //Controle de informacoes de agendamento
        public static ArrayList vRefreshSchedule_Job_Key = new ArrayList();

        /// <summary>
        /// The schedule lists follow the same one-list-per-attribute pattern as the entity lists
        /// above.
        /// </summary>
        public static ArrayList vRefreshSchedule_Name_RefreshSch = new ArrayList();
        public static ArrayList vRefreshSchedule_JobType = new ArrayList();
        public static ArrayList vRefreshSchedule_Alltables = new ArrayList();
        public static ArrayList vRefreshSchedule_DefaultRefresh = new ArrayList();
        public static ArrayList vRefreshSchedule_TableauSubset = new ArrayList();
        /// <summary>
        /// Starts true.
        /// </summary>
        public static bool vStatement_Sort = true;

        //Controle de informacoes de base de dados
        public static string sSchemabase = string.Empty;

        public static bool isStatementVersionChangedManually = true;
        /// <summary>
        /// Read with the same key as PelvotorURLW below, so the two start equal. They are separate
        /// properties, and changing one leaves the other as it was.
        /// </summary>
        public static string PelvotorURLD { get; set; } = RENBELIXCrypto.ReadSection("DSUrl");
        /// <summary>
        /// Built from PelvotorURLD as it stands during initialisation; reassigning PelvotorURLD
        /// later does not rebuild these three download paths. PelvotorURLD must be declared above
        /// them, or they would see null and contain only the file name.
        /// </summary>
        public static string FileDowAgree = PelvotorURLD + "PELVOTOR_ETL_EULA.txt";
        /// <summary>
        /// %20 is the URL encoding of a space, so this value is already escaped. Escaping it again
        /// would turn it into %2520.
        /// </summary>
        public static string FileDowDSWIP = PelvotorURLD + "PelvoTor%20IP%202206.exe";
        public static string FileDowAbout = PelvotorURLD + "PELVOTOR_ETL_ABOUT.txt";
        public static string PelvotorURLW { get; set; } = RENBELIXCrypto.ReadSection("DSUrl");
        /// <summary>
        /// These four start empty. Unlike the download paths above, they are not built from a base
        /// URL at initialisation.
        /// </summary>
        public static string FileCliAbout = string.Empty;
        public static string FileClIAgree = string.Empty;
        public static string FileTClAbout = string.Empty;
        public static string FileTCIAgree = string.Empty;
        public static string EnvrmMKLogBs = string.Empty;
        public static string EnvrmMKLogSt = string.Empty;

        //Definingo o intervalo da Entidade
        //Controle de informacoes da fonte de datos
        public static string vDataWarehouse_Key = string.Empty;

        public static string vDataWarehouse_ServerName = string.Empty;
        public static string vMetaData_ServerName = string.Empty;
        public static string vDataWarehouse_DBName = string.Empty;
        public static string vDataWarehouse_Schema = string.Empty;
        public static string vDataWarehouse_Out_Schema = string.Empty;
        /// <summary>
        /// The only property in this group; the neighbouring values are plain fields.
        /// </summary>
        public static string vDataWarehouse_MultiTenant { get; set; } = string.Empty;
        /// <summary>
        /// The names are already in bracketed T-SQL identifier form, so they can follow a schema
        /// and a dot directly. They match the log tables that the setup scripts create in the
        /// zPelvoTor schema.
        /// </summary>
        public static string vDataWarehouse_zLog_ETLName = "[zLog_ETL]";
        public static string vDataWarehouse_zLog_TableStatsName = "[zLog_TableStats]";

        public static string vDataWarehouse_Schema_Default = string.Empty;
        /// <summary>
        /// The user name and password start empty, like the rest of the warehouse settings.
        /// </summary>
        public static string vDataWarehouse_Username = string.Empty;

        public static string vDataWarehouse_Password = string.Empty;

        //Controle de informacoes da base de dados pelvotor do cliente
        public static string vDataWarehouse_StringConnect = string.Empty;

        /// <summary>
        /// A separate field from vDataWarehouse_StringConnect. Nothing in this file copies one into
        /// the other.
        /// </summary>
        public static string DSDataWarehouse_StringConnect = string.Empty;

        /// <summary>
        /// These hold the same values as the warehouse log names above but are separate fields, so
        /// changing one pair leaves the other unchanged.
        /// </summary>
        public static string vMetaDataSystem_zLog_ETLName = "[zLog_ETL]";
        public static string vMetaDataSystem_zLog_TableStatsName = "[zLog_TableStats]";

        public static int vDataSource_AutenticationType = 0;

        /// <summary>
        /// Plain Dictionary instances are not safe for concurrent writes. Code that updates them
        /// from timer threads and the UI thread at the same time must serialise access itself.
        /// </summary>
        public static Dictionary<int, GenericRoot> metadataObj { get; set; } = new Dictionary<int, GenericRoot>();

        /// <summary>
        /// Indexing with a key that is not present throws KeyNotFoundException. Add throws on a
        /// duplicate key, while assigning through the indexer overwrites.
        /// </summary>
        public static Dictionary<int, DSStatement> dicStatement = new Dictionary<int, DSStatement>();

        public static Dictionary<int, DSDatasource> dicDataSource = new Dictionary<int, DSDatasource>();

        // Lista de chaves públicas
        public static Dictionary<string, DSPublicKey> dicPubKey = new Dictionary<string, DSPublicKey>();

        /// <summary>
        /// A standalone instance. Nothing in this file adds it to dicDataSource or links it to any
        /// entry there.
        /// </summary>
        public static DSDatasource dataWareHouseSource = new DSDatasource();

        public static Dictionary<int, DSRefeshsteps> dicRefreshSteps = new Dictionary<int, DSRefeshsteps>();

        //Datasoude file
        public static string aliasToDownload { get; set; } = string.Empty;

        public static string pubkeyToUpdate { get; set; } = string.Empty;
        /// <summary>
        /// Starts at 0, like the other numeric state in this file.
        /// </summary>
        public static int _currentDataSourceKey = 0;

        //Lista de controle download file
        public static string vUser_DataWarehouse_Key = string.Empty;

        /// <summary>
        /// Keys for the user and the user's warehouse are kept as text.
        /// </summary>
        public static string vUser_Key = string.Empty;

        //Controle de informacoes de usario
        public static string DS_ChangLstColumn = string.Empty;

        //Informacoes traferidas entre as telas
        public static string sDeviceDefault = "Default";

        /// <summary>
        /// The statement parts are built up in separate untyped lists. Code that joins them by
        /// position relies on each list being filled in step.
        /// </summary>
        public static ArrayList sStatement_Target_Structure = new ArrayList();
        public static ArrayList sStatement_Select_Fields = new ArrayList();
        public static ArrayList sStatement_Select_Conversion = new ArrayList();
        public static ArrayList sStatement_Insert_Command = new ArrayList();
        public static ArrayList sStatement_Sort_Fields = new ArrayList();
        public static ArrayList sStatement_Control_Fields = new ArrayList();
        public static ArrayList sStatement_Control_URL_Value = new ArrayList();
        public static ArrayList sStatement_Control_URL_Field = new ArrayList();
        public static ArrayList ConvetColumn = new ArrayList();
        /// <summary>
        /// Starts with one element, an empty string, so Count is 1, not 0.
        /// </summary>
        public static List<string> String_Occurrence = new List<string> { "" };
        /// <summary>
        /// This copies the reference, not the contents. ChangLstColumn, String_Occurrence and
        /// aAgentDevice are the same List object, so Add or Clear through any one of them shows in
        /// all three. String_Occurrence must stay declared above these fields, or they would be
        /// null.
        /// </summary>
        public static List<string> ChangLstColumn = String_Occurrence;
        public static string DSAdm_Title = string.Empty;
        public static string DSAdm_ID = string.Empty;

        /// <summary>
        /// The ODBC name, user and password start empty, alongside an empty list.
        /// </summary>
        public static ArrayList ODBCList = new ArrayList();
        public static string ODBCName = string.Empty;
        public static string ODBCPass = string.Empty;
        public static string ODBCUser = string.Empty;
        public static string DSFileDownload = string.Empty;
        public static string DSinfo_UserId = string.Empty;
        public static string DSinfo_DS_LMDT = string.Empty;
        /// <summary>
        /// Assigning through the indexer adds or replaces the flag for a key. Reading a key that
        /// was never set throws, but TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<int, bool> dicProcAwaitActive { get; set; } = new Dictionary<int, bool>();

        /// <summary>
        /// Starts at -1, while the other edit counters start at 0.
        /// </summary>
        public static int EditClienmodel = -1;
        public static int EditLog = 0;

        public static string vEditEntity_Name_Entity = string.Empty;
        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int EditGMain = 0;

        //Log de dados
        public static string DSinfo_LogDeta = string.Empty;

        public static string DSinfo_LogDetb = string.Empty;

        //Controle de informacoes da base de dados pelvotor do cliente

        public static string sMetaDataSystem_StringConnect = string.Empty;

        //Controle de informacoes do datasource

        public static string SDataSource_NewName = "New Database Source - ";

        //Controle de procedures

        public static string DSCNTGetTgtCLNm = string.Empty;

        /// <summary>
        /// The target-column description fields all start empty and are plain shared strings.
        /// </summary>
        public static string DSCNTGetTgtCMDG = string.Empty;
        public static string DSCNTGetTgtType = string.Empty;
        public static string DSCNTGetSrcType = string.Empty;
        public static string DSCNTGetTgtCLen = string.Empty;
        public static string DSCNTGetTgtNull = string.Empty;
        public static string DSCNTGetTgtCNVT = string.Empty;
        public static string DSCNTGetTgtRNVT = string.Empty;
        public static string DSCNTGetTgtFUNC = string.Empty;

        //Controle de informacoes de agendamento
        public static string DSCNTInfRfrshTp = string.Empty;

        public static string DS_Site_SchTskName = string.Empty;
        /// <summary>
        /// The scheduled task time is kept as a string, not a DateTime or TimeSpan.
        /// </summary>
        public static string DS_Site_SchTskTime = string.Empty;

        //Controle de informacoes de coluna

        public static string DSColumnName = string.Empty;

        public static string DS_DClmnLName = string.Empty;

        /// <summary>
        /// Placed inside a T-SQL string literal, this closes the literal, appends char(39), which
        /// is a single quote, and reopens it. For example, the text O'Neil becomes
        /// 'O'+char(39)+'Neil' in generated dynamic SQL and evaluates back to O'Neil.
        /// </summary>
        public static string gAppCstMarksSQL = "'+char(39)+'";
        public static string gAppCstMarks = "'";
        /// <summary>
        /// Character 13 alone is a carriage return, "\r". It is not the "\r\n" pair that
        /// gAppCstLineSkip holds.
        /// </summary>
        public static string gAppCstLineBreak = Convert.ToChar(13).ToString();
        public static string gAppCstLineSkip = "\r\n";
        /// <summary>
        /// Holds the same single quote as gAppCstMarks.
        /// </summary>
        public static string gAppCstWannelist = "'";
        public static string gAppCstAsteriskSlash = "*/";
        public static string gAppCstSlashAsterisk = "/*";
        public static string gAppCstAsteriskSlashSQL = "'+char(42)+char(47)+'";
        public static string gAppCstSlashAsteriskSQL = "'+char(47)+char(42)+'";
        public static string gAppCstSMaxcommandSQL = "Max([<@CTLS_LSDT@>])";

        /// <summary>
        /// The SQL-building fragments start empty and are filled by other code before use.
        /// </summary>
        public static string DSCNTMkTgSQLCMD = string.Empty;
        public static string DSCNTMkTgCOLADD = string.Empty;
        public static string DSCNTMkTgCOLNAM = string.Empty;
        public static string DSCNTMkTgCOLCTL = string.Empty;
        public static string DSCNTMkTgADDCTL = string.Empty;
        public static string DSCNTMkTgUDTCTL = string.Empty;
        public static string DSCNTMkUnionIDC = string.Empty;
        public static string DSCNTMkUnionADD = string.Empty;
        public static string DSCNTMkUnionCTL = string.Empty;
        public static string DSCNTMkUnionCTX = string.Empty;
        public static string ComandLoadLg = string.Empty;
        public static string ComandEndRefres = string.Empty;
        public static string DSinfo_Table_CMD = string.Empty;
        public static string GALVAZAActivete_ID = string.Empty;
        public static string GALVAZAActiveteName = string.Empty;
        public static string DSinfo_Name_Statement = string.Empty;
        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int DSinfo_JobType = 0;

        /// <summary>
        /// Both flags start false.
        /// </summary>
        public static bool DSLDCVRFLSH = false;
        public static bool bDSMappedTable = false;

        public static string DSCNTStpBatch = string.Empty;
        public static string DSinfo_LoadConstant = string.Empty;
        public static string DSCNTGetTConvet = string.Empty;
        public static string DSCNTGetDSStCMD = string.Empty;
        public static string DSCNTOutTgtName = string.Empty;
        /// <summary>
        /// Starts true, unlike most other flags in this file.
        /// </summary>
        public static bool DSCNTCTblCrt = true;
        /// <summary>
        /// Idempotent setup script for the zPelvoTor.zLog_TableStats log table: each block runs
        /// only when its table or column is absent, so it can be replayed against a warehouse that
        /// already has some or all of the schema. The trailing line skip lets the script be
        /// appended to other batches without its last statement running into the next one.
        /// </summary>
        public static string DSCNTCrtLogSt = @"
            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'zPelvoTor' and name = N'zLog_TableStats')
            Begin
            CREATE TABLE[zPelvoTor].[zLog_TableStats] ([zLog_TableStats_Key][int] IDENTITY(1, 1) NOT NULL,[TableName] [nvarchar] (200) NULL,[RefreshRunID] [nvarchar] (100) NULL,
            [EntityID] [nvarchar] (100) NULL,[Entity_Key] [int] NULL,[DTBegin] [datetime] NULL DEFAULT(getdate()), [DTEnd] [datetime] NULL,[RowsBefore] [int] NULL,
            [RowsDeleted] [int] NULL,[RowsUpdated] [int] NULL,[RowsKept] [int] NULL,[RowsInserted] [int] NULL,[RowsAfter] [int] NULL,[RefreshCriteria] [nvarchar] (200) NULL) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_TableStats_Entity_Key] ON[zPelvoTor].[zLog_TableStats] ([Entity_Key] ASC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_TableStats_RefreshRunID] ON[zPelvoTor].[zLog_TableStats] ([RefreshRunID] ASC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_TableStats_DTBegin] ON[zPelvoTor].[zLog_TableStats]([DTBegin] ASC) ON[PRIMARY];
            End

            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zLog_TableStats' AND column_name = N'StatementID' AND TABLE_SCHEMA = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zLog_TableStats] ADD [StatementID] [int] NULL;'); 

            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zLog_TableStats' AND column_name = N'ObjectTID' AND TABLE_SCHEMA = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zLog_TableStats] ADD [ObjectTID] [int] NULL;'); " + gAppCstLineSkip;

        /// <summary>
        /// Idempotent setup script for zPelvoTor.zLog_ETL. SourceError is both in the CREATE and in
        /// a guarded ALTER, so a new table skips the ALTER while an older table gains the column;
        /// StatementID and ObjectTID exist only through the ALTERs.
        /// </summary>
        public static string DSCNTCrtLogSm = @"
            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'zPelvoTor' and name = N'zLog_ETL')
            Begin
                CREATE TABLE[zPelvoTor].[zLog_ETL]([zLog_ETL_Key] [int] IDENTITY(1,1) NOT NULL,[DeviceUserName] [nvarchar](200) NULL,[Entity_Key] [int] NULL,
            [EntityID] [nvarchar] (100) NULL,[RefreshRunID] [nvarchar](50) NULL,[Job_Key] [int] NULL,[User_Key] [int] NULL,[DateTime] [datetime] NULL DEFAULT(getdate()),
            [Desc] [nvarchar](max) NULL,[SDescription] [nvarchar](max) NULL,[SourceError] [nvarchar](max) NULL,[ResultType] [int] NULL,[MT] [int] NULL,CONSTRAINT [zLog_ETL_Key] Primary Key CLUSTERED ([zLog_ETL_Key] ASC)) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY]
                CREATE NONCLUSTERED INDEX[zLog_ETL_Entity_Key] ON[zPelvoTor].[zLog_ETL]([Entity_Key] ASC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_ETL_RefreshRunID] ON[zPelvoTor].[zLog_ETL]([RefreshRunID] ASC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_ETL_DTBegin] ON[zPelvoTor].[zLog_ETL] ([DateTime] ASC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_ETL_ResultType] ON[zPelvoTor].[zLog_ETL] ([ResultType] ASC) ON[PRIMARY];
            End
            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zLog_ETL' AND column_name = N'SourceError' AND TABLE_SCHEMA = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zLog_ETL] ADD [SourceError] [nvarchar](max) NULL;')
            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zLog_ETL' AND column_name = N'StatementID' AND TABLE_SCHEMA = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zLog_ETL] ADD [StatementID] [int] NULL;'); 
            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zLog_ETL' AND column_name = N'ObjectTID' AND TABLE_SCHEMA = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zLog_ETL] ADD [ObjectTID] [int] NULL;'); " + gAppCstLineSkip;

        /// <summary>
        /// Creates zEntityAttribute and zScriptCommand only when they are absent. The existence
        /// checks look in the dbo schema, but the CREATE statements use unqualified names. No ALTER
        /// steps follow, so an existing table keeps exactly the columns it has.
        /// </summary>
        public static string DSCNTCrtTblMS = @"
            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'dbo' and name = N'zEntityAttribute')
            Begin
                CREATE TABLE [zEntityAttribute] ([zEntityAttribute_Key][int] IDENTITY(1,1) NOT NULL,[EntityID] [nvarchar] (100) NULL,[Entity_Key] [int] NULL,[PnLType] [char](1) NULL,
            [FYrStart_Int2] [int] NULL,[CYE_Value] [nvarchar] (50) NULL,[ReportingDateSelection] [int] )
                CREATE NONCLUSTERED INDEX[zEntityAttribute_Entity_Key] ON[zEntityAttribute]([Entity_Key] ASC) ON[PRIMARY]
            End
            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'dbo' and name = N'zScriptCommand')
            Begin
                CREATE TABLE [zScriptCommand]([zScriptCommand_Key][int] IDENTITY(1,1) NOT NULL,[RefreshRunID] [nvarchar] (50) NULL,[Name] [nvarchar] (50) NULL,[Type] [int] NULL,
                        [Command][nvarchar](max) NULL,[SP_Command] [nvarchar](max) NULL,[Enabled] [int] NULL,[Status] [int] NULL,[DTRequest] [datetime] NULL,
                        [DescLog] [nvarchar] (150) NULL) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zScriptCommand_Key] ON[zScriptCommand] ([zScriptCommand_Key] DESC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zScriptCommand_RefreshRunID] ON[zScriptCommand] ([RefreshRunID] ASC) ON[PRIMARY];
            End " + gAppCstLineSkip;

        public static string DSCNTrtTblEt = @"
            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'zPelvoTor' and name = N'zEntity')
            Begin
                CREATE TABLE[zPelvoTor].[zEntity] ([Entity_Key] [int] NULL,[PK_Entity] [int] NULL,[EntityName] [nvarchar](100) NULL,[EntityID] [nvarchar](100) NULL,
                        [DT_LatestLoadStart] [datetime] NOT NULL DEFAULT(getdate()) ,[0_UnionID] [nvarchar](100) NULL,
                        [PnLType] [char](1) NULL,[FYrStart_Int2] [int] NULL,[CYE_Value] [nvarchar] (50) NULL, [ReportingDate] [Date] NULL,[0_<@EntityID@>] [nvarchar](100) NULL)
                CREATE NONCLUSTERED INDEX[zEntity_Entity_Key] ON[zPelvoTor].[zEntity] ([Entity_Key] ASC) ON[PRIMARY];
            End
            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zEntity' AND column_name = N'0_<@EntityID@>' AND TABLE_SCHEMA = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zEntity] ADD [0_<@EntityID@>] [nvarchar](100) NULL;')
            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zEntity' AND column_name = N'Entity_Key' AND TABLE_SCHEMA = N'zPelvoTor')
            Begin
                 EXEC('ALTER TABLE[zPelvoTor].[zEntity] ADD [Entity_Key] [int] NULL;')
                 IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zEntity' AND column_name = N'PK_Entity' AND TABLE_SCHEMA = N'zPelvoTor')
                    EXEC('UPDATE [zPelvoTor].[zEntity] SET [Entity_Key] = <@Entity_Key@>;')
                 IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zEntity' AND column_name = N'zEntity_Key' AND TABLE_SCHEMA = N'zPelvoTor')
                    EXEC('UPDATE [zPelvoTor].[zEntity] SET [Entity_Key] = <@Entity_Key@>;')
            End
            IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zEntity' AND column_name = N'PK_Entity' AND TABLE_SCHEMA = N'zPelvoTor')
            Begin
                 EXEC('ALTER TABLE[zPelvoTor].[zEntity] ADD [PK_Entity] [int] NULL;')
                 IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zEntity' AND column_name = N'Entity_Key' AND TABLE_SCHEMA = N'zPelvoTor')
                    EXEC('UPDATE [zPelvoTor].[zEntity] SET [PK_Entity] = <@Entity_Key@>;')
                 IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'zEntity' AND column_name = N'PK_Entity' AND TABLE_SCHEMA = N'zPelvoTor')
                    EXEC('UPDATE [zPelvoTor].[zEntity] SET [PK_Entity] = <@Entity_Key@>;')
            End" + gAppCstLineSkip;

        /// <summary>
        /// These batch flags all start false except DSCNTCONVETVERS, which starts true.
        /// </summary>
        public static bool DSCNTODFgBlc = false;
        public static bool DSCNTOdatEOF = false;
        public static bool DSCNTOdatExt = false;
        public static bool DSCNTODFSkip = false;
        public static bool DSCNTODBLOCD = false;
        public static bool DSCNTCONVETVERS = true;
        public static bool DSCNTSaveFMD = false;
        /// <summary>
        /// The batch counters start at 0.
        /// </summary>
        public static int DSCNTODCoutB = 0;
        public static int DSCNTODCoutL = 0;
        public static int DSCNTODaBloc = 0;
        public static int gAppCstiActionUserUICode = 100;
        /// <summary>
        /// The three block sizes each start at 100.
        /// </summary>
        public static int DSCNTODBlocS = 100;
        public static int DSCNTODBlcPS = 100;
        public static int DSCNTODBlcFS = 100;

        /// <summary>
        /// Computed once at initialisation as 100 × 100 = 10000. Later changes to DSCNTODBlcFS or
        /// DSCNTODBlcPS do not update it. It starts equal to gAppCnstETL_Defaut_Lines_BatchSize,
        /// but the two are not linked.
        /// </summary>
        public static int DSCNTBLOCKFT = DSCNTODBlcFS * DSCNTODBlcPS;

        public static string ComandResult = string.Empty;
        public static bool bDSLoadForceVMaxAll = false;
        public static string DSinfo_TableName = string.Empty;
        public static string DSinfo_SchemaTableName = string.Empty;

        public static string DSinfo_DTCNT = string.Empty;
        public static string DSOdt_DTCNT = string.Empty;
        /// <summary>
        /// The skip counters are long, while the neighbouring count values are strings.
        /// </summary>
        public static long DSOdt_SkipCnt = 0;
        public static long DSOdt_SkipCnt2 = 0;
        public static string DSinfo_FDTCNT = string.Empty;
        public static string DSinfo_BASCNT = string.Empty;
        /// <summary>
        /// The count is held as text.
        /// </summary>
        public static string DSinfo_COUNT = string.Empty;
        public static string ComandEndLog = string.Empty;
        public static string ComandFHTML = string.Empty;

        public static string DSinfo_CRTClnmURL = string.Empty;
        public static string DSinfo_CRTClnmURF = string.Empty;

        /// <summary>
        /// A separate field from vEntity_SourceSystem. Nothing here keeps the two in step.
        /// </summary>
        public static string DSinfo_SouceSystem = string.Empty;
        public static string DSinfo_ClientSite = string.Empty;
        public static string DSinfo_ClientSiteName = string.Empty;

        /// <summary>
        /// All of these flags start false.
        /// </summary>
        public static bool ConfirmReturn = false;
        public static bool DSADMMODE = false;
        public static bool DSColumnIsKey = false;
        public static bool ForceShedule = false;
        public static bool DSinfoNewUser = false;
        public static bool FthrDownload = false;

        // FORM SERVICE ETL Plus
        public static bool gAppFlagInstall_Config_Mode = false;

        public static bool gAppFlagSndReg = false;
        /// <summary>
        /// The only flag in this group that starts true. Every debug flag starts false.
        /// </summary>
        public static bool gAppFlagLockedmode = true;
        public static bool gAppFlagLockAtivate = false;
        /// <summary>
        /// An int counter among the bool flags, starting at 0.
        /// </summary>
        public static int gAppFlagNewEntity = 0;
        public static bool gAppFlagDebugLogLocal_on = false;
        public static bool gAppFlagDebugLevel_on = false;
        public static bool gAppFlagDebugLevel = false;
        public static bool gAppFlagDebugMapping_on = false;
        public static bool gAppFlagDebugThreadAbor_on = false;
        public static bool gAppFlagDebugFilelog_on = false;
        public static bool gAppFlagDebugO_on = false;

        // Configuration
        public static int ConfigNavgate = 0;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int iAgentProtocol = 0;

        /// <summary>
        /// The third alias of the String_Occurrence list. Assigning a new list to this field
        /// detaches it, but Add or Clear through it also changes ChangLstColumn and
        /// String_Occurrence.
        /// </summary>
        public static List<string> aAgentDevice = String_Occurrence;
        /// <summary>
        /// The start dates are held as strings, not DateTime values.
        /// </summary>
        public static string DXSDateSTART = string.Empty;
        public static string DTBSDateSTART = string.Empty;
        public static string DTBSDateSTARP = string.Empty;
        public static string RLSTSiteUserN = string.Empty;
        public static string RLSTSiteUserP = string.Empty;

        public static string DSPRFX_FKey = string.Empty;
        public static string DSPRFX_FCTDAT = string.Empty;

        public static string sDsLdCtrColumnLst = string.Empty;

        public static string DSinfo_SRVNAME = string.Empty;
        public static string DSinfo_PJTNAME = string.Empty;
        public static string DSinfo_DBNAME = string.Empty;

        public static string DSinfo_DEFKey = string.Empty;
        public static string DSinfo_DEFDT = string.Empty;

        /// <summary>
        /// These lists and the start counter begin empty or zero.
        /// </summary>
        public static ArrayList MasterTags = new ArrayList();
        public static ArrayList TranslTags = new ArrayList();
        public static ArrayList lDevices = new ArrayList();
        public static int start = 0;

        public static string Uservalidate = string.Empty;

        #region Environment variable

        /// <summary>
        /// A property, while the other environment values below are fields.
        /// </summary>
        public static string EnvrmIdPrcss { get; set; } = string.Empty;

        public static string EnvrmUserNam = string.Empty;
        public static string EnvrmFullNam = string.Empty;
        public static string EnvrmProcessID = string.Empty;
        public static string EnvrmNProper = string.Empty;
        /// <summary>
        /// Two fixed labels that differ only by the leading z.
        /// </summary>
        public static string EnvrmDSDWNam = "zData Warehouse";
        public static string EnvrmDSDWShm = "Data Warehouse";
        public static string EnvrmMchnNam = string.Empty;
        public static string EnvrmDomnNam = string.Empty;

        /// <summary>
        /// The attachment and log file names start empty and are set elsewhere before use.
        /// </summary>
        public static string FileNmShrtCt = string.Empty;
        public static string FileNmShrtCE = string.Empty;
        public static string FileNmCTLINK = string.Empty;
        public static string FileNmAttTxt = string.Empty;
        public static string FileNmAttCSV = string.Empty;
        public static string FileNmAttHTM = string.Empty;
        public static string FileNmAttSCS = string.Empty;
        public static string FileNmAttSHT = string.Empty;
        public static string FileNmAttLOT = string.Empty;
        public static string FileNmAttLOG = string.Empty;
        public static string FileNmAttLGO = string.Empty;
        public static string FileNmResult = string.Empty;
        public static string FileNmSendLg = string.Empty;

        #endregion Environment variable

        /// <summary>
        /// Point and Size are structs. Setting a member on this static field changes the field
        /// itself, but changing a copy read into a local does not.
        /// </summary>
        public static Point DSLocation = new Point(0, 0);
        public static Size DSFormSize = new Size(0, 0);

        public static bool gAppUIAdmCtl = false;
        public static bool gAppUIDominio = false;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int BuildColumnsList = 0;

        public static string DSRFT_Tablename = string.Empty;

        public static string InsTablename = string.Empty;
        public static string ComTablename = string.Empty;
        public static string Mserror = string.Empty;

        /// <summary>
        /// The RFSH121 lists follow the one-list-per-attribute pattern. RefreshBat and
        /// RFSH121Createonly start false.
        /// </summary>
        public static bool RefreshBat = false;
        public static bool RFSH121Createonly = false;
        public static ArrayList RFSH121Name = new ArrayList();
        public static ArrayList RFSH121TabId = new ArrayList();
        public static ArrayList RFSH121Type = new ArrayList();
        public static ArrayList RFSH121Parameter = new ArrayList();
        /// <summary>
        /// Starts at 0. It is not derived from gAppCnstETLVerFull, whose text mentions 64 bits.
        /// </summary>
        public static int EnvrmPltfmBits = 0;
        public static string DSSSCSVPath = string.Empty;
        public static string MYIP = string.Empty;

        #region Variaveis de Texto do TESK

        /// <summary>
        /// The task display texts start empty.
        /// </summary>
        public static string DSTskEvTbLine = string.Empty;

        public static string DSTskEvCpLine = string.Empty;

        public static string DSTskTitleSup = string.Empty;

        public static string DSTskTitleInf = string.Empty;
        public static string DSTskDispStep = string.Empty;
        public static string DSTskDispPerc = string.Empty;

        public static string DSTaskBalloon = string.Empty;

        #endregion Variaveis de Texto do TESK

        #region Service Agent

        /// <summary>
        /// A getter-only property that still returns the same mutable array, so callers can
        /// overwrite its elements. It lists three candidate service names.
        /// </summary>
        public static string[] AppServiceAgentNameArray { get; } = { "PelvoTor Agent Service", "DsAgent", "PelvoTorAgentService" };

        /// <summary>
        /// The default is the third entry of AppServiceAgentNameArray. The property can be
        /// reassigned, and the array is not updated when it is.
        /// </summary>
        public static string AppServiceAgentName { get; set; } = "PelvoTorAgentService";
        /// <summary>
        /// Starts false.
        /// </summary>
        public static bool DSAgentRunning = false;

        #endregion Service Agent

        #region RENBELIX Object Config

        public static string sADMQueryControl = string.Empty;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int Flgschtasks = 0;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int DSTskbrLGMode = 0;

        #endregion RENBELIX Object Config

        /// <summary>
        /// Starts empty and is shared by every caller that stores a result in it.
        /// </summary>
        public static string ExecDW_Result = string.Empty;
    }
}
