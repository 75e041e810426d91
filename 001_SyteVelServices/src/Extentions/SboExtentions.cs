/*
 * Extension methods over the SAP Business One DI API (SAPbobsCOM) for the SboCompany holder. They
 * cover opening a company connection, authenticating users, controlling transactions, reading and
 * writing user fields, and running raw queries. Opening a connection takes every credential from
 * the ContextoDoBanco's DbConnectionString. On SQL Server it also queries the server version to
 * pick the DI server type. The transaction helpers check InTransaction first, so callers need not
 * track state. Recordsets created here are released as COM objects in finally blocks.
 */
using SyteVel.Services.Domain;
using SyteVel.Services.Domain.Exceptions;
using SyteVel.Services.Infra.Sbo;
using LinqToDB;
using LinqToDB.Data;
using SAPbobsCOM;
using System;
using System.Runtime.InteropServices;

namespace SyteVel.Services.Extentions
{
    public static class SboExtentions
    {
        public static void OpenCompany(this SboCompany companyDisposable, IConnectionControl conn)
        {

            // The data connection supplies both the settings and the IsHana flag that
            // OpenSboConnection needs.
            var db = conn.DataConnection();

            OpenSboConnection(companyDisposable, db);

        }

        private static void OpenSboConnection(SboCompany companyDisposable, ContextoDoBanco db)
        {
            var company = companyDisposable.Company;

            // An already-connected company is left as it is, so changed settings take effect only
            // after a disconnect.
            if (company.Connected)
            {
                return;
            }

            // SAPHost and the SAP user credentials log into the company, while DBUser and
            // DBPassword log into the database server underneath it.
            company.Server = db.DbConnectionString.SAPHost;
            company.CompanyDB = db.DbConnectionString.DBName;
            company.UserName = db.DbConnectionString.SAPUserName;
            company.Password = db.DbConnectionString.SAPUserPassword;
            company.DbPassword = db.DbConnectionString.DBPassword;
            company.DbUserName = db.DbConnectionString.DBUser;
            company.UseTrusted = false;
            // On SQL Server this runs an extra query against the database to learn its version.
            company.DbServerType = db.IsHana ? BoDataServerTypes.dst_HANADB : GetDbServerType(db);
            company.language = BoSuppLangs.ln_Portuguese_Br;
            company.XMLAsString = true;

            // Connect returns 0 on success. Any other value becomes an exception carrying the DI
            // API's last error code and description.
            if (company.Connect() != 0)
                throw new Exception($"Não foi possível conectar a empresa : {db.DbConnectionString.DBName} \nError : {company.GetLastErrorCode()}-{company.GetLastErrorDescription()}");

        }
        /// <summary>
        /// Runs the same connection routine but takes a context directly, so settings can be tried
        /// without an IConnectionControl.
        /// </summary>
        public static void TestConnection(this SboCompany companyDisposable, ContextoDoBanco db)
        {
            OpenSboConnection(companyDisposable, db);
        }

        private static BoDataServerTypes GetDbServerType(this ContextoDoBanco db)
        {
            // SERVERPROPERTY('productversion') returns a dotted version such as "13.0.5026.0", and
            // only its major number prefix is tested.
            var productVersion = db.Execute<string>("SELECT SERVERPROPERTY('productversion')");

            // For example, "13.0.5026.0" misses the 15 and 14 checks and matches "13.", giving
            // dst_MSSQL2016. Any prefix not listed falls through to dst_MSSQL2005.
            if (productVersion.StartsWith("15."))
                return BoDataServerTypes.dst_MSSQL2019;

            if (productVersion.StartsWith("14."))
                return BoDataServerTypes.dst_MSSQL2017;

            if (productVersion.StartsWith("13."))
                return BoDataServerTypes.dst_MSSQL2016;

            if (productVersion.StartsWith("12."))
                return BoDataServerTypes.dst_MSSQL2014;

            if (productVersion.StartsWith("11."))
                return BoDataServerTypes.dst_MSSQL2012;

            if (productVersion.StartsWith("10."))
                return BoDataServerTypes.dst_MSSQL2008;

            return BoDataServerTypes.dst_MSSQL2005;
        }

        public static string GetSboLastError(this SboCompany sboCompany)
        {
            // The result reads "code - description", taken from whatever call last failed on the
            // company.
            return $"{sboCompany.Company.GetLastErrorCode()} - {sboCompany.Company.GetLastErrorDescription()}";
        }

        public static void SetUserField(this UserFields userFields, string fieldName, object value)
        {
            try
            {

                // Names without the prefix get "U_" added, so both "Status" and "U_Status" address
                // the field U_Status.
                if (!fieldName.StartsWith("U_"))
                    fieldName = "U_" + fieldName;

                // A null value is skipped, and so is a value equal to the current one.
                // object.Equals on boxed values treats different types as unequal, so an int 5
                // against a stored double 5 is still written.
                if (value != null && !object.Equals(userFields.Fields.Item(fieldName).Value, value))
                    userFields.Fields.Item(fieldName).Value = value;
            }
            catch (Exception ex)
            {
                // Any failure, including an unknown field name, is rethrown with the field and
                // value in the message and the original as inner exception.
                var mensagem = $"Erro ao atribuir campo de usuário [{fieldName}] o valor [{value}] - Exception [{ex.Message}]";
                throw new Exception(mensagem, ex);
            }
        }

        public static object GetBusinessObject(this SboCompany sboCompany, BoObjectTypes obtType)
        {
            return sboCompany.Company.GetBusinessObject((BoObjectTypes)obtType.To<int>());
        }

        public static object GetBusinessService(this SboCompany sboCompany, ServiceTypes serviceType)
        {
            // The company service is fetched anew on every call before asking it for the business
            // service.
            return sboCompany.Company.GetCompanyService().GetBusinessService(serviceType);
        }

        public static void Roolback(this SboCompany sboCompany)
        {
            // Rolling back outside a transaction does nothing, so this can sit in a catch block
            // without checking state first.
            if (sboCompany.Company.InTransaction)
            {
                sboCompany.Company.EndTransaction(BoWfTransOpt.wf_RollBack);
            }
        }
        public static void StartTransaction(this SboCompany sboCompany)
        {
            // There is no nesting: a call while a transaction is open joins that transaction
            // instead of starting another one.
            if (sboCompany.Company.InTransaction)
            {
                return;
            }
            sboCompany.Company.StartTransaction();
        }
        public static void Disconect(this SboCompany sboCompany)
        {
            if (sboCompany.Company.Connected)
            {
                sboCompany.Company.Disconnect();
            }
        }

        public static void Commit(this SboCompany sboCompany)
        {
            // Committing outside a transaction is silently skipped.
            if (sboCompany.Company.InTransaction)
            {
                sboCompany.Company.EndTransaction(BoWfTransOpt.wf_Commit);
            }
        }

        public static void Authenticate(this SboCompany sboCompany, IConnectionControl conn, string user, string password)
        {

            // An unconnected company is first opened from the connection settings, because
            // authentication needs a live company.
            if (!sboCompany.Company.Connected)
            {
                OpenCompany(sboCompany, conn);
            }

            var authenticateResult = sboCompany.Company.AuthenticateUser(user, password);

            // Every result other than a matching username and password, such as a wrong password
            // or a locked user, raises SyteVelsException.
            if (authenticateResult != AuthenticateUserResultsEnum.aturUsernamePasswordMatch)
            {
                throw new SyteVelsException($"Usuário [{user}] do SAP não está autenticando, verifica o usuário ou a senha");
            }
        }
        public static object GetKey(this SboCompany sboCompany)
        {
            // The key of the object most recently added through this company, as the DI API
            // reports it.
            return sboCompany.Company.GetNewObjectKey();
        }
        public static bool InTransaction(this SboCompany sboCompany)
        {
            return sboCompany.Company.InTransaction;
        }
        public static object GetNewObjectType(this SboCompany sboCompany)
        {
            return sboCompany.Company.GetNewObjectType();
        }
        public static TT GetValue<TT>(this Recordset recorset, string fieldName)
        {
            try
            {
                // The "U_" prefix is always forced, so this reads only user-defined fields. A
                // system column name passed here would be looked up with the prefix and fail.
                if (!fieldName.StartsWith("U_"))
                    fieldName = "U_" + fieldName;

                // Conversion goes through the To<TT> extension, and any error is rewrapped with
                // the field name.
                return recorset.Fields.Item(fieldName).Value.To<TT>();
            }
            catch (Exception ex)
            {
                var mensagem = $"Erro ao pegar o valor do campo de usuário [{fieldName}] - Exception [{ex.Message}]";
                throw new Exception(mensagem, ex);
            }
        }

        public static UserTablesMD GetUserTableMd(this Company company)
        {

            // The "as" cast yields null instead of throwing if the object returned is not the
            // expected metadata type.
            var canCeled = company.GetBusinessObject(BoObjectTypes.oUserTables) as UserTablesMD;

            return canCeled;

        }

        public static UserFieldsMD GetUserFieldMd(this Company company)
        {

            var canCeled = company.GetBusinessObject(BoObjectTypes.oUserFields) as UserFieldsMD;

            return canCeled;

        }

        /// <summary>
        /// Retorna o primeir campo do primeiro registro da query
        /// </summary>
        /// <typeparam name="TT"></typeparam>
        /// <param name="sboCompany"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static TT SqlExecuteScalar<TT>(this Company sboCompany, string query)
        {
            // Returns the first column of the first row, or default(TT) when there are no rows.
            // For example, that is 0 for int and null for string.
            var iRs = sboCompany.GetBusinessObject(BoObjectTypes.BoRecordset) as Recordset;
            try
            {
                iRs.DoQuery(query);
                // Convert.ChangeType needs an IConvertible value, and a value that cannot convert
                // to TT throws here.
                return iRs.EoF ? default(TT) : (TT)Convert.ChangeType(iRs.Fields.Item(0).Value, typeof(TT));
            }
            finally
            {
                // The recordset is released in finally, so the COM object is freed even when the
                // query throws.
                if (iRs != null)
                    Marshal.ReleaseComObject(iRs);
            }
        }

        public static void SqlExecute(this Company sboCompany, string query)
        {
            var iRs = sboCompany.GetBusinessObject(BoObjectTypes.BoRecordset) as Recordset;
            try
            {
                iRs.DoQuery(query);
            }
            finally
            {
                // ReleaseCom is null-checked, so it also handles a failed cast.
                iRs.ReleaseCom();
            }
        }

        public static void ReleaseCom(this object comObject)
        {
            // Marshal.ReleaseComObject throws ArgumentException for an object that is not a COM
            // object, so this is only for COM references.
            if (comObject != null)
                Marshal.ReleaseComObject(comObject);
        }
    }
}
