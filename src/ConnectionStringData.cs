/*
 * Builds SQL Server connection strings in either an SQLNCLI11 provider form or a SqlClient form,
 * and tests a string by opening it. Callers pass a provider name with a server and database, or
 * only the provider. In that second case the server and database come from the current HTTP
 * request's dbServer and dbName headers. Both builders take the password from GetPassword based on
 * the server name, and set the same user, MARS and application name. Only the overload with
 * explicit arguments turns on TrustServerCertificate.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;

namespace SharedKernel.Global_Net
{
    public static class ConnectionStringData
    {
        public static string dbServer
        {
            get
            {
                // Reads the header from the request of the current HttpContext, which must exist.
                // Get returns null for a missing header, and the builders turn that into an empty
                // server.
                return HttpContext.Current.Request.Headers.Get("dbServer");
            }
        }
        public static string dbName
        {
            get
            {
                return HttpContext.Current.Request.Headers.Get("dbName");
            }
        }
        public static string GetPassword(string serverName)
        {
            // Null becomes empty so that ToLower below cannot throw. An empty name then gets the
            // first password.
            serverName = string.IsNullOrEmpty(serverName) ? string.Empty : serverName;
            var password = "<db-password>";
            var ocwPassword = "<azure-db-password>";
            // The substring test is case-insensitive: "MyDb.Database.Windows.Net" lowercases to a
            // match and gets the second password, and any other name gets the first.
            return serverName.ToLower().Contains("database.windows.net") ? ocwPassword : password;
        }

        public static string GetConnectionString(string connectionProvider, string serverName, string databaseName)
        {
            try
            {
                // ToUpper makes "sqlncli11" also pick the provider form. A null provider gives
                // null, which never equals the literal, so it falls to the SqlClient form.
                return connectionProvider?.ToUpper() == "SQLNCLI11" ? BuildProviderConnectionString(serverName, databaseName, true)
                    : BuildSqlConnectionString(serverName, databaseName, true);
            }
            catch
            {
                throw;
            }
        }

        public static string GetConnectionString(string connectionProvider)
        {
            try
            {
                // Makes the same choice as above, but with the header values and without
                // TrustServerCertificate.
                return connectionProvider?.ToUpper() == "SQLNCLI11" ? BuildProviderConnectionString(dbServer, dbName, false)
                    : BuildSqlConnectionString(dbServer, dbName, false);
            }
            catch
            {
                throw;
            }
        }

        private static string BuildProviderConnectionString(string serverName, string databaseName, bool trustServerCertificate)
        {
            // A generic builder accepts arbitrary keys such as Provider, which
            // SqlConnectionStringBuilder would reject.
            var builder = new DbConnectionStringBuilder();
            builder["Provider"] = "SQLNCLI11";
            builder["Server"] = serverName ?? string.Empty;
            builder["Database"] = databaseName ?? string.Empty;
            builder["Uid"] = "sst";
            // GetPassword receives the raw server name, including null, and handles that case
            // itself.
            builder["Pwd"] = GetPassword(serverName);
            builder["MultipleActiveResultSets"] = "True";
            builder["App"] = "EntityFramework";
            if (trustServerCertificate)
            {
                builder["TrustServerCertificate"] = "True";
            }
            return builder.ConnectionString;
        }

        private static string BuildSqlConnectionString(string serverName, string databaseName, bool trustServerCertificate)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName ?? string.Empty,
                InitialCatalog = databaseName ?? string.Empty,
                PersistSecurityInfo = true,
                ConnectTimeout = 50,
                UserID = "sst",
                Password = GetPassword(serverName),
                MultipleActiveResultSets = true,
                ApplicationName = "EntityFramework"
            };
            if (trustServerCertificate)
            {
                builder.TrustServerCertificate = true;
            }
            return builder.ConnectionString;
        }
        public static void CheckConnectionStringValid(string BranchConnectionString)
        {
            try
            {
                using (SqlConnection sqlRegConn = new SqlConnection(BranchConnectionString))
                {
                    // Opening the connection is the test, and the using block disposes it right
                    // after.
                    sqlRegConn.Open();
                    sqlRegConn.Close();
                }

            }
            catch (Exception)
            {
                // Any failure, including a malformed string rejected by the constructor, is
                // replaced by an exception whose message is the key MsgInvalidConnectionString.
                throw new Exception("MsgInvalidConnectionString");
            }
        }

    }
}
