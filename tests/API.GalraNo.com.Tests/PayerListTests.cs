/*
 * Checks the clearinghouse payer list in four forms: JSON data, XML, PDF and Excel. It works from
 * a list file the tests write into the shared directory. A Lazy first sends one request with no
 * file present and then writes the file. The constructor forces that before any other request.
 * Every format is reduced to CSV rows over Fields and compared with Merged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;

namespace API.GalraNo.com.Tests
{
    public class PayerListTests
    {
        const string Route = "/api/v1/clearinghouse/";
        static readonly string ListFile = Path.Combine(Api.SharedDir, "payerdata", "getPayerList");
        /// <summary>
        /// Column order of the compared rows. In the Excel header the first two become "Payer Name"
        /// and "Payer ID".
        /// </summary>
        static readonly string[] Fields = { "NPAY", "CFRM", "PROFESSIONAL", "INSTITUTIONAL", "DENTAL", "ERA", "ELIGIBILITY" };
        /// <summary>
        /// The file lists Zeta Health three times. The flags ORed together give PROFESSIONAL,
        /// INSTITUTIONAL, ERA and ELIGIBILITY TRUE, and the row is expected as Z002. Acme comes
        /// first even though Zeta leads the file.
        /// </summary>
        static readonly string[] Merged = { "Acme Care,A001,TRUE,FALSE,FALSE,FALSE,FALSE", "Zeta Health,Z002,TRUE,TRUE,FALSE,TRUE,TRUE" };

        // The service caches a fetched list for six hours, so the request without a list must come
        // before any other payer request: every test of this class runs it first, once.
        static readonly Lazy<int> StatusWithoutList = new(() =>
        {
            // With the file removed the request finds no list; its status is kept for the first
            // test to assert.
            File.Delete(ListFile);
            var status = (int)Api.Send(HttpMethod.Get, Route + "data").StatusCode;
            // Writing the list only after that request lets the following requests fetch it.
            File.WriteAllText(ListFile, """
                {"RESPONSE":[
                {"NPAY":"Zeta Health","KUID":"2","CFRM":"Z002","PROFESSIONAL":"FALSE","INSTITUTIONAL":"TRUE","DENTAL":"FALSE","ERA":"FALSE","ELIGIBILITY":"FALSE"},
                {"NPAY":"Acme Care","KUID":"1","CFRM":"A001","PROFESSIONAL":"TRUE","INSTITUTIONAL":"FALSE","DENTAL":"FALSE","ERA":"FALSE","ELIGIBILITY":"FALSE"},
                {"NPAY":"Zeta Health","KUID":"1","CFRM":"Z001","PROFESSIONAL":"TRUE","INSTITUTIONAL":"FALSE","DENTAL":"FALSE","ERA":"TRUE","ELIGIBILITY":"FALSE"},
                {"NPAY":"Zeta Health","KUID":"3","CFRM":"Z003","PROFESSIONAL":"FALSE","INSTITUTIONAL":"FALSE","DENTAL":"FALSE","ERA":"FALSE","ELIGIBILITY":"TRUE"}]}
                """);
            return status;
        });

        public PayerListTests()
        {
            // xUnit creates an instance per test, so whichever test of this class runs first
            // triggers the Lazy exactly once.
            _ = StatusWithoutList.Value;
        }

        static string[] DataRows()
        {
            // The data route returns a JSON string that itself holds the JSON document, so it is
            // parsed a second time.
            var list = JsonDocument.Parse(Api.Get(Route + "data").GetString()).RootElement.GetProperty("RESPONSE");
            return list.EnumerateArray().Select(e => string.Join(",", Fields.Select(f => e.GetProperty(f).GetString()))).ToArray();
        }

        static byte[] Download(string job, string fileName)
        {
            var response = Api.Send(HttpMethod.Get, Route + job);
            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal(fileName, response.Content.Headers.ContentDisposition.FileName);
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        [Fact]
        public void RequestWithoutListFailsAndNextRequestFetchesAgain()
        {
            Assert.Equal(500, StatusWithoutList.Value);
            // The failed fetch is not kept: the next request reads the file and returns the merged
            // list.
            Assert.Equal(Merged, DataRows());
        }

        [Fact]
        public void DataMergesEntriesSharingNpayWithFlagsOred()
        {
            Assert.Equal(Merged, DataRows());
        }

        [Fact]
        public void XmlParsesAsSentAndHoldsMergedList()
        {
            var xml = XDocument.Load(new MemoryStream(Download("xml", "GalraNoClearinghousePayerList.xml")));
            // The root element holds a RESPONSE element, whose RESPONSE children are the payers.
            var rows = xml.Root.Element("RESPONSE").Elements("RESPONSE").Select(e => string.Join(",", Fields.Select(f => e.Element(f).Value)));
            Assert.Equal(Merged, rows);
        }

        [Fact]
        public void PdfHoldsTitleHeadersAndOneCheckedRowPerPayer()
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, Download("pdf", "GalraNoClearinghousePayerList.pdf"));
            // pdftotext with -layout keeps the columns on one line; "-" sends the text to stdout.
            using var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {file} -") { RedirectStandardOutput = true });
            var lines = pdftotext.StandardOutput.ReadToEnd().Split('\n');
            File.Delete(file);

            Assert.Contains(lines, l => l.Trim() == "Payer List");
            Assert.Single(lines, l => System.Text.RegularExpressions.Regex.IsMatch(l, "Payer Name +Payer ID +PROFESSIONAL +INSTITUTIONAL +DENTAL +ERA +ELIGIBILITY"));
            // Acme has one TRUE flag and Zeta Health four, so their rows show one and four check
            // marks.
            Assert.Equal(1, Assert.Single(lines, l => l.StartsWith("Acme Care ") && l.Contains(" A001 ")).Count(c => c == '✔'));
            Assert.Equal(4, Assert.Single(lines, l => l.StartsWith("Zeta Health ") && l.Contains(" Z002 ")).Count(c => c == '✔'));
        }

        [Fact]
        public void ExcelHoldsHeaderRowAndOneRowPerPayer()
        {
            using var xlsx = new ZipArchive(new MemoryStream(Download("excel", "GalraNoClearinghousePayerList.xlsx")));
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XDocument Part(string name) => XDocument.Load(xlsx.GetEntry(name).Open());
            var strings = Part("xl/sharedStrings.xml").Descendants(main + "t").Select(t => t.Value).ToList();
            // Each cell's value is read as an index into the shared strings list.
            var rows = Part("xl/worksheets/sheet1.xml").Descendants(main + "row")
                .Select(r => string.Join(",", r.Elements(main + "c").Select(c => strings[int.Parse(c.Value)])));

            Assert.Equal(new[] { "Payer Name,Payer ID," + string.Join(",", Fields.Skip(2)) }.Concat(Merged), rows);
        }
    }
}
