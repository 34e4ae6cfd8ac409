namespace EvveRo.RENBELIX.Model
{
    // DataSource.TypeID keeps these values in the metadata database.
    public enum DataSource_Type { MSSQL = 0, ODBC = 1, ODATA = 2, EXCEL = 3, CSV = 4, ACCESS = 5, POSTGRES = 6, GSHEET = 7, MYSQL = 8, ORACLE = 9 }

    public enum DataSourceStatus { None, Connected, Busy, Recharged, Unavailable }

    public enum UIBlockUse { Main, DataSource, Job, Settings, ClientInformation, DataWarehouse }

    public enum InterfaceCode
    {
        MainForm, MainSettings, MainClienteInfo, Datawarehouse, JobScheduler,
        DtSrcMSsql, DtSrcODBC, DtSrcOdata, DtSrcMSExcel, DtSrcCSV, DtSrcMSAccess, DtSrcPostGres, DtSrcGSheets, DtSrcMySql, DtSrcOracle
    }

    public enum TypeLogSeverity { EVENT, MESSAGE, SIGNAL }

    public enum LogLogged { OnlyEventViewer, WithEasterEgg }

    public enum RENBELIXControlFlag { DSWork_Load_NOTPROCESSED, DSWork_Load_SUCCESSFUL }

    public enum LoadType { Replace, Upsert }

    public enum DSBulkCopyStatus { INPROCESS, FINISHED_JOB }

    public enum TypeTextMessage { Error, Warning }

    public enum DSProtocolRequestCode { LTBReturnDataSource = 7 }

    public enum DSDataSourceCoding { Excel, Odata }

    public enum ELicence { AccessDenied }

    public enum GSOLogErrorWarningSeverity { SevInfo }

    public enum LicenseType { Transactional }

    public enum MetadataType01 { Statement }
}
