/*
 * Runs NavMainManager against the service of the shared stubs fixture. The tests cover token
 * exchange with a right and a wrong password, sending storno, modifying and zero-VAT invoices and
 * reading their status, an aborted invoice with its validation message, looking up an invoice's
 * transaction by number, and taxpayer lookup. Each test builds its manager and invoice with the
 * helpers, so every call goes to the URL set in the constructor and every invoice gets a fresh
 * number.
 */
using System;
using navonline.core.Http;
using navonline.DTO;
using navonline.Managers;
using Xunit;

namespace navonline.tests
{
    /// <summary>
    /// xUnit supplies the Stubs instance of the collection named stubs, so every class in that
    /// collection shares one set of running stubs.
    /// </summary>
    [Collection("stubs")]
    public class NavMainManagerTests
    {
        private readonly Stubs stubs;

        public NavMainManagerTests(Stubs stubs)
        {
            this.stubs = stubs;
            // The API address is a static field, so setting it here redirects every manager built
            // afterwards, not only the ones of this instance.
            HttpUtil.api = stubs.NavUrl;
        }

        private NavMainManager Manager(string password = null)
        {
            var u = stubs.TechUser;
            // The five TechUser entries are passed in order, and only the second is replaced when
            // a password is given. The fifth is also used as the seller tax number in Szamla.
            return new NavMainManager(u[0], password ?? u[1], u[2], u[3], u[4]);
        }

        private navSzamla Szamla(params navTetel[] tetelek)
        {
            var szamla = new navSzamla
            {
                Szamlaszam = "T-" + Guid.NewGuid().ToString("N").Substring(0, 10),
                Kelt = new DateTime(2026, 12, 1),
                Teljesites = new DateTime(2026, 11, 30),
                Devizanem = "EUR",
                Arfolyam = 390.5m
            };
            szamla.Elado.Nev = "Minta Kereskedő Kft.";
            szamla.Elado.Adoszam = stubs.TechUser[4];
            szamla.Elado.Iranyitoszam = "1011";
            szamla.Elado.Varos = "Budapest";
            szamla.Elado.Utca = "Fő utca 1.";
            szamla.Vevo.Nev = "Vevő Szolgáltató Bt.";
            szamla.Vevo.Adoszam = "87654321-2-06";
            szamla.Vevo.Iranyitoszam = "6720";
            szamla.Vevo.Varos = "Szeged";
            szamla.Vevo.Utca = "Kárász utca 5.";
            // With no items given, the invoice gets one line at rate 27.
            szamla.Tetelek.AddRange(tetelek.Length > 0 ? tetelek : new[] { Tetel(27) });
            return szamla;
        }

        private static navTetel Tetel(int afa, decimal mennyiseg = 3, string atorlokod = "")
        {
            // The defaults give quantity 3 at unit price 12.35 with an empty exemption code.
            return new navTetel { Cikknev = "Csavar", Mennyiseg = mennyiseg, MEgyseg = "db", Egysegar = 12.35m, Afa = afa, atorlokod = atorlokod };
        }

        [Fact]
        public void TokenExchangeDecryptsTheTokenAndAWrongPasswordIsRefused()
        {
            var token = Manager().GetExchangetoken();
            Assert.False(token.ErrorResponse.IsAnyError);
            // A valid exchange token is 32 uppercase hex characters.
            Assert.Matches("^[0-9A-F]{32}$", token.ExchToken);

            var refused = Manager("rossz").GetExchangetoken();
            Assert.True(refused.ErrorResponse.IsAnyError);
            Assert.Equal("INVALID_SECURITY_USER", refused.ErrorResponse.Result.errorCode);
            Assert.Null(refused.ExchToken);
        }

        [Theory]
        [InlineData("storno")]
        [InlineData("modify")]
        [InlineData("zerovat")]
        public void StornoModifyingAndZeroVatInvoicesAreAccepted(string kind)
        {
            var manager = Manager();
            // Storno and modify send one line with quantity -3. Zerovat sends a rate-27 line and a
            // rate-0 line of quantity 2 with code AAM. All three kinds carry the same zero-VAT
            // reason and original invoice references, and only the two flags set below tell them
            // apart.
            var szamla = kind == "zerovat" ? Szamla(Tetel(27), Tetel(0, 2, "AAM")) : Szamla(Tetel(27, -3));
            szamla.NullasAfaIndoklas = "Alanyi adómentes";
            szamla.Storno = kind == "storno";
            szamla.Modosito = kind == "modify";
            szamla.EredetiSzamlaszam = "T-EREDETI-1";
            szamla.EredetiTetelSzam = 2;

            var sent = manager.SendInvoice(szamla);
            Assert.False(sent.ErrorResponse.IsAnyError);
            var status = manager.GetInvoicestatus(sent.TransactionID);

            Assert.False(status.ErrorResponse.IsAnyError);
            Assert.Equal("DONE", status.invoiceStatus);
            Assert.Empty(status.BusinessValidationMessages);
            Assert.Empty(status.TechnicalValidationMessages);
        }

        [Fact]
        public void AnAbortedInvoiceBringsItsMessagesBack()
        {
            var manager = Manager();
            var szamla = Szamla();
            // Only the buyer tax number is blanked, so the single expected message is the
            // missing-customer-tax-number one.
            szamla.Vevo.Adoszam = "";

            var status = manager.GetInvoicestatus(manager.SendInvoice(szamla).TransactionID);

            Assert.Equal("ABORTED", status.invoiceStatus);
            Assert.True(status.IsAnyInvoiceError);
            var message = Assert.Single(status.BusinessValidationMessages);
            Assert.Equal("ERROR", message.validationResultCode);
            Assert.Equal("MISSING_CUSTOMER_TAX_NUMBER", message.validationErrorCode);
            Assert.False(string.IsNullOrEmpty(message.message));
        }

        [Fact]
        public void InvoiceDataGivesTheTransactionOfAnAcceptedInvoiceOnly()
        {
            var manager = Manager();
            var szamla = Szamla();
            var sent = manager.SendInvoice(szamla);

            Assert.Equal(sent.TransactionID, manager.GetInvoiceData(szamla.Szamlaszam));
            // An unknown invoice number gives an empty string, not null.
            Assert.Equal("", manager.GetInvoiceData("T-NINCS-ILYEN"));
        }

        [Fact]
        public void QueryTaxpayerFindsNameAndAddressByTheFirstEightDigits()
        {
            var manager = Manager();

            var found = manager.QueryTaxpayer("87654321-2-06");

            Assert.Equal("Vevő Szolgáltató Bt.", found.taxpayername);
            Assert.Equal("6720", found.postalcode);
            Assert.Equal("Szeged", found.city);
            Assert.Equal("Kárász utca 5.", found.utca);
            // An unknown number gives null rather than an empty result.
            Assert.Null(manager.QueryTaxpayer("99999999"));
        }
    }
}
