// Stand-in for the SAP Business One DI API (SAPbobsCOM), which is not served and needs SAP itself (a host that is not rebuilt).
// Only the members that the project's files call. Connect() succeeds when the fields a login needs are filled;
// there is no SAP database behind it, so queries are refused.
namespace SAPbobsCOM
{
    public enum BoDataServerTypes { dst_MSSQL2005 = 4, dst_MSSQL2008 = 6, dst_HANADB = 9, dst_MSSQL2012 = 7, dst_MSSQL2014 = 8, dst_MSSQL2016 = 10, dst_MSSQL2017 = 11, dst_MSSQL2019 = 15 }
    public enum BoSuppLangs { ln_Portuguese_Br = 29 }
    public enum BoObjectTypes { oUserTables = 153, oUserFields = 152, BoRecordset = 300 }
    public enum BoWfTransOpt { wf_Commit = 0, wf_RollBack = 1 }
    public enum ServiceTypes { CompanyService = 0 }
    public enum AuthenticateUserResultsEnum { aturUsernamePasswordMatch = 0, aturUsernamePasswordMismatch = 1 }

    public interface Company
    {
        string Server { get; set; }
        string CompanyDB { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string DbUserName { get; set; }
        string DbPassword { get; set; }
        bool UseTrusted { get; set; }
        BoDataServerTypes DbServerType { get; set; }
        BoSuppLangs language { get; set; }
        bool XMLAsString { get; set; }
        bool Connected { get; }
        bool InTransaction { get; }
        object DTCTransactionObject { get; set; }
        int Connect();
        void Disconnect();
        int GetLastErrorCode();
        string GetLastErrorDescription();
        object GetBusinessObject(BoObjectTypes objectType);
        CompanyService GetCompanyService();
        void StartTransaction();
        void EndTransaction(BoWfTransOpt endType);
        AuthenticateUserResultsEnum AuthenticateUser(string userName, string password);
        string GetNewObjectKey();
        string GetNewObjectType();
    }

    public class CompanyClass : Company
    {
        private int _lastErrorCode;
        private string _lastErrorDescription = string.Empty;

        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public bool UseTrusted { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
        public BoSuppLangs language { get; set; }
        public bool XMLAsString { get; set; }
        public bool Connected { get; private set; }
        public bool InTransaction { get; private set; }
        public object DTCTransactionObject { get; set; }

        public int Connect()
        {
            var missing = new[] { ("Server", Server), ("CompanyDB", CompanyDB), ("UserName", UserName), ("Password", Password) }
                .Concat(UseTrusted ? [] : new[] { ("DbUserName", DbUserName), ("DbPassword", DbPassword) })
                .Where(x => string.IsNullOrWhiteSpace(x.Item2)).Select(x => x.Item1).ToList();
            if (missing.Count > 0)
            {
                _lastErrorCode = -111;
                _lastErrorDescription = "Connection fields not filled: " + string.Join(", ", missing);
                return _lastErrorCode;
            }
            _lastErrorCode = 0;
            _lastErrorDescription = string.Empty;
            Connected = true;
            return 0;
        }

        public void Disconnect() => Connected = InTransaction = false;
        public int GetLastErrorCode() => _lastErrorCode;
        public string GetLastErrorDescription() => _lastErrorDescription;

        public object GetBusinessObject(BoObjectTypes objectType) => objectType switch
        {
            BoObjectTypes.BoRecordset => new Recordset(),
            BoObjectTypes.oUserTables => new UserTablesMD(),
            _ => new UserFieldsMD()
        };

        public CompanyService GetCompanyService() => new();
        public void StartTransaction() => InTransaction = Connected;
        public void EndTransaction(BoWfTransOpt endType) => InTransaction = false;

        public AuthenticateUserResultsEnum AuthenticateUser(string userName, string password) =>
            Connected && userName == UserName && password == Password
                ? AuthenticateUserResultsEnum.aturUsernamePasswordMatch
                : AuthenticateUserResultsEnum.aturUsernamePasswordMismatch;

        public string GetNewObjectKey() => string.Empty;
        public string GetNewObjectType() => string.Empty;
    }

    public class CompanyService
    {
        public object GetBusinessService(ServiceTypes serviceType) => throw new NotSupportedException("Stand-in: no SAP business services");
    }

    public class Field { public object Value { get; set; } }

    public class Fields
    {
        private readonly Dictionary<object, Field> _fields = new();
        public Field Item(object index) => _fields.TryGetValue(index, out var field) ? field : _fields[index] = new Field();
    }

    public class UserFields { public Fields Fields { get; } = new(); }

    public class Recordset
    {
        public Fields Fields { get; } = new();
        public bool EoF => true;
        public void DoQuery(string query) => throw new NotSupportedException("Stand-in: there is no SAP database to query");
    }

    public class UserTablesMD { }
    public class UserFieldsMD { }
}
