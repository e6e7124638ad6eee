/*
 * Starts two stub server processes for an xUnit collection fixture, one answering at NavUrl and
 * one serving a database built from schema.sql and demo.sql, then points LegacySettings and the
 * NAV_URL systemprefs row at them. Each stub listens on a port picked by FreePort and is started
 * by Start, which blocks until the process prints a line containing "listening". Execute, and
 * Setting through it, reaches the database via the connection string held in LegacySettings.
 * Dispose kills both processes.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using navonline.core;
using Xunit;

namespace navonline.tests
{
    /// <summary>
    /// Starts the stand-ins from stubs/ for the tests, as the README starts them.
    /// </summary>
    public class Stubs : IDisposable
    {
        /// <summary>
        /// Static, so it is set before the instance field initializer below builds a path from it.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Takes the first line of techuser.txt not starting with # and splits it on semicolons;
        /// field 1 is what the tests write back into NAV_TECHUSERPASS after changing it.
        /// </summary>
        public readonly string[] TechUser = File.ReadLines(Path.Combine(Root, "stubs", "NavApiStub", "techuser.txt")).First(l => !l.StartsWith("#")).Split(';');
        public readonly string NavUrl;
        public readonly string ConnectString;
        private readonly Process nav;
        private readonly Process sql;

        public Stubs()
        {
            new Utils();
            var port = FreePort();
            nav = Start("NavApiStub", $"{port} \"{Path.Combine(Root, "stubs", "NavApiStub", "techuser.txt")}\" \"{Path.Combine(Root, "stubs", "NavApiStub", "taxpayers.txt")}\"");
            NavUrl = "http://127.0.0.1:" + port;

            port = FreePort();
            // The file is named after the port, so port 50123 gives navonline-tests-50123.db in
            // the temp folder.
            var database = Path.Combine(Path.GetTempPath(), "navonline-tests-" + port + ".db");
            sql = Start("SqlServerStub", $"{port} \"{database}\" \"{Path.Combine(Root, "navonline.syrorel", "sql", "schema.sql")}\" \"{Path.Combine(Root, "stubs", "demo.sql")}\"");
            ConnectString = $"DRIVER=SQL Server;SERVER=127.0.0.1,{port};DATABASE=navonline;UID=sa;PWD=sa";
            LegacySettings.Set(ConnectString);
            // Points the program's NAV_URL setting at the first stub, so code under test sends its
            // requests there.
            Setting("NAV_URL", NavUrl);
        }

        /// <summary>
        /// Changes a systemprefs row, as the invoicing system's settings screen would.
        /// </summary>
        public void Setting(string code, string value)
        {
            Execute("update systemprefs set ertek=@value where code=@code", ("@value", value), ("@code", code));
        }

        /// <summary>
        /// Changes the database as the invoicing system would.
        /// </summary>
        public void Execute(string sql, params (string name, object value)[] parameters)
        {
            // Set before GetOldConnectionString reads it back on the next line, so the command
            // reaches this fixture's database whatever was set before.
            LegacySettings.Set(ConnectString);
            using (var conn = new SqlConnection(Briberen.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                conn.Open();
                var command = new SqlCommand(sql, conn);
                foreach (var p in parameters)
                {
                    // Parameters bind by name, so each name must match a placeholder in the SQL
                    // text, such as "@code".
                    command.Parameters.AddWithValue(p.name, p.value);
                }
                command.ExecuteNonQuery();
            }
        }

        public static Process Start(string stub, string arguments)
        {
            // The configuration is the parent folder of the test output folder: for
            // bin/Debug/net10.0 it is Debug, so the stub is looked for in
            // stubs/<stub>/bin/Debug/net10.0.
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            var dll = Path.Combine(Root, "stubs", stub, "bin", configuration, "net10.0", stub + ".dll");
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the stub writes its first line; if the stream ends first the line is
            // null, and either that or a line without "listening" throws with what was printed.
            var line = process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                throw new InvalidOperationException(stub + " did not start: " + line);
            }
            return process;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port; the listener is stopped before
            // returning so the stub can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries; if no ancestor holds navonline.sln, Parent becomes
            // null and dir.FullName throws.
            while (!File.Exists(Path.Combine(dir.FullName, "navonline.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        public void Dispose()
        {
            // Runs when xUnit disposes the fixture after the last test of the "stubs" collection.
            nav.Kill();
            sql.Kill();
        }
    }

    /// <summary>
    /// xUnit builds one Stubs for every class marked [Collection("stubs")] and does not run those
    /// classes in parallel with each other.
    /// </summary>
    [CollectionDefinition("stubs")]
    public class StubCollection : ICollectionFixture<Stubs>
    {
    }
}
