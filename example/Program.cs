/*
 * Builds a connection string for the provider given first, using the server and database named in
 * a fake web request's headers, prints it, then checks that it opens. Main sets
 * HttpContext.Current first, because GetConnectionString with only a provider reads those headers.
 */
using System;
using System.Web;
using System.Web.Hosting;
using SharedKernel.Global_Net;

namespace SharedKernel.Example
{
    // A request whose headers carry dbServer and dbName
    public class HeaderRequest : SimpleWorkerRequest
    {
        private readonly string[][] headers;

        public HeaderRequest(string dbServer, string dbName) : base("/", AppDomain.CurrentDomain.BaseDirectory, "", "", Console.Out)
        {
            // Each inner array is one name and value pair, the form GetUnknownRequestHeaders hands
            // to HttpContext.
            headers = new[] { new[] { "dbServer", dbServer }, new[] { "dbName", dbName } };
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return headers;
        }
    }

    public static class Program
    {
        // Arguments: provider dbServer dbName
        public static void Main(string[] args)
        {
            HttpContext.Current = new HttpContext(new HeaderRequest(args[1], args[2]));
            var connectionString = ConnectionStringData.GetConnectionString(args[0]);
            Console.WriteLine(connectionString);
            // This throws if the string does not open, so the success line then never prints.
            ConnectionStringData.CheckConnectionStringValid(connectionString);
            Console.WriteLine("The connection string is valid.");
        }
    }
}
