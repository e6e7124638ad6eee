/*
 * Reads a legacy SQL Server connection string from an ini file or the current user's registry,
 * splits it into server, database and credential parts, and rebuilds it with
 * SqlConnectionStringBuilder. GetOldConnectionString and ConvertFromOldConnectionString both start
 * from GetOldConnectionStringFromSettings, which takes its registry key name from
 * GetAppNameForRegistryOperation. The parsed parts then go through the first
 * CreateConnectionString overload. The second overload wraps the same settings in an Entity
 * Framework connection string. No state is shared between calls, and missing or malformed settings
 * end in an ApplicationException.
 */
using System;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Briberen.Foxpro
{
    public class FoxproCompatiblity
    {
        /// <summary>
        /// Uses the text after a command-line argument starting with "/appname:" as the registry
        /// key name, otherwise a fixed default; the first such argument wins.
        /// </summary>
        private static string GetAppNameForRegistryOperation()
        {
            string[] arg = Environment.GetCommandLineArgs();
            var appName = "Szamlamester";
            var parameter = arg.FirstOrDefault(p => p.StartsWith("/appname:"));
            if (!string.IsNullOrEmpty(parameter))
            {
                // 9 is the length of "/appname:", so "/appname:Foo" gives "Foo" and a bare
                // "/appname:" gives an empty name.
                appName = parameter.Substring(9);
            }
            return appName;
        }
        /// <summary>
        /// Returns the connection string rebuilt by the builder, not the raw stored text.
        /// </summary>
        public static string GetOldConnectionString()
        {
            return ConvertFromOldConnectionString().ConnectionString;            
        }
        public static ConnectionInfo ConvertFromOldConnectionString()
        {
            // User and Password start empty so the builder gets empty strings, not null, when no
            // uid or pwd part exists.
            var ci = new ConnectionInfo {Password = "", User = ""};

            var oldConnectionString = GetOldConnectionStringFromSettings();
            // Example: " Server=srv; Database=db; Uid=u; Pwd=p" splits into four parts with
            // leading spaces removed, passes the three-part minimum and gives server srv, database
            // db, user u and password p.
            var arr = oldConnectionString.Split(';').Select(x => x.TrimStart()).ToArray();
            if (arr.Length < 3)
                throw new ApplicationException("A kapcsolódási érték kisebb mint:" + oldConnectionString);            
            var server = arr.FirstOrDefault(x => x.ToLower().Contains("server="));
            if (server == null)
                throw new ApplicationException("A kapcsolódási érték nincs: SERVER:" + oldConnectionString);            
            // Substring(7) assumes the part starts with "server=" once its leading spaces are
            // trimmed, so any other prefix shifts the value.
            ci.Server = server.Substring(7);
            var database = arr.FirstOrDefault(x => x.ToLower().Contains("database"));
            if (database == null)
                throw new ApplicationException("A kapcsolódási érték nincs: DATABASE:" + oldConnectionString);            
            // 9 is the length of "database="; the first part containing "database" in any letter
            // case is used.
            ci.Database = database.Substring(9);
            if (arr.FirstOrDefault(x => x.ToLower().Contains("trusted_connection")) != null)
                ci.TrustedConnection = true;
            
            // Substring(4) skips "uid=", as it skips "pwd=" for the password below.
            var userId = arr.FirstOrDefault(x => x.ToLower().Contains("uid"));
            if (userId != null)
            ci.User = userId.Substring(4);
            var pass = arr.FirstOrDefault(x => x.ToLower().Contains("pwd"));
            if (pass != null)
            ci.Password = pass.Substring(4);
            ci.ConnectionString = CreateConnectionString(ci.Server, ci.Database, ci.TrustedConnection, ci.User, ci.Password);
            return ci;
        }
        /// <summary>
        /// The ini line wins over the per-application registry key, but each later registry key
        /// (Filter, then MLapmester, then GrafVir) overrides both when it holds a value, so the
        /// last one found decides.
        /// </summary>
        public static string GetOldConnectionStringFromSettings()
        {            
           
            object connStr = null;
            var appName = GetAppNameForRegistryOperation();
            // The ini file is looked up in the current working directory, so the result depends on
            // where the process was started.
            var fileName = Directory.GetCurrentDirectory() + "\\szamlamester.ini";
            if (File.Exists(fileName))
            {
                var content = File.ReadAllLines(fileName);
                if (content.Length > 1)
                {
                    // Only the second line of the file is searched, and only the first
                    // "connectionstring" on it, matched case-sensitively.
                    var line = content[1];
                    var index = line.IndexOf("connectionstring");
                    // 17 skips the 16 letters of "connectionstring" plus one separator, so
                    // connectionstring="X" yields X once quotes and line breaks are removed.
                    if(index>=0)
                        connStr = line.Substring(index+17).Replace("\"","").Replace("\n", "").Replace("\r", "");
                }
            }
            // The per-application key is read only when the ini gave nothing; connStr is an object
            // because Registry.GetValue returns object.
            if (connStr == null)
                connStr = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Briberen\" + appName, "ConnectString", "");
            var val = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Briberen\Filter", "ConnectString", "");
            // Registry.GetValue returns null when the key does not exist and the "" default when
            // the key exists without the value; neither replaces the earlier result.
            if (!string.IsNullOrEmpty(val as string))
            {
                connStr = val;
            }
            val = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Briberen\MLapmester", "ConnectString", "");
            if (!string.IsNullOrEmpty(val as string))
            {
                connStr = val;
            }
            val = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Briberen\GrafVir", "ConnectString", "");
            if (!string.IsNullOrEmpty(val as string))
            {
                connStr = val;
            }         
            // A key that exists without the value leaves an empty string here, which passes this
            // check and fails the three-part check if it is then parsed by
            // ConvertFromOldConnectionString.
            if (connStr == null)
                throw new ApplicationException("Nincs kapcsolódási információ");
            return connStr.ToString();
        }
        /// <summary>
        /// Builds a plain SqlClient connection string with multiple active result sets enabled;
        /// trustedConnection turns on Windows authentication alongside whatever user and password
        /// are set.
        /// </summary>
        public static string CreateConnectionString(string dataSource, string initialCatalog, bool trustedConnection, string username, string password)
        {
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = dataSource;
            builder.InitialCatalog = initialCatalog;
            builder.MultipleActiveResultSets = true;
            builder.IntegratedSecurity = trustedConnection;
            builder.UserID = username;
            builder.Password = password;
            builder.ApplicationName = "NAVOnlineSzamla";
            return builder.ConnectionString;
        }
        /// <summary>
        /// Builds the same SqlClient settings under a different application name and embeds them as
        /// the provider connection string of an EntityClient connection string that carries the
        /// given metadata.
        /// </summary>
        public static string CreateConnectionString(string metaData, string dataSource, string initialCatalog, bool trustedConnection, string username, string password)
        {
            var sqlBuilder = new SqlConnectionStringBuilder();
            sqlBuilder.DataSource = dataSource;
            sqlBuilder.InitialCatalog = initialCatalog;
            sqlBuilder.MultipleActiveResultSets = true;
            sqlBuilder.IntegratedSecurity = trustedConnection;
            sqlBuilder.UserID = username;
            sqlBuilder.Password = password;
            sqlBuilder.ApplicationName = "EntityFramework";
            var builder = new EntityConnectionStringBuilder();
            builder.Metadata = metaData;
            builder.Provider = "System.Data.SqlClient";
            builder.ProviderConnectionString = sqlBuilder.ConnectionString;            
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// Carries the parsed parts of the stored string together with the rebuilt ConnectionString.
    /// </summary>
    public class ConnectionInfo
    {
        public string Server;
        public string Database;
        public bool TrustedConnection;
        public string User;
        public string Password;
        public string ConnectionString;
        public string Info;
    }
}
