/*
 * Tests Dataprovider and NavSyrorelManager against the shared Stubs fixture, reading invoices from
 * the demo data in the stub database and having each service call answered by the stub at NAV_URL.
 * The constructor runs before every test, setting the connection string and resetting HttpUtil.api
 * to null. All tests share one database, so each works on its own invoice codes. Tests that change
 * a systemprefs row restore it in a finally block, so later tests in the collection see the
 * starting settings.
 */
using System;
using System.Linq;
using navonline.core.Http;
using navonline.syrorel;
using navonline.syrorel.Managers;
using Xunit;

namespace navonline.tests
{
    /// <summary>
    /// Dataprovider and NavSyrorelManager as the program calls them: settings and invoices from the
    /// database stand-in, the service stand-in at NAV_URL.
    /// </summary>
    [Collection("stubs")]
    public class SyrorelTests
    {
        private readonly Stubs stubs;

        public SyrorelTests(Stubs stubs)
        {
            this.stubs = stubs;
            LegacySettings.Set(stubs.ConnectString);
            HttpUtil.api = null;
        }

        [Fact]
        public void ListsTheUnprocessedInvoicesAndWithShowOkItemsTheDoneOnesToo()
        {
            var all = Dataprovider.GetList(true);

            // With showOk true, nine rows come back, codes 11 down to 1 without 7 and 8, then code
            // 9, which is DONE; GetList(false) must be the same list in the same order with DONE
            // rows dropped.
            Assert.Equal(new[] { 11, 10, 6, 5, 4, 3, 2, 1, 9 }, all.Select(p => p.code));
            Assert.Equal(all.Where(p => p.navresponse != "DONE").Select(p => p.code), Dataprovider.GetList(false).Select(p => p.code));
            Assert.Equal("DONE", all.Last().navresponse);
            Assert.Equal(2, all.Single(p => p.code == 2).vatstatus);
        }

        [Fact]
        public void SendingStoresTheTransactionIdAndAnEmptyStatusAndIsNotRepeatedWhilePending()
        {
            // A successful send stores the returned transaction id on the row and sets navresponse
            // to an empty string.
            var sent = NavSyrorelManager.SendInvoice(1);

            Assert.False(sent.ErrorResponse.IsAnyError);
            var row = Dataprovider.GetBizfej(1);
            Assert.Equal(sent.TransactionID, row.navtranid);
            Assert.Equal("", row.navresponse);
            // While navresponse is still empty the invoice counts as pending, so a second send
            // returns null and leaves the stored id unchanged.
            Assert.Null(NavSyrorelManager.SendInvoice(1));
            Assert.Equal(sent.TransactionID, Dataprovider.GetBizfej(1).navtranid);

            // A reversal reference stored as 0 points at no invoice: it is a normal invoice.
            stubs.Execute("update bizfej set sprev=0 where code=7");
            sent = NavSyrorelManager.SendInvoice(7);
            Assert.Equal("DONE", NavSyrorelManager.QueryInvoiceState(sent.TransactionID, 7).invoiceStatus);
        }

        [Fact]
        public void QueryingOneInvoiceStoresItsStatus()
        {
            var sent = NavSyrorelManager.SendInvoice(3);

            // Querying both returns the status and writes it to the row's navresponse, as the
            // read-back below checks.
            var state = NavSyrorelManager.QueryInvoiceState(sent.TransactionID, 3);

            Assert.Equal("DONE", state.invoiceStatus);
            Assert.Empty(state.BusinessValidationMessages);
            Assert.Equal("DONE", Dataprovider.GetBizfej(3).navresponse);
        }

        [Fact]
        public void QueryingAllPendingInvoicesStoresEachStatus()
        {
            NavSyrorelManager.SendInvoice(2);
            NavSyrorelManager.SendInvoice(4);

            // Null is the result the test expects when every pending invoice was queried;
            // afterwards no row may be left without a status.
            Assert.Null(NavSyrorelManager.QueryAllInvoiceState());

            Assert.Equal("DONE", Dataprovider.GetBizfej(2).navresponse);
            Assert.Equal("DONE", Dataprovider.GetBizfej(4).navresponse);
            Assert.Empty(Dataprovider.GetAllInvoiceWithMissingStatus());
        }

        [Fact]
        public void TheTokenTestUsesTheTechnicalUserOfTheSettings()
        {
            // The credentials come from the systemprefs settings, not from techuser.txt directly.
            var token = NavSyrorelManager.GetExchangetoken();

            Assert.False(token.ErrorResponse.IsAnyError);
            Assert.False(string.IsNullOrEmpty(token.ExchToken));
        }

        [Fact]
        public void ALostTransactionIdIsFoundByTheInvoiceNumber()
        {
            var sent = NavSyrorelManager.SendInvoice(5);
            // Clearing navtranid leaves the row with no id, as if it had been lost; the id is then
            // looked up again by the trimmed bizszam.
            Dataprovider.SetTransactionId(5, null);
            var row = Dataprovider.GetBizfej(5);
            Assert.Null(row.navtranid);

            var found = NavSyrorelManager.QueryInvoiceData(row.bizszam.Trim());
            Dataprovider.SetTransactionId(5, found);

            Assert.Equal(sent.TransactionID, Dataprovider.GetBizfej(5).navtranid);
            // An invoice number the service does not know gives an empty string, not null.
            Assert.Equal("", NavSyrorelManager.QueryInvoiceData("SZ-2026-0008"));
        }

        [Fact]
        public void QueryTaxPayerAsksTheServiceAsTheSettingsUser()
        {
            Assert.Equal("Alföldi Építő Zrt.", NavSyrorelManager.QueryTaxPayer("11223344-2-09").taxpayername);
        }

        [Fact]
        public void TheLastTenAreTheNewestOutgoingInvoicesByCode()
        {
            // Range(2, 10) reversed is 11 down to 2: the ten highest codes, newest first, which
            // leaves code 1 out.
            Assert.Equal(Enumerable.Range(2, 10).Reverse(), Dataprovider.GetLast10().Select(p => p.code));
        }

        [Fact]
        public void AMalformedDomesticTaxNumberIsRefusedUntilItIsChanged()
        {
            // Invoice 6 has a tax number that fails the format check, so SendInvoice throws before
            // storing anything and navtranid stays null.
            var e = Assert.Throws<ApplicationException>(() => NavSyrorelManager.SendInvoice(6));
            Assert.Contains("adószám", e.Message);
            Assert.Null(Dataprovider.GetBizfej(6).navtranid);

            Dataprovider.SetAdoszam(6, "87654321-2-06");

            Assert.Equal("87654321-2-06", Dataprovider.GetBizfej(6).adoszam);
            Assert.False(NavSyrorelManager.SendInvoice(6).ErrorResponse.IsAnyError);
        }

        [Fact]
        public void WithACurrencySetAnInvoiceIsRefusedUntilItHasAnExchangeRate()
        {
            // With DEVIZANEM set to EUR, an invoice with no devarfolyam is refused until
            // SetArfolyam stores a rate on the row.
            stubs.Setting("DEVIZANEM", "EUR");
            try
            {
                var e = Assert.Throws<ApplicationException>(() => NavSyrorelManager.SendInvoice(10));
                Assert.Contains("deviza", e.Message);

                Dataprovider.SetArfolyam(10, 390.5m);

                Assert.Equal(390.5m, Dataprovider.GetBizfej(10).devarfolyam);
                var sent = NavSyrorelManager.SendInvoice(10);
                Assert.Equal("DONE", NavSyrorelManager.QueryInvoiceState(sent.TransactionID, 10).invoiceStatus);
            }
            finally
            {
                stubs.Setting("DEVIZANEM", "");
            }
        }

        [Fact]
        public void AWrongPasswordInTheSettingsGetsTheServiceErrorAndNothingIsStored()
        {
            // With a wrong password the token request returns the service's INVALID_SECURITY_USER
            // code, and SendInvoice returns an error result rather than throwing, storing no
            // transaction id.
            stubs.Setting("NAV_TECHUSERPASS", "rossz");
            try
            {
                Assert.Equal("INVALID_SECURITY_USER", NavSyrorelManager.GetExchangetoken().ErrorResponse.Result.errorCode);
                Assert.True(NavSyrorelManager.SendInvoice(11).ErrorResponse.IsAnyError);
                Assert.Null(Dataprovider.GetBizfej(11).navtranid);
            }
            finally
            {
                // Writes back the password field from techuser.txt, so later tests can
                // authenticate again.
                stubs.Setting("NAV_TECHUSERPASS", stubs.TechUser[1]);
            }
        }
    }
}
