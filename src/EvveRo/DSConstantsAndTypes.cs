namespace EvveRo.DSConstantsAndTypes.GLFactory.Constants
{
    /// <summary>
    /// Log levels (DSUtilLog debuglevel, stored as zLog_ETL.ResultType) of the login screen's messages:
    /// 40 as the other metadata connection errors, 100 as the other user actions (gAppCstiActionUserUICode).
    /// </summary>
    public enum LogMessages { ERR_CONNECTING_SQL_METADATA = 40, USER_LOGIN = 100 }
}
