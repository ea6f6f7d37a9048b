/*
 * Builds an xlsx workbook in memory with EPPlus and returns its bytes. The single worksheet has a
 * styled header row A1:G1 and one row per payer entry starting at row 2. Column order in the loop
 * must match the header order.
 */
using API.GalraNo.com.Models;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;

namespace API.GalraNo.com.Helper
{
    public class PayerListExcelCreator
    {
        public static byte[] Create(PayerList payerList)
        {
            using (var package = new ExcelPackage())
            {
                // add a new worksheet to the empty workbook
                var worksheet = package.Workbook.Worksheets.Add("PayerList");

                //First add the headers
                worksheet.Cells["A1"].Value = "Payer Name";
                worksheet.Cells["B1"].Value = "Payer ID";
                worksheet.Cells["C1"].Value = "PROFESSIONAL";
                worksheet.Cells["D1"].Value = "INSTITUTIONAL";
                worksheet.Cells["E1"].Value = "DENTAL";
                worksheet.Cells["F1"].Value = "ERA";
                worksheet.Cells["G1"].Value = "ELIGIBILITY";

                //Set Styling Bolded
                using (var range = worksheet.Cells["A1:G1"])
                {
                    range.Style.Font.Bold = true;
                    range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    // The fill pattern is set to Solid first, since EPPlus only accepts a
                    // background colour once a pattern type is set.
                    range.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(79, 129, 189));
                    range.Style.Font.Color.SetColor(Color.White);
                }

                // EPPlus cell indexes are 1-based, so row 2, col 1 is A2, just below the header;
                // the third entry lands on row 4.
                int row = 2;
                int col = 1;
                // An empty RESPONSE array produces a sheet with the header only; a null array
                // throws here.
                foreach (var item in payerList.RESPONSE)
                {
                    worksheet.Cells[row, col].Value = item.NPAY;
                    col++;
                    // CFRM fills column B, under the "Payer ID" header; KUID is never written.
                    worksheet.Cells[row, col].Value = item.CFRM;
                    col++;
                    worksheet.Cells[row, col].Value = item.PROFESSIONAL;
                    col++;
                    worksheet.Cells[row, col].Value = item.INSTITUTIONAL;
                    col++;
                    worksheet.Cells[row, col].Value = item.DENTAL;
                    col++;
                    worksheet.Cells[row, col].Value = item.ERA;
                    col++;
                    worksheet.Cells[row, col].Value = item.ELIGIBILITY;

                    row++;
                    // Resetting col to 1 makes each entry start again in column A.
                    col = 1;
                }
                //Set Styling
                worksheet.Cells.AutoFitColumns(2);
                // GetAsByteArray saves the package to bytes before the using block disposes it.
                return package.GetAsByteArray();
            }
        }
    }
}
