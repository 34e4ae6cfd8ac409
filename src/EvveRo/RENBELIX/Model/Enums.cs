namespace EvveRo.RENBELIX.Model
{
    // DataSource.TypeID keeps these values in the metadata database.
    public enum DataSource_Type { MSSQL = 0, ODBC = 1, ODATA = 2, EXCEL = 3, CSV = 4, ACCESS = 5, POSTGRES = 6, GSHEET = 7, MYSQL = 8, ORACLE = 9 }

    public enum DataSourceStatus { None, Connected, Busy, Recharged, Unavailable }

    public enum UIBlockUse { Main, DataSource, Job, Settings, ClientInformation, DataWarehouse }

    // Screens pass 1 (main), 2 (settings), 3 (client info) and 5 (data warehouse) as numbers.
    public enum InterfaceCode
    {
        MainForm = 1, MainSettings = 2, MainClienteInfo = 3, JobScheduler = 4, Datawarehouse = 5,
        DtSrcMSsql, DtSrcODBC, DtSrcOdata, DtSrcMSExcel, DtSrcCSV, DtSrcMSAccess, DtSrcPostGres, DtSrcGSheets, DtSrcMySql, DtSrcOracle
    }

    public enum TypeLogSeverity { EVENT, MESSAGE, SIGNAL }

    public enum LogLogged { OnlyEventViewer, WithEasterEgg }

    public enum RENBELIXControlFlag { DSWork_Load_NOTPROCESSED, DSWork_Load_SUCCESSFUL }

    // Statement.LoadType: 2 replaces from the filter date on, 3 upserts by key (Default.RefreshTable.cs, DSMain.TableButtons.cs).
    public enum LoadType { Replace = 2, Upsert = 3 }

    public enum DSBulkCopyStatus { INPROCESS, FINISHED_JOB }

    public enum TypeTextMessage { Error, Warning }

    public enum DSProtocolRequestCode { LTBReturnDataSource = 7 }

    // Compared with DataSource.TypeID (Module.main.cs), so the values are those of DataSource_Type.
    public enum DSDataSourceCoding { Odata = 2, Excel = 3 }

    // 8 is the "RunTime" licence, which may not edit (DSMain.cs, DSMScheduler.cs test vEntity_License == 8).
    public enum ELicence { AccessDenied = 8 }

    public enum GSOLogErrorWarningSeverity { SevInfo }

    public enum LicenseType { Transactional }

    // Refresh step object type: 1 is a statement (Default.LoadSteps.cs, DSMain.LoadAndTrees.cs).
    public enum MetadataType01 { Statement = 1 }
}
