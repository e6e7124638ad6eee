/*
 * Sends invoice headers to a remote service through NavMainManager and stores the replies in
 * bizfej. SendInvoice validates the header, builds a navSzamla in Create from settings, the
 * header, any referenced original header and the items, sends it, then records the transaction id
 * and an empty status. QueryInvoiceState and QueryAllInvoiceState fetch statuses by transaction id
 * and write them into navresponse, which GetAllInvoiceWithMissingStatus reads on the next run.
 * GetManager re-reads the credentials and the URL from settings on every call and can change the
 * static HttpUtil.api before the manager is built.
 */
using navonline.core.NAVClasses;
using navonline.Managers;
using navonline.DTO;
using navonline.core;
using navonline.core.Http;
using System;

namespace navonline.syrorel.Managers
{
    public class NavSyrorelManager
    {
        /// <summary>
        /// These static fields are shared by all callers and are overwritten by each GetManager
        /// call.
        /// </summary>
        static string userid;
        static string password;
        static string xmlkey;
        static string xmlexchangekey;
        static string taxnumber;

        public static SendInvoiceResult SendInvoice(int bizfejid)
        {
            var actbizfej = Dataprovider.GetBizfej(bizfejid);
            // Throws only when the tax number is non-blank, fails Utils.isvatnumberok and
            // vatstatus is 0. A blank tax number or a non-zero vatstatus skips the check.
            if (actbizfej != null && !string.IsNullOrEmpty(actbizfej.adoszam) && actbizfej.adoszam.Trim().Length>0 && !Utils.isvatnumberok(actbizfej.adoszam) && actbizfej.vatstatus==0)
            {
                throw new ApplicationException("Az adószám formátuma nem megfelelő, a beküldés nem lesz sikeres, kérem javítsa az adószám csere gomb segítségével");
            }
            // Settings lookup ignores case, so this reads the same DEVIZANEM setting that Create
            // uses. When a currency is set, an exchange rate below 1 (for example 0.5) throws
            // before sending.
            string szamlapenznem = SettingsDataprovider.Get("devizanem");
            if (actbizfej != null && !string.IsNullOrEmpty(szamlapenznem) && actbizfej.devarfolyam<1)
            {
                throw new ApplicationException("A deviza váltási egység nincs megadva vagy kisebb mint 1");
            }
            // Sends only when there is no transaction id yet or the last status is ABORTED.
            // Otherwise, or when the header is not found, the method returns null, so callers must
            // treat null as "nothing sent".
            if (actbizfej != null && (actbizfej.navtranid==null || string.IsNullOrEmpty(actbizfej.navtranid.Trim()) || actbizfej.navresponse=="ABORTED"))  // Ha ott van a tranzakciós azonosító akkor már el lett küldve megpróbálni újrazni feleslegesúegyszerű invalid operation lesz az első üzenet ha visszajön egyáltalán (ab null és nem csak üres string)
            {
                var szla = Create(bizfejid);
                var manager = GetManager();
                var result = manager.SendInvoice(szla);
                // On success the transaction id is stored and navresponse is reset to "", so the
                // status queries pick the header up. On error nothing is written and the result
                // carries the error.
                if (!result.ErrorResponse.IsAnyError)
                {
                    Dataprovider.SetTransactionId(bizfejid, result.TransactionID);
                    Dataprovider.SetStatus(bizfejid, "");
                }
                return result;
            }
            return null;
        }

        public static ExchangeTokenResult GetExchangetoken()
        {
            var manager = GetManager();
            return manager.GetExchangetoken();
        }

        public static InvoiceStatus QueryInvoiceState(string transid,int bizfejid)
        {
            var manager = GetManager();
            var state = manager.GetInvoicestatus(transid.Trim());
            // A null or empty status leaves navresponse unchanged.
            if (state != null && !string.IsNullOrEmpty(state.invoiceStatus))
            {
                Dataprovider.SetStatus(bizfejid, state.invoiceStatus);
            }
            return state;
        }

        public static GeneralErrorResponse QueryAllInvoiceState()
        {
            var manager = GetManager();
            var list = Dataprovider.GetAllInvoiceWithMissingStatus();
            foreach (var item in list)
            {
                var state = manager.GetInvoicestatus(item.navtranid);
                // Stops at the first error and returns it. Headers handled earlier keep their new
                // status and later ones are not queried. When every query succeeds or the list is
                // empty, the method returns null.
                if (state.ErrorResponse.IsAnyError)
                {
                    return state.ErrorResponse;
                }
                if (!string.IsNullOrEmpty(state.invoiceStatus))
                {
                    Dataprovider.SetStatus(item.code, state.invoiceStatus);
                }
            }
            return null;
        }

        public static string QueryInvoiceData(string szamlaszam)
        {
            var manager = GetManager();
            return manager.GetInvoiceData(szamlaszam);
        }
        public static QueryTaxpayerResponse QueryTaxPayer(string adoszam)
        {
            var manager = GetManager();
            return manager.QueryTaxpayer(adoszam);
        }

        private static NavMainManager GetManager()
        {
            userid = SettingsDataprovider.Get("NAV_TECHUSER");
            password = SettingsDataprovider.Get("NAV_TECHUSERPASS");
            xmlkey = SettingsDataprovider.Get("NAV_XMLKEY");
            xmlexchangekey = SettingsDataprovider.Get("NAV_EXCHANGEKEY");
            taxnumber = SettingsDataprovider.Get("CEGADO");
            var url = SettingsDataprovider.Get("NAV_URL").Trim();
            // A blank NAV_URL leaves HttpUtil.api at whatever value it already had.
            if (!string.IsNullOrEmpty(url))
            {
                HttpUtil.api = url;
            }
            return new NavMainManager(userid,password,xmlkey,xmlexchangekey,taxnumber);
        }

        private static navSzamla Create(int bizfejid)
        {
            var szla = new navSzamla();
            szla.Elado.Nev = SettingsDataprovider.Get("CEGNEV");
            szla.Elado.Bankszamlaszam = SettingsDataprovider.Get("CEGBANK");
            szla.Elado.Adoszam = SettingsDataprovider.Get("CEGADO");
            szla.Elado.Utca = SettingsDataprovider.Get("CEGUTCA");
            szla.Elado.Varos = SettingsDataprovider.Get("CEGVAROS");
            szla.Elado.Iranyitoszam = SettingsDataprovider.Get("CEGIRSZ").Trim();

            // The header must exist and have kelt and teljdatum set, because the dereference and
            // .Value calls below throw otherwise.
            var actbizfej = Dataprovider.GetBizfej(bizfejid);
            szla.Vevo.Nev = actbizfej.partnernev;
            szla.Vevo.Adoszam = actbizfej.adoszam;
            szla.Vevo.Varos = actbizfej.varos;
            szla.Vevo.Utca = actbizfej.utca;
            szla.Vevo.Iranyitoszam = actbizfej.irsz.Trim();
            szla.Vevo.CustomerVatStatus = (CustomerVatStatusEnum) actbizfej.vatstatus;
            szla.Kelt = actbizfej.kelt.Value;
            szla.Teljesites = actbizfej.teljdatum.Value;
            // A value above 0 in sprev marks the invoice as a reversal, as modprevbiz below marks a
            // modification.
            szla.Storno = actbizfej.sprev.HasValue && actbizfej.sprev.Value > 0;
            szla.NullasAfaIndoklas = actbizfej.nullasafa;
            szla.Devizanem = SettingsDataprovider.Get("DEVIZANEM").Trim();
            szla.Arfolyam = actbizfej.devarfolyam;
            // With no currency configured, the invoice goes out as HUF at rate 1 and the stored
            // devarfolyam is ignored.
            if (string.IsNullOrEmpty(szla.Devizanem))
            {
                szla.Devizanem = "HUF";
                szla.Arfolyam = 1;
            }

            // Any sprev value triggers the lookup, including 0. If modprevbiz is also set, the
            // block below overwrites EredetiKelt and EredetiSzamlaszam.
            if (actbizfej.sprev.HasValue)
            {
                var act = Dataprovider.GetBizfej(actbizfej.sprev.Value);
                if (act != null && act.kelt.HasValue)
                {
                    szla.EredetiKelt = act.kelt.Value;
                    szla.EredetiSzamlaszam = act.bizszam;
                }
            }
            szla.Modosito = actbizfej.modprevbiz.HasValue && actbizfej.modprevbiz.Value>0;
            if (actbizfej.modprevbiz.HasValue && actbizfej.modprevbiz.Value > 0)
            {
                var actmod = Dataprovider.GetBizfej(actbizfej.modprevbiz.Value);
                if (actmod != null && actmod.kelt.HasValue)
                {
                    szla.EredetiKelt = actmod.kelt.Value;
                    szla.EredetiSzamlaszam = actmod.bizszam;
                }
                // EredetiTetelSzam is the item count of the modified invoice.
                szla.EredetiTetelSzam = Dataprovider.GetBizTet(actbizfej.modprevbiz.Value).Count;
            }
            var tetelek = Dataprovider.GetBizTet(bizfejid);
            szla.Szamlaszam = actbizfej.bizszam;
            foreach (var item in tetelek)
            {
                var tetel = new navTetel();
                tetel.Cikknev = item.megnevezes.Trim();
                if (item.mennyiseg.HasValue)
                {
                    tetel.Mennyiseg = item.mennyiseg.Value;
                }
                else
                {
                    tetel.Mennyiseg = 0;
                }
                tetel.MEgyseg = item.megyseg;
                // Rounds to 2 decimals with halves away from zero, so 12.345 becomes 12.35. A zero
                // eladar falls back to egysegar.
                tetel.Egysegar = Math.Round(item.eladar, 2, MidpointRounding.AwayFromZero);
                if (tetel.Egysegar == 0 && item.egysegar.HasValue)
                {
                    tetel.Egysegar = Math.Round(item.egysegar.Value, 2, MidpointRounding.AwayFromZero);
                }
                if (item.afa.HasValue)
                {
                    // The cast truncates: 27.0 becomes 27 and 5.5 would become 5.
                    tetel.Afa = (int)item.afa.Value;
                }
                else
                {
                    tetel.Afa = 0;
                }
                // A blank or whitespace code becomes "" and any other value is trimmed.
                tetel.atorlokod = string.IsNullOrWhiteSpace(item.atorlokod) ? "" : item.atorlokod.Trim();
                szla.Tetelek.Add(tetel);
            }
            return szla;
        }
    }
}
