/*
 * Publishes a clearinghouse payer list, fetched from the URL in the PayerDataUrl app setting, as
 * raw JSON text or as XML, PDF or Excel downloads. Every action goes through DownloadPayerData,
 * which keeps the cleaned JSON in static fields for six hours. Before caching, CleanData merges
 * entries that share an NPAY. The file actions deserialize that JSON into a PayerList, render it,
 * and wrap the bytes with PrepareDownload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using API.GalraNo.com.Helper;
using API.GalraNo.com.Models;
using Newtonsoft.Json;

namespace API.GalraNo.com.Controllers
{
    public class PayerLibraryController : ApiController
    {
        /// <summary>
        /// Shared by every request; both fields are read and written only in DownloadPayerData,
        /// which serves one request at a time.
        /// </summary>
        private static DateTime _cacheTime;
        private static string _cacheData;

        [Route("api/v1/clearinghouse/xml")]
        public HttpResponseMessage GetXml()
        {
            byte[] xmlData;
            using (var memoryStream = new MemoryStream())
            {
                var xmlSerializer = new XmlSerializer(typeof(PayerList));
                xmlSerializer.Serialize(memoryStream, GetPayerDataAsPayerList());
                // ToArray copies the whole buffer whatever the stream position, and the new
                // MemoryStream built from it starts at position 0, so every byte is sent.
                xmlData = memoryStream.ToArray();
            }

            return PrepareDownload("GalraNoClearinghousePayerList.xml",
                "application/xml", new MemoryStream(xmlData));
        }

        [Route("api/v1/clearinghouse/pdf")]
        public HttpResponseMessage GetPdf()
        {
            var payerList = GetPayerDataAsPayerList();
            var pdfImagePath = HttpContext.Current.Server.MapPath("~/App_Data/NG_Logo_Final_RGB_800x178_72dpi.png");
            var pdf = PayerListPdfCreator.CreatePdf(payerList, pdfImagePath);

            return PrepareDownload("GalraNoClearinghousePayerList.pdf",
                "application/pdf", new MemoryStream(pdf));
        }

        [Route("api/v1/clearinghouse/excel")]
        public HttpResponseMessage GetExcel()
        {
            var payerList = GetPayerDataAsPayerList();
            var excel = PayerListExcelCreator.Create(payerList);

            return PrepareDownload("GalraNoClearinghousePayerList.xlsx",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", new MemoryStream(excel));
        }

        [Route("api/v1/clearinghouse/data")]
        public string GetPayerData()
        {
            return DownloadPayerData(HttpContext.Current);
        }

        /// <summary>
        /// Sends the stream as an attachment under fileName; ContentLength is the full stream
        /// length, which matches what is sent because each caller passes a stream at position 0.
        /// </summary>
        private static HttpResponseMessage PrepareDownload(string fileName, string mediaType, MemoryStream stream)
        {
            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(stream)
            };
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            result.Content.Headers.ContentLength = stream.Length;
            return result;
        }

        private static PayerList GetPayerDataAsPayerList()
        {
            var payerListString = DownloadPayerData(HttpContext.Current);
            return JsonConvert.DeserializeObject<PayerList>(payerListString);
        }

        /// <summary>
        /// The lock makes concurrent callers wait while one of them fetches; when they get in, the
        /// fresh cache time sends them back the stored text instead of fetching again.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static string DownloadPayerData(HttpContext context)
        {
            // _cacheTime starts at DateTime.MinValue, so the first call fetches. After a fetch at
            // 08:00 UTC, calls up to and including 14:00 return the cached text, and later ones
            // fetch again.
            if (_cacheTime.AddHours(6) >= DateTime.UtcNow)
            {
                // Sends back the data already fetched
                return _cacheData;
            }

            var webRequest = WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["PayerDataUrl"]);
            var responseData = "";

            try
            {
                var httpWebResponse = webRequest.GetResponse() as HttpWebResponse;
                if (httpWebResponse != null)
                {
                    var stream = httpWebResponse.GetResponseStream();
                    if (stream == null)
                    {
                        // A response without a body sets 404 on the caller's response and returns
                        // an empty string without touching the cache.
                        context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                        return "";
                    }

                    using (var streamReader = new StreamReader(stream))
                    {
                        responseData = streamReader.ReadToEnd();
                    }
                    stream.Close();
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                // Copies the remote status, when the service answered, onto the outgoing response,
                // and responseData stays empty.
                if (response != null)
                {
                    context.Response.StatusCode = (int) response.StatusCode;
                }
            }

            // The cleaned text and its time are stored only after CleanData returns, so a throw
            // there leaves the previous cache in place.
            _cacheData = CleanData(responseData);
            _cacheTime = DateTime.UtcNow;

            return _cacheData;
        }

        /// <summary>
        /// Merges entries that share an NPAY but have different KUIDs into the first of them,
        /// OR-ing the DENTAL, ELIGIBILITY, ERA, INSTITUTIONAL and PROFESSIONAL flags, which are
        /// strings compared with "TRUE" exactly. Example: NPAY 100 with KUID A (DENTAL TRUE, ERA
        /// FALSE) and KUID B (DENTAL FALSE, ERA TRUE) leaves one entry for A with both flags TRUE.
        /// </summary>
        private static string CleanData(string responseData)
        {
            var payerList = JsonConvert.DeserializeObject<PayerList>(responseData);

            // OrderBy is stable, so among entries with the same NPAY, the one listed first in the
            // source is the one kept.
            var responses = payerList.RESPONSE.OrderBy(r => r.NPAY).ToList();
            for (var i = 0; i < responses.Count; i++)
            {
                var filteredResponsesByNpay = responses.Where(r => r.NPAY == responses[i].NPAY && r.KUID != responses[i].KUID).ToList();
                foreach (var response in filteredResponsesByNpay)
                {
                    if (responses[i].DENTAL.Equals("TRUE") || response.DENTAL.Equals("TRUE"))
                    {
                        responses[i].DENTAL = "TRUE";
                    }
                    if (responses[i].ELIGIBILITY.Equals("TRUE") || response.ELIGIBILITY.Equals("TRUE"))
                    {
                        responses[i].ELIGIBILITY = "TRUE";
                    }
                    if (responses[i].ERA.Equals("TRUE") || response.ERA.Equals("TRUE"))
                    {
                        responses[i].ERA = "TRUE";
                    }
                    if (responses[i].INSTITUTIONAL.Equals("TRUE") || response.INSTITUTIONAL.Equals("TRUE"))
                    {
                        responses[i].INSTITUTIONAL = "TRUE";
                    }
                    if (responses[i].PROFESSIONAL.Equals("TRUE") || response.PROFESSIONAL.Equals("TRUE"))
                    {
                        responses[i].PROFESSIONAL = "TRUE";
                    }
                    // Removing shrinks responses while the loop runs; filteredResponsesByNpay is a
                    // separate list built by ToList, so the foreach over it is not disturbed.
                    responses.Remove(response);
                }
            }
            payerList.RESPONSE = responses.ToArray();

            return JsonConvert.SerializeObject(payerList);
        }
    }
}
