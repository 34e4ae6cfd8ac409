// Stand-in for Google.Apis.Sheets.v4 (skeleton; being filled in).
namespace Google.Apis.Sheets.v4
{
    public class SheetsService { }
    public class SpreadsheetsResource
    {
        public class GetRequest { }
        public class ValuesResource { public class GetRequest { } }
    }
}
namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet { }
}
namespace Google.Apis.Auth.OAuth2 { public class GoogleCredential { } public class UserCredential { } }
namespace Google.Apis.Util.Store { public class FileDataStore { } }
namespace Google.Apis.Services { public class BaseClientService { public class Initializer { } } }
