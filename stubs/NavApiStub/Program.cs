// Stand-in for the tax authority's Online Invoice API v3, which can't be reached here: a small
// working replacement of tokenExchange, manageInvoice, queryTransactionStatus, queryInvoiceData and
// queryTaxpayer under /invoiceService/v3/, for one technical user, holding what it gets in memory.
// Usage: NavApiStub <port> <technical user file> <taxpayers file>
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

var user = Lines(args[1]).First();
var taxpayers = Lines(args[2]).ToDictionary(p => p[0]);
var service = new Service(user, taxpayers);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/invoiceService/v3/");
listener.Start();
Console.WriteLine($"NavApiStub listening on http://127.0.0.1:{args[0]}");
while (true)
{
    var context = listener.GetContext();
    int status;
    XElement answer;
    try
    {
        var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        (status, answer) = service.Handle(context.Request.Url.Segments.Last(), XElement.Parse(body));
    }
    catch (Exception e)
    {
        (status, answer) = (400, service.Error(null, "INVALID_REQUEST", e.Message));
    }
    var bytes = Encoding.UTF8.GetBytes(answer.ToString());
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/xml";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

static IEnumerable<string[]> Lines(string path) =>
    File.ReadLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split(';'));

record Message(string Kind, string ResultCode, string ErrorCode, string Text);
record Outcome(string Status, List<Message> Messages);
record Accepted(string TransactionId, int Index, string Data);

class Service
{
    static readonly XNamespace Api = "http://schemas.nav.gov.hu/OSA/3.0/api";
    static readonly XNamespace Common = "http://schemas.nav.gov.hu/NTCA/1.0/common";
    static readonly XNamespace Base = "http://schemas.nav.gov.hu/OSA/3.0/base";

    readonly string[] user;
    readonly Dictionary<string, string[]> taxpayers;
    readonly Dictionary<string, DateTime> tokens = new();
    readonly Dictionary<string, List<Outcome>> transactions = new();
    readonly Dictionary<string, Accepted> accepted = new();

    public Service(string[] user, Dictionary<string, string[]> taxpayers)
    {
        this.user = user;
        this.taxpayers = taxpayers;
    }

    public (int, XElement) Handle(string operation, XElement request)
    {
        var operations = operation == "manageInvoice" ? E(request, "invoiceOperations").Elements().Where(e => e.Name.LocalName == "invoiceOperation")
            .OrderBy(e => int.Parse(V(e, "index"))).ToList() : new List<XElement>();
        var hashes = operations.Select(o => Sha3(V(o, "invoiceOperation") + V(o, "invoiceData")));
        var refusal = CheckUser(request, string.Concat(hashes));
        if (refusal != null)
        {
            return (401, Error(request, refusal, "A felhasználó vagy az aláírás hibás"));
        }
        switch (operation)
        {
            case "tokenExchange":
                var token = Guid.NewGuid().ToString("N").ToUpperInvariant();
                var from = DateTime.UtcNow;
                tokens[token] = from.AddMinutes(5);
                using (var aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(user[3]);
                    var encoded = Convert.ToBase64String(aes.EncryptEcb(Encoding.UTF8.GetBytes(token), PaddingMode.PKCS7));
                    return (200, Answer(request, "TokenExchangeResponse", new XElement(Api + "encodedExchangeToken", encoded),
                        new XElement(Api + "tokenValidityFrom", Time(from)), new XElement(Api + "tokenValidityTo", Time(tokens[token]))));
                }
            case "manageInvoice":
                var exchangeToken = V(request, "exchangeToken");
                if (!tokens.TryGetValue(exchangeToken, out var validTo) || validTo < DateTime.UtcNow)
                {
                    return (400, Error(request, "INVALID_EXCHANGE_TOKEN", "Érvénytelen vagy lejárt adatszolgáltatási token"));
                }
                tokens.Remove(exchangeToken);
                var transactionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
                // Each invoice is checked and decided as soon as it arrives, so a status query
                // already gives DONE or ABORTED. The real service processes invoices
                // asynchronously and can first report RECEIVED or PROCESSING.
                transactions[transactionId] = operations.Select(o => Check(transactionId, int.Parse(V(o, "index")), V(o, "invoiceOperation"), V(o, "invoiceData"))).ToList();
                return (200, Answer(request, "ManageInvoiceResponse", new XElement(Api + "transactionId", transactionId)));
            case "queryTransactionStatus":
                if (!transactions.TryGetValue(V(request, "transactionId"), out var outcomes))
                {
                    return (400, Error(request, "INVALID_REQUEST", "Ismeretlen tranzakció azonosító"));
                }
                return (200, Answer(request, "QueryTransactionStatusResponse", new XElement(Api + "processingResults",
                    outcomes.Select((o, i) => new XElement(Api + "processingResult",
                        new XElement(Api + "index", i + 1),
                        new XElement(Api + "invoiceStatus", o.Status),
                        o.Messages.Select(m => new XElement(Api + m.Kind,
                            new XElement(Api + "validationResultCode", m.ResultCode),
                            new XElement(Api + "validationErrorCode", m.ErrorCode),
                            new XElement(Api + "message", m.Text))),
                        new XElement(Api + "compressedContentIndicator", "false"))))));
            case "queryInvoiceData":
                var query = E(request, "invoiceNumberQuery");
                if (V(query, "invoiceDirection") != "OUTBOUND" || !accepted.TryGetValue(V(query, "invoiceNumber"), out var invoice))
                {
                    return (200, Answer(request, "QueryInvoiceDataResponse"));
                }
                return (200, Answer(request, "QueryInvoiceDataResponse", new XElement(Api + "invoiceDataResult",
                    new XElement(Api + "invoiceData", invoice.Data),
                    new XElement(Api + "auditData",
                        new XElement(Api + "insCusUser", user[0]),
                        new XElement(Api + "source", "MGM"),
                        new XElement(Api + "transactionId", invoice.TransactionId),
                        new XElement(Api + "index", invoice.Index),
                        new XElement(Api + "originalRequestVersion", "3.0")),
                    new XElement(Api + "compressedContentIndicator", "false"))));
            case "queryTaxpayer":
                if (!taxpayers.TryGetValue(V(request, "taxNumber"), out var t))
                {
                    return (200, Answer(request, "QueryTaxpayerResponse", new XElement(Api + "taxpayerValidity", "false")));
                }
                return (200, Answer(request, "QueryTaxpayerResponse", new XElement(Api + "taxpayerValidity", "true"),
                    new XElement(Api + "taxpayerData",
                        new XElement(Api + "taxpayerName", t[1]),
                        new XElement(Api + "taxNumberDetail", new XElement(Base + "taxpayerId", t[0])),
                        new XElement(Api + "taxpayerAddressList", new XElement(Api + "taxpayerAddressItem",
                            new XElement(Api + "taxpayerAddressType", "HQ"),
                            new XElement(Api + "taxpayerAddress",
                                new XElement(Base + "countryCode", "HU"),
                                new XElement(Base + "postalCode", t[2]),
                                new XElement(Base + "city", t[3]),
                                new XElement(Base + "streetName", t[4]),
                                new XElement(Base + "publicPlaceCategory", t[5]),
                                new XElement(Base + "number", t[6])))))));
            default:
                return (404, Error(request, "INVALID_REQUEST", "Ismeretlen művelet: " + operation));
        }
    }

    /// <summary>
    /// Login, password hash, tax number and request signature of the user block; null when they fit.
    /// </summary>
    string CheckUser(XElement request, string invoiceHashes)
    {
        var header = E(request, "header");
        var userBlock = E(request, "user");
        if (V(userBlock, "login") != user[0] || V(userBlock, "taxNumber") != user[4].Substring(0, 8)
            || V(userBlock, "passwordHash") != Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(user[1]))))
        {
            return "INVALID_SECURITY_USER";
        }
        var timestamp = DateTime.Parse(V(header, "timestamp"), null, System.Globalization.DateTimeStyles.AdjustToUniversal);
        var signature = Sha3(V(header, "requestId") + timestamp.ToString("yyyyMMddHHmmss") + user[2] + invoiceHashes);
        return V(userBlock, "requestSignature") == signature ? null : "INVALID_REQUEST_SIGNATURE";
    }

    /// <summary>
    /// The checks made of one invoice that manageInvoice brought; an ERROR aborts it, a WARN doesn't.
    /// </summary>
    Outcome Check(string transactionId, int index, string operation, string data)
    {
        var messages = new List<Message>();
        void Fail(string code, string text) => messages.Add(new Message("businessValidationMessages", "ERROR", code, text));
        void Warn(string code, string text) => messages.Add(new Message("businessValidationMessages", "WARN", code, text));
        XElement invoiceData;
        try
        {
            // Only valid base64 and well-formed XML are checked here, while the real service also
            // validates the invoice data against its XSD schema.
            invoiceData = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
        }
        catch (Exception e) when (e is FormatException || e is System.Xml.XmlException)
        {
            messages.Add(new Message("technicalValidationMessages", "ERROR", "SCHEMA_VIOLATION", e.Message));
            return new Outcome("ABORTED", messages);
        }
        var invoice = E(E(invoiceData, "invoiceMain"), "invoice");
        var head = E(invoice, "invoiceHead");
        var number = V(invoiceData, "invoiceNumber");
        if (V(E(E(head, "supplierInfo"), "supplierTaxNumber"), "taxpayerId") != user[4].Substring(0, 8))
        {
            Fail("INVALID_SUPPLIER_TAX_NUMBER", "Az eladó adószáma nem a technikai felhasználó adózójáé");
        }
        var customer = E(head, "customerInfo");
        if (V(customer, "customerVatStatus") == "DOMESTIC"
            && (V(E(E(customer, "customerVatData"), "customerTaxNumber"), "taxpayerId") ?? "").Length != 8)
        {
            Fail("MISSING_CUSTOMER_TAX_NUMBER", "Belföldi áfaalany vevő adószáma hiányzik vagy hibás");
        }
        var lines = E(invoice, "invoiceLines")?.Elements().Where(e => e.Name.LocalName == "line").ToList() ?? new List<XElement>();
        if (operation == "CREATE" && accepted.ContainsKey(number))
        {
            Fail("INVOICE_NUMBER_NOT_UNIQUE", "A számlaszámot már befogadták: " + number);
        }
        else if (operation == "STORNO" || operation == "MODIFY")
        {
            if (string.IsNullOrEmpty(V(E(invoice, "invoiceReference"), "originalInvoiceNumber")))
            {
                Fail("MISSING_INVOICE_REFERENCE", "A módosító vagy sztornó számla nem hivatkozik eredeti számlára");
            }
            if (lines.Any(l => E(l, "lineModificationReference") == null))
            {
                Fail("MISSING_LINE_MODIFICATION_REFERENCE", "Tétel módosítási hivatkozás nélkül");
            }
        }
        else if (operation != "CREATE")
        {
            Fail("INVALID_OPERATION", "Ismeretlen számla művelet: " + operation);
        }

        decimal netSum = 0, vatSum = 0;
        foreach (var line in lines)
        {
            var amounts = E(line, "lineAmountsNormal");
            var net = D(V(E(amounts, "lineNetAmountData"), "lineNetAmount"));
            var vat = D(V(E(amounts, "lineVatData"), "lineVatAmount"));
            var rate = D(V(E(amounts, "lineVatRate"), "vatPercentage"));
            if (Math.Abs(D(V(line, "quantity")) * D(V(line, "unitPrice")) - net) > 0.01m)
            {
                Warn("LINE_NET_AMOUNT_MISMATCH", $"A {V(line, "lineNumber")}. tétel nettó összege nem mennyiség × egységár");
            }
            if (Math.Abs(net * rate - vat) > 0.01m)
            {
                Warn("LINE_VAT_AMOUNT_MISMATCH", $"A {V(line, "lineNumber")}. tétel áfa összege nem felel meg az áfa kulcsnak");
            }
            netSum += net;
            vatSum += vat;
        }
        var summary = E(E(invoice, "invoiceSummary"), "summaryNormal");
        var gross = D(V(E(E(invoice, "invoiceSummary"), "summaryGrossData"), "invoiceGrossAmount"));
        if (D(V(summary, "invoiceNetAmount")) != netSum || D(V(summary, "invoiceVatAmount")) != vatSum || gross != netSum + vatSum)
        {
            Warn("SUMMARY_AMOUNT_MISMATCH", "Az összesítő összegei nem egyeznek a tételek összegével");
        }

        // ABORTED comes only from the few checks above, so invoices that the real service would
        // reject can still end as DONE and be recorded here.
        var status = messages.Any(m => m.ResultCode == "ERROR") ? "ABORTED" : "DONE";
        if (status == "DONE")
        {
            accepted[number] = new Accepted(transactionId, index, data);
        }
        return new Outcome(status, messages);
    }

    XElement Answer(XElement request, string name, params object[] content) =>
        new XElement(Api + name, new XAttribute(XNamespace.Xmlns + "common", Common), new XAttribute(XNamespace.Xmlns + "base", Base),
            Header(request), new XElement(Common + "result", new XElement(Common + "funcCode", "OK")), content);

    public XElement Error(XElement request, string code, string message) =>
        new XElement(Api + "GeneralErrorResponse", new XAttribute(XNamespace.Xmlns + "common", Common), Header(request),
            new XElement(Common + "result",
                new XElement(Common + "funcCode", "ERROR"),
                new XElement(Common + "errorCode", code),
                new XElement(Common + "message", message)));

    static XElement Header(XElement request) =>
        new XElement(Common + "header",
            new XElement(Common + "requestId", V(E(request, "header"), "requestId") ?? "UNKNOWN"),
            new XElement(Common + "timestamp", Time(DateTime.UtcNow)),
            new XElement(Common + "requestVersion", "3.0"),
            new XElement(Common + "headerVersion", "1.0"));

    static XElement E(XElement parent, string name) => parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
    static string V(XElement parent, string name) => E(parent, name)?.Value;
    static decimal D(string value) => value == null ? 0 : decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    static string Time(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
    static string Sha3(string text) => Convert.ToHexString(SHA3_512.HashData(Encoding.UTF8.GetBytes(text)));
}
