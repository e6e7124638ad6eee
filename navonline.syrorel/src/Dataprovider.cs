/*
 * Reads and updates invoice headers (bizfej) and their items (biztet) with Dapper; each method
 * opens its own SqlConnection from GetOldConnectionString and disposes it when its using block
 * ends. GetBizfej and GetBizTet supply the rows NavSyrorelManager builds an outgoing invoice from.
 * The Set methods write single columns back, keyed on bizfej.code. The navresponse column holds
 * the shared processing status: SetStatus writes it, and GetList and
 * GetAllInvoiceWithMissingStatus filter on it, treating "DONE" (and, in the latter, "ABORTED") as
 * finished.
 */
using Dapper;
using MSSC = Briberen;
using navonline.syrorel.data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace navonline.syrorel
{
    public class Dataprovider
    {
        /// <summary>
        /// Gets all exported bizfej items. Don't include items issued before 2018
        /// </summary>
        /// <param name="showOkItems">If true it will show all items otherwise only unprocessed items</param>
        /// <returns>Bizfej items</returns>
        public static List<BizFej> GetList(bool showOkItems)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                string extracond = "";
                if (!showOkItems)
                {
                    // The explicit "is null" keeps rows that were never given a status, because in
                    // SQL a comparison with NULL is never true and such rows would otherwise drop
                    // out.
                    extracond = " and (navresponse!='DONE' or navresponse is null)";
                }
                // A freshly created connection is always Closed, so Open always runs here; the
                // same guard recurs in every method.
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                // Keeps only rows with tonav=1, kelt strictly after 2018-01-01 and biztip KISZLA
                // or KISZ2SZLA. The inner join adds vatstatus and drops headers with no matching
                // partner. Sorting happens in memory: newest kelt first, with equal dates ordered
                // by bizszam descending.
                var result =
                    conn.Query<BizFej>("select b.*,p.vatstatus from bizfej b join partner p on p.code=b.partner where tonav=1 and kelt>'2018-01-01' and (biztip='KISZLA' or biztip='KISZ2SZLA')" + extracond)
                    .OrderByDescending(p=>p.kelt)
                    .ThenByDescending(p=>p.bizszam)
                    .ToList();
                return result;
            }
        }

        public static void SetTransactionId(int bizfejid, string tran)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                // Values travel as Dapper parameters from the anonymous object, and the affected
                // row count is not checked, so an unknown code updates nothing without any error.
                conn.Execute("update bizfej set navtranid=@tran where code=@bizfejid", new { tran = tran, bizfejid = bizfejid});
            }
        }

        public static void SetAdoszam(int bizfejid,string ujadoszam)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                conn.Execute("update bizfej set adoszam=@ujadoszam where code=@bizfejid", new { ujadoszam = ujadoszam, bizfejid = bizfejid });
            }
        }

        public static void SetArfolyam(int bizfejid, decimal arfolyam)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                conn.Execute("update bizfej set devarfolyam=@arfolyam where code=@bizfejid", new { arfolyam = arfolyam, bizfejid = bizfejid });
            }
        }

        public static void SetStatus(int bizfejid,string resp)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                conn.Execute("update bizfej set navresponse=@resp where code=@bizfejid", new { bizfejid = bizfejid, resp = resp });
            }
        }

        public static BizFej GetBizfej(int bizfejid)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                // Returns null when no header has this code or when its partner row is missing,
                // since the inner join removes the header.
                return conn.Query<BizFej>("select b.*,p.vatstatus from bizfej b join partner p on p.code=b.partner where b.code=@par1", new {par1 = bizfejid })
                    .FirstOrDefault(p=>p.code==bizfejid);
            }
        }

        public static List<BizTet> GetBizTet(int bizfejid)
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                // Returns an empty list when the header has no items.
                var result = conn.Query<BizTet>("select * from biztet where bizfej=@bizfejid",new {bizfejid=bizfejid}).ToList();
                return result;
            }
        }

        public static List<BizFej> GetAllInvoiceWithMissingStatus()
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                // The SQL already restricts tonav and navtranid; the in-memory Where also drops
                // DONE and ABORTED. A null navresponse passes both inequality checks, so headers
                // sent but not yet queried are included.
                var rows = conn.Query<BizFej>("select * from bizfej where tonav=1 and navtranid is not null");
                return rows.Where(p => p.tonav && p.navtranid != null && p.navresponse!="DONE" && p.navresponse!="ABORTED").ToList();
            }
        }

        public static List<BizFej> GetLast10()
        {
            using (var conn = new SqlConnection(MSSC.Foxpro.FoxproCompatiblity.GetOldConnectionString()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                // Ordering by column 1 sorts on the first column of bizfej. Unlike GetList, there
                // is no tonav or date filter.
                var result =
                    conn.Query<BizFej>("select top 10 * from bizfej where biztip='KISZLA' or biztip='KISZ2SZLA' order by 1 desc")
                    .ToList();
                return result;
            }
        }
    }
}
