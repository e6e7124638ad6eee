/*
 * Builds, signs and posts Online Invoice API v3 requests for one technical user and turns the XML
 * replies into result objects. Every public method goes through Call, which wraps its content in
 * header, user and software blocks, signs it, posts it through HttpUtil and reads the reply with
 * namespaces removed. SendInvoice first gets a token from GetExchangetoken. It then has
 * CreateInvoiceData turn a navSzamla into InvoiceData XML, base64-encodes that and sends its hash
 * into the request signature. The credentials given to the constructor are the only state, and
 * every call reads them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using navonline.core;
using navonline.core.Extensions;
using navonline.core.Http;
using navonline.core.NAVClasses;
using navonline.DTO;
using Org.BouncyCastle.Crypto.Digests;

namespace navonline.Managers
{
    /// <summary>
    /// Calls the Online Invoice API v3 on behalf of one technical user.
    /// </summary>
    public class NavMainManager
    {
        /// <summary>
        /// The request wrapper and operations use api, the header, user and result blocks use
        /// common, the invoice body uses data, and tax number and address parts use bas.
        /// </summary>
        static readonly XNamespace api = "http://schemas.nav.gov.hu/OSA/3.0/api";
        static readonly XNamespace common = "http://schemas.nav.gov.hu/NTCA/1.0/common";
        static readonly XNamespace data = "http://schemas.nav.gov.hu/OSA/3.0/data";
        static readonly XNamespace bas = "http://schemas.nav.gov.hu/OSA/3.0/base";

        /// <summary>
        /// Kept for every Call: the password goes out only as its SHA-512 hash, signKey only inside
        /// the signature, taxNumber cut to 8 characters, and exchangeKey is used only to decrypt
        /// the token.
        /// </summary>
        private readonly string login;
        private readonly string password;
        private readonly string signKey;
        private readonly string exchangeKey;
        private readonly string taxNumber;

        public NavMainManager(string login, string password, string signKey, string exchangeKey, string taxNumber)
        {
            this.login = login;
            this.password = password;
            this.signKey = signKey;
            this.exchangeKey = exchangeKey;
            this.taxNumber = taxNumber;
        }

        /// <summary>
        /// Tokencsere: the token arrives AES-128 (ECB) encrypted with the exchange key.
        /// </summary>
        public ExchangeTokenResult GetExchangetoken()
        {
            // Call gives a null answer when the reply isn't XML, so the lookups below are
            // null-guarded.
            var answer = Call("TokenExchangeRequest", NAV_APIType.TokenExchange, out var error);
            var encoded = answer?.Element("encodedExchangeToken")?.Value;
            // Either a failed call or a reply without a token gives a null token together with the
            // error, and SendInvoice stops on that error.
            if (error.IsAnyError || string.IsNullOrEmpty(encoded))
            {
                return new ExchangeTokenResult(null, error);
            }
            using (var aes = Aes.Create())
            {
                // The key is the UTF-8 bytes of the exchange key, so its length sets the AES key
                // size: 16 ASCII characters give AES-128, and a length that AES doesn't accept
                // makes the setter throw. ECB needs no IV.
                aes.Key = Encoding.UTF8.GetBytes(exchangeKey);
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                // A reply that isn't valid base64, or that decrypts to bad padding, throws here
                // and is not caught in this method.
                var bytes = Convert.FromBase64String(encoded);
                var token = aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length);
                return new ExchangeTokenResult(Encoding.UTF8.GetString(token), error);
            }
        }

        /// <summary>
        /// Számla beküldése (manageInvoice) egy friss tokennel.
        /// </summary>
        public SendInvoiceResult SendInvoice(navSzamla szamla)
        {
            // A new token is fetched for every send, and that adds one more request before
            // manageInvoice.
            var token = GetExchangetoken();
            if (token.ErrorResponse.IsAnyError)
            {
                return new SendInvoiceResult { ErrorResponse = token.ErrorResponse };
            }
            // When both flags are set, STORNO wins over MODIFY.
            var operation = szamla.Storno ? "STORNO" : szamla.Modosito ? "MODIFY" : "CREATE";
            // Serialized without formatting, so the base64 text that is hashed is exactly the text
            // that is sent.
            var invoiceData = Utils.Base64Encode(CreateInvoiceData(szamla).ToString(SaveOptions.DisableFormatting));
            // The invoice hash is the SHA3-512 hex of the operation name followed directly by the
            // base64 data. Call appends it to the signature input.
            var answer = Call("ManageInvoiceRequest", NAV_APIType.ManageInvoice, out var error, new[] { Sha3(operation + invoiceData) },
                new XElement(api + "exchangeToken", token.ExchToken),
                new XElement(api + "invoiceOperations",
                    new XElement(api + "compressedContent", "false"),
                    new XElement(api + "invoiceOperation",
                        new XElement(api + "index", 1),
                        new XElement(api + "invoiceOperation", operation),
                        new XElement(api + "invoiceData", invoiceData))));
            // TransactionID stays null when the reply couldn't be parsed or has no transactionId.
            return new SendInvoiceResult { ErrorResponse = error, TransactionID = answer?.Element("transactionId")?.Value };
        }

        /// <summary>
        /// Beküldés feldolgozásának állapota (queryTransactionStatus).
        /// </summary>
        public InvoiceStatus GetInvoicestatus(string transactionId)
        {
            // Passing no invoice hashes means the signature covers only the request id, the time
            // and the sign key.
            var answer = Call("QueryTransactionStatusRequest", NAV_APIType.QueryInvoiceStatus, out var error, null,
                new XElement(api + "transactionId", transactionId),
                new XElement(api + "returnOriginalRequest", "false"));
            var status = new InvoiceStatus { ErrorResponse = error };
            // Element takes the first processingResult only; SendInvoice always sends a single
            // operation with index 1.
            var processing = answer?.Element("processingResults")?.Element("processingResult");
            if (processing != null)
            {
                status.invoiceStatus = processing.Element("invoiceStatus")?.Value;
                // Messages are read from the direct children of processingResult that have these
                // names.
                status.TechnicalValidationMessages = ReadMessages<TechnicalValidationMessage>(processing, "technicalValidationMessages");
                status.BusinessValidationMessages = ReadMessages<BusinessValidationMessage>(processing, "businessValidationMessages");
            }
            return status;
        }

        /// <summary>
        /// Kimenő számla keresése számlaszám alapján; a tranzakció azonosítóját adja vissza, vagy üres
        /// szöveget, ha a NAV-nál nincs ilyen számla.
        /// </summary>
        public string GetInvoiceData(string invoiceNumber)
        {
            // The error is discarded, so a failed call or an unknown invoice number both end as an
            // empty string.
            var answer = Call("QueryInvoiceDataRequest", NAV_APIType.QueryInvoiceData, out _, null,
                new XElement(api + "invoiceNumberQuery",
                    new XElement(api + "invoiceNumber", invoiceNumber),
                    new XElement(api + "invoiceDirection", "OUTBOUND")));
            // An empty string comes back as soon as any element along this path is missing.
            return answer?.Element("invoiceDataResult")?.Element("auditData")?.Element("transactionId")?.Value ?? "";
        }

        /// <summary>
        /// Adózó lekérdezése az adószám első 8 jegye alapján; null, ha nincs ilyen adózó.
        /// </summary>
        public QueryTaxpayerResponse QueryTaxpayer(string taxNumber)
        {
            // Base cuts the tax number to its first 8 characters, so "12345678-2-41" is queried as
            // "12345678".
            var answer = Call("QueryTaxpayerRequest", NAV_APIType.QueryTaxPayer, out _, null,
                new XElement(api + "taxNumber", Base(taxNumber)));
            var taxpayer = answer?.Element("taxpayerData");
            if (taxpayer == null)
            {
                return null;
            }
            // Descendants finds the first taxpayerAddress at any depth, so only one address is
            // used when several are listed.
            var address = taxpayer.Descendants("taxpayerAddress").FirstOrDefault();
            // The street joins the non-empty parts with spaces, so "Fő", "utca" and "12" give "Fő
            // utca 12", and a missing category just drops out.
            return new QueryTaxpayerResponse
            {
                taxpayername = taxpayer.Element("taxpayerName")?.Value,
                postalcode = address?.Element("postalCode")?.Value,
                city = address?.Element("city")?.Value,
                utca = address == null ? null : string.Join(" ", new[] { "streetName", "publicPlaceCategory", "number" }
                    .Select(p => address.Element(p)?.Value).Where(p => !string.IsNullOrEmpty(p)))
            };
        }

        /// <summary>
        /// Builds the request with the header, user and software blocks, posts it and reads the
        /// answer without namespaces. The error is always set; the answer is null when it isn't XML.
        /// </summary>
        private XElement Call(string requestName, NAV_APIType type, out GeneralErrorResponse error, IEnumerable<string> invoiceHashes = null, params object[] content)
        {
            // A GUID in "N" format has 32 hex digits; "RID" plus the first 27 of them makes a
            // 30-character id.
            var requestId = "RID" + Guid.NewGuid().ToString("N").Substring(0, 27);
            // A single UTC instant feeds both the compact signature time (yyyyMMddHHmmss) and the
            // header timestamp with milliseconds and Z, so the two always match.
            var now = DateTime.UtcNow;
            // The signature is the SHA3-512 hex of the request id, the compact time, the sign key
            // and all invoice hashes joined in order. With no hashes only the first three are
            // hashed.
            var signature = Sha3(requestId + now.ToString("yyyyMMddHHmmss") + signKey + string.Concat(invoiceHashes ?? new string[0]));
            var request = new XDocument(new XElement(api + requestName,
                new XAttribute(XNamespace.Xmlns + "common", common),
                new XElement(common + "header",
                    new XElement(common + "requestId", requestId),
                    new XElement(common + "timestamp", now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                    new XElement(common + "requestVersion", "3.0"),
                    new XElement(common + "headerVersion", "1.0")),
                new XElement(common + "user",
                    new XElement(common + "login", login),
                    new XElement(common + "passwordHash", new XAttribute("cryptoType", "SHA-512"), Hex(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(password)))),
                    new XElement(common + "taxNumber", Base(taxNumber)),
                    new XElement(common + "requestSignature", new XAttribute("cryptoType", "SHA3-512"), signature)),
                new XElement(api + "software",
                    new XElement(api + "softwareId", "HUNAVONLINESYROREL"),
                    new XElement(api + "softwareName", "navonline"),
                    new XElement(api + "softwareOperation", "LOCAL_SOFTWARE"),
                    new XElement(api + "softwareMainVersion", typeof(NavMainManager).Assembly.GetName().Version.ToString()),
                    new XElement(api + "softwareDevName", "Briberen"),
                    new XElement(api + "softwareDevContact", "Briberen"),
                    new XElement(api + "softwareDevCountryCode", "HU")),
                content));
            // The error object is created before the call is made, so it is set on every return
            // path of this method.
            error = new GeneralErrorResponse();
            XDocument answer;
            try
            {
                // Only XmlException is caught, for example for an empty or HTML reply, and it
                // becomes funcCode ERROR with the parser's message.
                answer = XDocument.Parse(HttpUtil.makethehttpcall(request, type));
            }
            catch (System.Xml.XmlException e)
            {
                error.Result = new Result { funcCode = "ERROR", message = e.Message };
                return null;
            }
            // All later lookups use bare element names, so they depend on the namespaces being
            // removed here.
            answer.StripNamespace();
            // When there is no result element, funcCode, errorCode and message are looked for
            // directly under the root element.
            var result = answer.Root.Element("result") ?? answer.Root;
            error.Result = new Result
            {
                funcCode = result.Element("funcCode")?.Value,
                errorCode = result.Element("errorCode")?.Value,
                message = result.Element("message")?.Value
            };
            // Only technical validation messages at the root level are read here; GetInvoicestatus
            // reads the ones nested in processingResult itself.
            error.TechnicalValidationMessages = ReadMessages<TechnicalValidationMessage>(answer.Root, "technicalValidationMessages");
            return answer.Root;
        }

        /// <summary>
        /// For each direct child of parent named name, a new T is created and each of its public
        /// properties is set from the child element of the same name, with null when that child is
        /// missing. Every public property of T must therefore be a writable string, or SetValue
        /// throws.
        /// </summary>
        private static List<T> ReadMessages<T>(XElement parent, string name) where T : new()
        {
            var properties = typeof(T).GetProperties();
            return parent.Elements(name).Select(m =>
            {
                var message = new T();
                foreach (var p in properties)
                {
                    p.SetValue(message, m.Element(p.Name)?.Value);
                }
                return message;
            }).ToList();
        }

        /// <summary>
        /// Számla adatok a v3 data séma szerint (InvoiceData).
        /// </summary>
        private static XElement CreateInvoiceData(navSzamla szamla)
        {
            // Net is quantity times unit price and VAT is net times rate / 100, each rounded to 2
            // places away from zero. For example, 3 × 33.335 = 100.005 gives 100.01, and at 27 %
            // 2.70027 gives 27.00. Line numbers start at 1.
            var lines = szamla.Tetelek.Select((t, i) =>
            {
                var net = Math.Round(t.Mennyiseg * t.Egysegar, 2, MidpointRounding.AwayFromZero);
                var vat = Math.Round(net * t.Afa / 100, 2, MidpointRounding.AwayFromZero);
                return new { Tetel = t, Sorszam = i + 1, Net = net, Vat = vat };
            }).ToList();

            var invoice = new XElement(data + "invoice");
            // A correcting invoice always refers to the original with modificationIndex 1.
            if (szamla.Storno || szamla.Modosito)
            {
                invoice.Add(new XElement(data + "invoiceReference",
                    new XElement(data + "originalInvoiceNumber", szamla.EredetiSzamlaszam),
                    new XElement(data + "modifyWithoutMaster", "false"),
                    new XElement(data + "modificationIndex", 1)));
            }
            // The enum name, such as DOMESTIC, is sent as the status text.
            var customer = new XElement(data + "customerInfo", new XElement(data + "customerVatStatus", szamla.Vevo.CustomerVatStatus.ToString()));
            // The customer tax number is sent only for a DOMESTIC customer with a non-blank
            // number.
            if (szamla.Vevo.CustomerVatStatus == CustomerVatStatusEnum.DOMESTIC && !string.IsNullOrWhiteSpace(szamla.Vevo.Adoszam))
            {
                customer.Add(new XElement(data + "customerVatData", TaxNumber(data + "customerTaxNumber", szamla.Vevo.Adoszam)));
            }
            // Magánszemély vevő neve és címe nem küldhető.
            if (szamla.Vevo.CustomerVatStatus != CustomerVatStatusEnum.PRIVATE_PERSON)
            {
                customer.Add(new XElement(data + "customerName", szamla.Vevo.Nev), Address(data + "customerAddress", szamla.Vevo));
            }
            // A blank bank account gives null content, and the element is then left out.
            invoice.Add(new XElement(data + "invoiceHead",
                new XElement(data + "supplierInfo",
                    TaxNumber(data + "supplierTaxNumber", szamla.Elado.Adoszam),
                    new XElement(data + "supplierName", szamla.Elado.Nev),
                    Address(data + "supplierAddress", szamla.Elado),
                    string.IsNullOrWhiteSpace(szamla.Elado.Bankszamlaszam) ? null : new XElement(data + "supplierBankAccountNumber", szamla.Elado.Bankszamlaszam.Trim())),
                customer,
                new XElement(data + "invoiceDetail",
                    new XElement(data + "invoiceCategory", "NORMAL"),
                    new XElement(data + "invoiceDeliveryDate", Date(szamla.Teljesites)),
                    new XElement(data + "currencyCode", szamla.Devizanem),
                    new XElement(data + "exchangeRate", Number(szamla.Arfolyam)),
                    new XElement(data + "invoiceAppearance", "PAPER"))));

            invoice.Add(new XElement(data + "invoiceLines",
                new XElement(data + "mergedItemIndicator", "false"),
                lines.Select(l => new XElement(data + "line",
                    new XElement(data + "lineNumber", l.Sorszam),
                    szamla.Storno || szamla.Modosito
                        ? new XElement(data + "lineModificationReference",
                            new XElement(data + "lineNumberReference", szamla.EredetiTetelSzam + l.Sorszam),
                            new XElement(data + "lineOperation", "CREATE"))
                        : null,
                    new XElement(data + "lineExpressionIndicator", "true"),
                    new XElement(data + "lineDescription", l.Tetel.Cikknev),
                    new XElement(data + "quantity", Number(l.Tetel.Mennyiseg)),
                    new XElement(data + "unitOfMeasure", "OWN"),
                    new XElement(data + "unitOfMeasureOwn", string.IsNullOrWhiteSpace(l.Tetel.MEgyseg) ? "db" : l.Tetel.MEgyseg.Trim()),
                    new XElement(data + "unitPrice", Number(l.Tetel.Egysegar)),
                    new XElement(data + "lineAmountsNormal",
                        new XElement(data + "lineNetAmountData",
                            new XElement(data + "lineNetAmount", Number(l.Net)),
                            new XElement(data + "lineNetAmountHUF", Huf(l.Net, szamla))),
                        VatRate(data + "lineVatRate", l.Tetel.Afa, l.Tetel.atorlokod, szamla.NullasAfaIndoklas),
                        new XElement(data + "lineVatData",
                            new XElement(data + "lineVatAmount", Number(l.Vat)),
                            new XElement(data + "lineVatAmountHUF", Huf(l.Vat, szamla))),
                        new XElement(data + "lineGrossAmountData",
                            new XElement(data + "lineGrossAmountNormal", Number(l.Net + l.Vat)),
                            new XElement(data + "lineGrossAmountNormalHUF", Huf(l.Net + l.Vat, szamla))))))));

            // The totals add up lines that are already rounded, so the invoice net and VAT equal
            // the sums of the lines. Each HUF total is converted and rounded once from these sums.
            var netSum = lines.Sum(l => l.Net);
            var vatSum = lines.Sum(l => l.Vat);
            // Lines are grouped by rate and, only at 0 %, also by exemption case. Lines at 27 %,
            // 27 % and at 0 % with two different cases give three summaryByVatRate entries, and
            // atorlokod doesn't matter at other rates.
            invoice.Add(new XElement(data + "invoiceSummary",
                new XElement(data + "summaryNormal",
                    lines.GroupBy(l => new { l.Tetel.Afa, Case = l.Tetel.Afa == 0 ? l.Tetel.atorlokod : null }).Select(g => new XElement(data + "summaryByVatRate",
                        VatRate(data + "vatRate", g.Key.Afa, g.Key.Case, szamla.NullasAfaIndoklas),
                        new XElement(data + "vatRateNetData",
                            new XElement(data + "vatRateNetAmount", Number(g.Sum(l => l.Net))),
                            new XElement(data + "vatRateNetAmountHUF", Huf(g.Sum(l => l.Net), szamla))),
                        new XElement(data + "vatRateVatData",
                            new XElement(data + "vatRateVatAmount", Number(g.Sum(l => l.Vat))),
                            new XElement(data + "vatRateVatAmountHUF", Huf(g.Sum(l => l.Vat), szamla))))),
                    new XElement(data + "invoiceNetAmount", Number(netSum)),
                    new XElement(data + "invoiceNetAmountHUF", Huf(netSum, szamla)),
                    new XElement(data + "invoiceVatAmount", Number(vatSum)),
                    new XElement(data + "invoiceVatAmountHUF", Huf(vatSum, szamla))),
                new XElement(data + "summaryGrossData",
                    new XElement(data + "invoiceGrossAmount", Number(netSum + vatSum)),
                    new XElement(data + "invoiceGrossAmountHUF", Huf(netSum + vatSum, szamla)))));

            // The base prefix is declared on the root element, so the bas elements inside
            // serialize with that prefix.
            return new XElement(data + "InvoiceData",
                new XAttribute(XNamespace.Xmlns + "base", bas),
                new XElement(data + "invoiceNumber", szamla.Szamlaszam),
                new XElement(data + "invoiceIssueDate", Date(szamla.Kelt)),
                new XElement(data + "completenessIndicator", "false"),
                new XElement(data + "invoiceMain", invoice));
        }

        /// <summary>
        /// 0 %-os tétel adómentességként megy, jogcíme az átoroló kód, indoklása a számla nullás áfa
        /// indoklása.
        /// </summary>
        private static XElement VatRate(XName name, int afa, string exemptionCase, string reason)
        {
            // The percentage is sent as a fraction: 27 becomes 27 / 100m = 0.27.
            return afa == 0
                ? new XElement(name, new XElement(data + "vatExemption", new XElement(data + "case", exemptionCase), new XElement(data + "reason", reason)))
                : new XElement(name, new XElement(data + "vatPercentage", Number(afa / 100m)));
        }

        private static XElement TaxNumber(XName name, string adoszam)
        {
            // "12345678-2-41" gives taxpayerId 12345678, vatCode 2 and countyCode 41. A number
            // without dashes goes whole into taxpayerId.
            var parts = adoszam.Trim().Split('-');
            return new XElement(name,
                new XElement(bas + "taxpayerId", parts[0]),
                parts.Length > 1 ? new XElement(bas + "vatCode", parts[1]) : null,
                parts.Length > 2 ? new XElement(bas + "countyCode", parts[2]) : null);
        }

        private static XElement Address(XName name, navPartner partner)
        {
            // The country is always HU, and the whole street line goes into
            // additionalAddressDetail.
            return new XElement(name, new XElement(bas + "simpleAddress",
                new XElement(bas + "countryCode", "HU"),
                new XElement(bas + "postalCode", partner.Iranyitoszam),
                new XElement(bas + "city", partner.Varos),
                new XElement(bas + "additionalAddressDetail", partner.Utca)));
        }

        private static string Base(string adoszam)
        {
            // Longer input is cut to 8 characters and shorter input passes through unchanged.
            var digits = adoszam.Trim();
            return digits.Length > 8 ? digits.Substring(0, 8) : digits;
        }

        private static string Huf(decimal amount, navSzamla szamla)
        {
            // The amount is multiplied by the invoice's exchange rate and rounded to 2 places away
            // from zero. For example, 10.00 at 390.5 gives 3905.00, and a rate of 0 gives 0.
            return Number(Math.Round(amount * szamla.Arfolyam, 2, MidpointRounding.AwayFromZero));
        }

        private static string Number(decimal value)
        {
            // Invariant culture makes the decimal separator always a point, whatever the machine's
            // locale.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string Date(DateTime value)
        {
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string Hex(byte[] hash)
        {
            // Each byte becomes two uppercase hex digits, so a 64-byte hash gives 128 characters.
            return string.Concat(hash.Select(b => b.ToString("X2")));
        }

        private static string Sha3(string text)
        {
            // A BouncyCastle SHA3-512 digest returns 64 bytes, which Hex turns into uppercase text
            // as used in the signature and invoice hashes.
            var digest = new Sha3Digest(512);
            var bytes = Encoding.UTF8.GetBytes(text);
            digest.BlockUpdate(bytes, 0, bytes.Length);
            var hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return Hex(hash);
        }
    }
}
