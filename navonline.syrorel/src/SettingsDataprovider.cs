/*
 * Looks up a named setting in systemprefs and returns its ertek value, or "" when no row matches.
 * Every call opens a connection and reads the whole table.
 */
using Dapper;
using navonline.syrorel.data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MSSC = Briberen;

namespace navonline.syrorel
{
    public class SettingsDataprovider
    {
        public static string Get(string settingsname)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                List<SystemPrefs> result =
                    conn.Query<SystemPrefs>("select * from systemprefs").ToList();
                // The stored code is lowercased and trimmed, but the argument is only lowercased,
                // so " devizanem" finds nothing. When codes repeat, the first row returned wins.
                var setting = result.FirstOrDefault(p => p.code.ToLower().Trim() == settingsname.ToLower());
                if (setting != null)
                {
                    return setting.ertek;
                }
                return "";
            }
        }
    }
}
