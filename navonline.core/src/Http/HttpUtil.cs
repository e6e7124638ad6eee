/*
 * Sends an XML document by POST to the online invoice API and returns the response body as text;
 * the invoiceService/v3 operation is chosen from NAV_APIType. The static constructor fixes the
 * base address once per process. GetResponse writes the UTF-8 body, then reads the reply through
 * ProcessStatusCode. That method logs the status and length to Utils.loggerpath and saves the body
 * under Utils.xmlpath, so those paths must be writable. Replies with status 400, 401 or 500 are
 * returned like successes so callers can read the error XML; other failures are logged and
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace navonline.core.Http
{
    public class HttpUtil
    {
        /// <summary>
        /// Base address used by makethehttpcall; being public and static, any change here affects
        /// every later call.
        /// </summary>
        public static string api;
        public static string apitst;

        /// <summary>
        /// On a machine whose name contains "BRIBEREN", the test endpoint is used unless an
        /// "eles.txt" file is in the current directory.
        /// </summary>
        static HttpUtil()
        {
            api = "https://api.onlineszamla.nav.gov.hu";
            apitst = "https://api-test.onlineszamla.nav.gov.hu";
            if (Environment.MachineName.Contains("BRIBEREN") && !File.Exists("eles.txt"))
            {
                api = apitst;
            }
        }


        /// <summary>
        /// HTTP lekérdezés került a NAV API felé
        /// </summary>
        /// <param name="doc">Küldendő XML dokuemntum</param>
        /// <param name="apiType">Lekérdezés típus, a tokencseréhez, számla kezeléshez, vagy státuszlekérdezéshez tartozik, stb. </param>
        public static string makethehttpcall(XDocument doc, NAV_APIType apiType)
        {
            // An unlisted value leaves the operation empty, so the request goes to the bare
            // invoiceService/v3/ path.
            var operation = "";
            switch (apiType)
            {
                case NAV_APIType.TokenExchange:
                    operation = "tokenExchange";
                    break;
                case NAV_APIType.ManageInvoice:
                    operation = "manageInvoice";
                    break;
                case NAV_APIType.QueryInvoiceStatus:
                    operation = "queryTransactionStatus";
                    break;
                case NAV_APIType.QueryInvoiceData:
                    operation = "queryInvoiceData";
                    break;
                case NAV_APIType.QueryTaxPayer:
                    operation = "queryTaxpayer";
                    break;
                default:
                    break;
            }
            // These ServicePointManager settings apply to the whole process, not just this
            // request.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var req = (HttpWebRequest)WebRequest.Create(api + "/invoiceService/v3/" + operation);

            req.Method = "POST";
            req.Accept = "application/xml";
            req.ContentType = "application/xml";


            // XDocument.ToString writes the XML indented and without its declaration.
            return GetResponse(req, doc.ToString());
        }

        public static string GetTimeStamp(string dateformat)
        {
            return DateTime.Now.ToString(dateformat);
        }

        private static string GetResponse(WebRequest request, string body)
        {
            var data = Encoding.UTF8.GetBytes(body);


            try
            {
                // The request stream is closed before GetResponse is called.
                var writestream = request.GetRequestStream();
                writestream.Write(data, 0, data.Length);
                writestream.Close();

                try
                {
                    var response = (HttpWebResponse)request.GetResponse();
                    return ProcessStatusCode(response);                    
                }
                catch (WebException we)
                {
                    Utils.Log(we.Message);
                    // WebException.Response holds the server reply when one arrived; it is null
                    // for failures such as a refused connection.
                    var response = (HttpWebResponse)we.Response;
                    if (response == null)
                    {
                        Utils.Log("Response null");
                        // Rethrowing here also passes through the outer catch, which logs the base
                        // exception again before propagating.
                        throw;
                    }
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.InternalServerError:
                        case HttpStatusCode.Unauthorized:
                            return ProcessStatusCode(response);                            
                        default:
                            // Other statuses are still logged and saved, then the original
                            // WebException is rethrown.
                            ProcessStatusCode(response);
                            throw;
                    }
                }

            }
            catch (WebException we)
            {
                // Also reached when GetRequestStream fails, before any response exists.
                Utils.Logger(we.GetBaseException().ToString(), Utils.loggerpath, true);
                throw;
            }
        }

        /// <summary>
        /// Logs the status and the length; every response body is also written to its own
        /// timestamped file in xmlpath.
        /// </summary>
        private static string ProcessStatusCode(HttpWebResponse wr)
        {
            Utils.Logger(GetTimeStamp("yyyy.MM.dd HH:mm:ss:ffff") + " Status code:" + wr.StatusDescription, Utils.loggerpath, true);
            Utils.Logger(GetTimeStamp("yyyy.MM.dd HH:mm:ss:ffff") + " Response length: " + wr.ContentLength, Utils.loggerpath, true);
            var receivestream = wr.GetResponseStream();
            var reader = new StreamReader(receivestream, Encoding.UTF8);
            var content = reader.ReadToEnd();
            wr.Close();
            Debug.Write(content);
            // Each response goes to a new file named from the current time down to ten-thousandths
            // of a second, so xmlpath must end with a path separator.
            Utils.Logger(content, Utils.xmlpath + GetTimeStamp("yyyy_MM_dd_HH_mm_ss_ffff") + "_response.xml", false);
            return content;
        }
    }
}
