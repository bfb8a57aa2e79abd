/*
 * Checks the strings ConnectionStringData builds per provider, from request headers or from a
 * given server and database, and that the validity check accepts only a database a local stub
 * server has.
 */
using System;
using System.Diagnostics;
using System.Web;
using SharedKernel.Example;
using SharedKernel.Global_Net;
using Xunit;

namespace SharedKernel.Tests
{
    public class ConnectionStringDataTests
    {
        [Fact]
        public void RequestHeadersNameTheDatabase()
        {
            HttpContext.Current = new HttpContext(new HeaderRequest("db1", "Branch1"));
            // A lower-case provider name gives the Uid and Pwd form, and a null provider gives the
            // Data Source form without certificate trust.
            Assert.EndsWith("Server=db1;Database=Branch1;Uid=sst;Pwd=<db-password>;MultipleActiveResultSets=True;App=EntityFramework",
                ConnectionStringData.GetConnectionString("sqlncli11"));
            var sql = ConnectionStringData.GetConnectionString(null);
            Assert.StartsWith("Data Source=db1;Initial Catalog=Branch1;", sql);
            Assert.DoesNotContain("TrustServerCertificate", sql);
        }

        [Fact]
        public void GivenServerTrustsCertificateAndPicksAzurePassword()
        {
            // The mixed-case host still counts as an Azure server, giving the other password and
            // TrustServerCertificate=True.
            Assert.EndsWith("Pwd=<azure-db-password>;MultipleActiveResultSets=True;App=EntityFramework;TrustServerCertificate=True",
                ConnectionStringData.GetConnectionString("SQLNCLI11", "a.DATABASE.windows.net", "Branch1"));
            // Null server and database give empty values, and trust is still added.
            var sql = ConnectionStringData.GetConnectionString("System.Data.SqlClient", null, null);
            Assert.StartsWith("Data Source=;Initial Catalog=;", sql);
            Assert.Contains("Password=<db-password>;", sql);
            Assert.Contains("TrustServerCertificate=True;", sql);
        }

        [Fact]
        public void CheckOpensOnlyADatabaseTheServerHas()
        {
            var stub = AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/sqlserver.py";
            using (var server = Process.Start(new ProcessStartInfo("python3", stub + " 14331 Branch1") { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                // This waits for the stub's first output line so the connection below is not tried
                // before the server listens.
                server.StandardOutput.ReadLine();
                try
                {
                    ConnectionStringData.CheckConnectionStringValid(ConnectionStringData.GetConnectionString(null, "tcp:127.0.0.1,14331", "Branch1"));
                    // The stub holds only Branch1, so this check must throw a plain Exception with
                    // this message key.
                    var error = Assert.Throws<Exception>(() => ConnectionStringData.CheckConnectionStringValid(ConnectionStringData.GetConnectionString(null, "tcp:127.0.0.1,14331", "Branch2")));
                    Assert.Equal("MsgInvalidConnectionString", error.Message);
                }
                finally
                {
                    // The kill runs even on a failed assertion, freeing port 14331.
                    server.Kill();
                }
            }
        }
    }
}
