-- EvveRo metadata database: the tables and columns the program reads and writes (apply once to a new, empty metadata
-- database). zScriptCommand, zLog_ETL and zLog_TableStats are created by the program itself; it creates zEntityAttribute
-- only at the first load, and the settings screens read it before that, so it is here too.
-- DataSource keys start at 2: the program keeps key 1 for the warehouse itself (Default.AssignVirtualDw).
CREATE TABLE [User](User_Key int IDENTITY PRIMARY KEY, UserName nvarchar(100), UserToken nvarchar(100), UserPassword nvarchar(100) NULL,
  UserPasswordE nvarchar(max) NULL, UserType int, [Enabled] int, Entity_Default int NULL);
CREATE TABLE DataWarehouse(DataWarehouse_Key int IDENTITY PRIMARY KEY, ServerName nvarchar(200), DBName nvarchar(128), [Schema] nvarchar(128) NULL,
  Username nvarchar(100) NULL, PasswordE nvarchar(max) NULL, AuthenticationType int NULL, [Enabled] int, MultiTenant int, CreatedAt datetime, UpdatedAt datetime);
CREATE TABLE Entity(Entity_Key int IDENTITY PRIMARY KEY, EntityID nvarchar(100), Name_Entity nvarchar(100), [Enabled] int, User_Owner_Key int,
  DataWarehouse_Key int NULL, StatementDate datetime, SourceSystem nvarchar(100), MetadataETLVersion nvarchar(20), ETL_License nvarchar(2),
  Analytics_Key int, DebugLevel int, [0_EntityID] int, EmailNotification nvarchar(max), EmailNotificationSubject nvarchar(200),
  EmailNotificationType int, EntityEmailUsername nvarchar(max), UpdatedAt datetime, Page_ETL_SavedAt datetime, Page_ETL_EditingUser int,
  Page_Source_SavedAt datetime, Page_Source_EditingUser int, Page_Job_SavedAt datetime, Page_Job_EditingUser int,
  Page_Setting_SavedAt datetime, Page_Setting_EditingUser int, Page_ClientInfo_SavedAt datetime, Page_ClientInfo_EditingUser int);
CREATE TABLE EntityUser(User_Key int, EntityID nvarchar(100));
CREATE TABLE EntityUserSession(Entity_Key int, EntityID nvarchar(100), User_Key int, RunID nvarchar(50), ActiveAt datetime NULL, UpdatedAt datetime NULL);
CREATE TABLE DataSource(DataSource_Key int IDENTITY(2,1) PRIMARY KEY, Entity_Key int, [Name] nvarchar(100), TypeID int, TypeDesc nvarchar(50), [Enabled] int,
  ServerName nvarchar(200), DBName nvarchar(128), Username nvarchar(100), [Password] nvarchar(100) NULL, PasswordE nvarchar(max) NULL,
  AuthenticationType int NULL, [Schema] nvarchar(128) NULL, isDW int NULL, DNS nvarchar(200), DelimiterLeftChar nvarchar(5), DelimiterRightChar nvarchar(5),
  DelimiterTableName bit, DelimiterColumnName bit, ExcelFilePath nvarchar(500), ExcelFileVersion int, FileHeader int, CsvFilePath nvarchar(500),
  CsvFileHeader int, CsvFileType int, CsvFileDelimiter nvarchar(10), AccessFilePath nvarchar(500), AccessFileVersion int, OURL nvarchar(500),
  OSchema nvarchar(50), ORead int, OPause int, GSpredsheetID nvarchar(500), MetadataDictionary varchar(max) NULL, UpdateMDictionary datetime NULL,
  DeviceName nvarchar(100) NULL, CreatedAt datetime, UpdatedAt datetime);
CREATE TABLE [Statement](Entity_Key int, StatementID int, StatementDate datetime, DataSource_Key int, Name_Statement nvarchar(200),
  SQLStatement nvarchar(max), SourceTargetColumns nvarchar(max), StructuralModification int, LoadType int, LoadPKColumns nvarchar(max),
  ActiveFilterColumns nvarchar(max), ReplaceFilterColumns nvarchar(max), UpsertFilterColumns nvarchar(max), LoadConstant nvarchar(max), isFreeze int,
  DsTableName nvarchar(200), DsSchemaName nvarchar(128), [Enabled] int, [Status] int, UpdatedAt datetime,
  PRIMARY KEY(Entity_Key, StatementID, StatementDate));
CREATE TABLE Job(Job_Key int IDENTITY PRIMARY KEY, Entity_Key int, EntityID nvarchar(100), Name_Job nvarchar(100), [Enabled] int, [Status] int,
  JobType nchar(1), Loadtype int, AllTables int, DS_Agent int, DeviceName nvarchar(100), Frequency_Type nvarchar(20), Frequency_BgDate date,
  Frequency_BgTime nvarchar(15), Frequency_Interval nvarchar(20), Frequency_Repeat_Every int, Frequency_Monthly_Day nvarchar(500),
  Frequency_Weekly nvarchar(50), Frequency_Monthly nvarchar(50), Frequency_Daily nvarchar(50), Frequency_Recur_Every int NULL, Frequency_Duration int NULL,
  Frequency_Stop_Running int NULL, LatestDateTimeStart datetime, NextDateTimeStart datetime, NowDateTimeUpdate datetime, UpdatedAt datetime);
CREATE TABLE JobStep(Entity_Key int, Job_Key int, LineID int, [Type] int, Statement_ID int NULL, Script_Key int NULL, [Status] int, [Enabled] int);
CREATE TABLE Script(Script_Key int IDENTITY PRIMARY KEY, Entity_Key int, [Type] int, ScriptName nvarchar(200), SPName nvarchar(200), [Desc] nvarchar(max),
  SPParameters nvarchar(max), [Status] int);
CREATE TABLE Agent(Agent_Key int IDENTITY PRIMARY KEY, Entity_Key int, EntityID nvarchar(100), Job_Key int NULL, DeviceName nvarchar(100),
  RemoteAccess int, [Status] int, [Enabled] int, LastRefreshBg datetime NULL, Activation datetime NULL);
CREATE TABLE AgentProtocol(Entity_Key int, Job_Key int, EntityID nvarchar(100), Agent_Key int, DeviceName nvarchar(100), RequestCode int,
  RequestCommand nvarchar(500), RefreshRunID nvarchar(50), NextRun_DT datetime, ReceivedAt_DT datetime, LastRun_DT datetime,
  End_All_PID nvarchar(50) NULL, [Status] int, [Enabled] int, UpdatedAt datetime);
CREATE TABLE DealingProtocol(RequestCode int, RequestCommand nvarchar(500), [Return] nvarchar(max), UpdatedAt datetime);
CREATE TABLE PublicKey(Alias nvarchar(100) PRIMARY KEY, URL nvarchar(500), PublicKeyString nvarchar(max));
CREATE TABLE zEntityAttribute(zEntityAttribute_Key int IDENTITY(1,1) NOT NULL, EntityID nvarchar(100) NULL, Entity_Key int NULL, PnLType char(1) NULL,
  FYrStart_Int2 int NULL, CYE_Value nvarchar(50) NULL, ReportingDateSelection int);
