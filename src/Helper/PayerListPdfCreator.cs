using API.GalraNo.com.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;

namespace API.GalraNo.com.Helper
{
    /// <summary>
    /// Builds a PDF document of the payer list.
    /// </summary>
    public class PayerListPdfCreator
    {
        private const int ColumnCount = 7;

        /// <summary>
        /// Builds the PDF with a logo and title on the first page and the payer table from the
        /// second page on.
        /// </summary>
        public static byte[] CreatePdf(PayerList payerList, string imgPath)
        {
            //Create Logo
            var logo = Image.GetInstance(imgPath);
            logo.ScalePercent(50f);
            logo.Alignment = Element.ALIGN_MIDDLE;

            using (var memoryStream = new MemoryStream())
            {
                var doc = new iTextSharp.text.Document();
                PdfWriter.GetInstance(doc, memoryStream);

                //Create Table
                PdfPTable table = new PdfPTable(ColumnCount);
                table.HeaderRows = 1;//<-- Keeps the headers at the top for muliple pages
                iTextSharp.text.Font boldTable = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 6, iTextSharp.text.Font.BOLD);

                //Create Head Cell
                var headerCell = new PdfPCell(new iTextSharp.text.Phrase("Payer Name", boldTable));
                headerCell.Colspan = 1;
                headerCell.BackgroundColor = iTextSharp.text.BaseColor.LightGray;
                table.AddCell(headerCell);

                //Apply Adjustments to the Reusable Cell
                headerCell.Phrase = new iTextSharp.text.Phrase("Payer ID", boldTable);
                table.AddCell(headerCell);

                //Apply Adjustments to the Reusable Cell
                headerCell.Phrase = new iTextSharp.text.Phrase("PROFESSIONAL", boldTable);
                table.AddCell(headerCell);

                //Apply Adjustments to the Reusable Cell
                headerCell.Phrase = new iTextSharp.text.Phrase("INSTITUTIONAL", boldTable);
                table.AddCell(headerCell);

                //Apply Adjustments to the Reusable Cell
                headerCell.Phrase = new iTextSharp.text.Phrase("DENTAL", boldTable);
                table.AddCell(headerCell);

                //Apply Adjustments to the Reusable Cell
                headerCell.Phrase = new iTextSharp.text.Phrase("ERA", boldTable);
                table.AddCell(headerCell);

                //Apply Adjustments to the Reusable Cell
                headerCell.Phrase = new iTextSharp.text.Phrase("ELIGIBILITY", boldTable);
                table.AddCell(headerCell);

                //Define Styling Before Loop
                var cellTable = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 6, iTextSharp.text.Font.NORMAL);
                // Flag cells use this font, and SetupCell supplies its marker character.
                var cellTable2 = new iTextSharp.text.Font(iTextSharp.text.Font.ZAPFDINGBATS, 6, iTextSharp.text.Font.NORMAL);

                //Create Cell Holder
                var bodyCell = new PdfPCell(new iTextSharp.text.Phrase(""))
                {
                    Colspan = 1,//<-- No Spanning for Body Data
                    HorizontalAlignment = PdfPCell.ALIGN_CENTER //<--Handles the centering of the following check marks
                };

                //Loop through PayerList
                foreach (var item in payerList.RESPONSE)
                {
                    table.AddCell(new PdfPCell(new iTextSharp.text.Phrase(item.NPAY, cellTable)) { Colspan = 1 });
                    table.AddCell(new PdfPCell(new iTextSharp.text.Phrase(item.CFRM, cellTable)) { Colspan = 1 });

                    //Apply Adjustments to the Reusable Cell
                    bodyCell.Phrase = new iTextSharp.text.Phrase(SetupCell(item.PROFESSIONAL), cellTable2);
                    table.AddCell(bodyCell);

                    //Apply Adjustments to the Reusable Cell
                    bodyCell.Phrase = new iTextSharp.text.Phrase(SetupCell(item.INSTITUTIONAL), cellTable2);
                    table.AddCell(bodyCell);

                    //Apply Adjustments to the Reusable Cell
                    bodyCell.Phrase = new iTextSharp.text.Phrase(SetupCell(item.DENTAL), cellTable2);
                    table.AddCell(bodyCell);

                    //Apply Adjustments to the Reusable Cell
                    bodyCell.Phrase = new iTextSharp.text.Phrase(SetupCell(item.ERA), cellTable2);
                    table.AddCell(bodyCell);

                    //Apply Adjustments to the Reusable Cell
                    bodyCell.Phrase = new iTextSharp.text.Phrase(SetupCell(item.ELIGIBILITY), cellTable2);
                    table.AddCell(bodyCell);
                }

                //Page Title
                var title = new Paragraph("Payer List", new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 18, iTextSharp.text.Font.NORMAL));
                title.Alignment = Element.ALIGN_CENTER;

                // Content can only be added between Open and Close.
                doc.Open();
                doc.Add(logo);
                doc.Add(title);
                // Forces the table to start on a new page after the logo and title.
                doc.NewPage();
                doc.Add(table);

                // Close finishes writing the PDF into the stream. The bytes are incomplete before
                // this call.
                doc.Close();
                //End Table Creation

                //Return the document as a byte array to the client
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// payerType must not be null. The check is case-sensitive, so only an upper-case T gives
        /// the marker, and anything else gives a blank cell.
        /// </summary>
        private static string SetupCell(string payerType)
        {
            return (payerType.Contains("T")) ? "4" : " ";
        }
    }
}
