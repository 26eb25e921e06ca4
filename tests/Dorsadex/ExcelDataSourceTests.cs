/*
 * Checks reading a spreadsheet workbook as a data source. Workbook builds an in-memory .xlsx zip
 * package with the five parts a one-sheet workbook needs: content types, package relationships,
 * the workbook, its relationships and the sheet. Source wraps a sheet that has a header row, a
 * full row, an all-empty row and a row with a missing cell. The tests show that the header names
 * the columns and that empty rows are skipped. They also show that blank cells read as null, that
 * each sheet is a category, and how error contexts cite the file, sheet, row and column.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Security;
using Dorsadex;
using Dorsadex.Excel;
using Xunit;

namespace Tests.Dorsadex
{
    public class ExcelDataSourceTests
    {
        /// <summary>A minimal .xlsx: one sheet, cells as inline strings or numbers (null leaves a cell out).</summary>
        internal static MemoryStream Workbook(string sheetName, params object[][] rows)
        {
            var sheet = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            for (var r = 0; r < rows.Length; r++)
            {
                // Spreadsheet rows are numbered from 1, so array row 0 becomes row 1.
                sheet.Append($"<row r=\"{r + 1}\">");
                for (var c = 0; c < rows[r].Length; c++)
                {
                    // The column letter is 'A' plus the index, so index 0 of row 0 is A1. Only
                    // single letters are produced, which covers 26 columns.
                    var cell = $"{(char)('A' + c)}{r + 1}";
                    // Strings go in as inline strings, which avoids a shared-strings part, and are
                    // XML-escaped so characters such as & and < stay valid.
                    if (rows[r][c] is string s) sheet.Append($"<c r=\"{cell}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(s)}</t></is></c>");
                    else if (rows[r][c] != null) sheet.Append($"<c r=\"{cell}\"><v>{rows[r][c]}</v></c>");
                }
                sheet.Append("</row>");
            }
            sheet.Append("</sheetData></worksheet>");

            var stream = new MemoryStream();
            // leaveOpen is true so that disposing the archive finishes the zip but keeps the
            // memory stream readable.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                void Part(string name, string xml)
                {
                    // Each entry's writer is disposed before the next entry is created, since an
                    // archive in Create mode allows only one open entry stream at a time.
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(xml);
                }
                Part("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                Part("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Part("xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                    $"<sheets><sheet name=\"{sheetName}\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Part("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                Part("xl/worksheets/sheet1.xml", sheet.ToString());
            }
            // Rewinds the stream so reading starts at the beginning of the zip.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// The file path is used only in error contexts, as the last test shows.
        /// </summary>
        private static ExcelDataSource Source() => new ExcelDataSource("core/things.xlsx", Workbook("Things",
            new object[] { "ID", "Name", "Weight" },
            new object[] { "ore", "Ore", 0.5 },
            new object[] { null, null, null },
            new object[] { "gas", null, 2 }));

        [Fact]
        public void FirstRowNamesTheColumnsOfTheRowsAfterIt()
        {
            var rows = DataSources.Data(Source(), "Things").ToList();

            Assert.Equal(2, rows.Count);
            Assert.Equal("Ore", rows[0]["Name"]);
            // The numeric cell 0.5 comes back as the text "0.5".
            Assert.Equal("0.5", rows[0]["Weight"]);
            // Name is a header column, so Has is true even though gas's cell is absent; its value
            // reads as null.
            Assert.True(rows[1].Has("Name"));
            Assert.Null(rows[1]["Name"]);
            Assert.False(rows[1].Has("Colour"));
        }

        [Fact]
        public void EachSheetIsACategory()
        {
            var source = Source();

            Assert.Equal(new[] { "Things" }, source.Categories);
            Assert.True(source.HasData("Things"));
            // An unknown sheet gives an empty sequence rather than an error.
            Assert.Empty(DataSources.Data(source, "Others"));
        }

        [Fact]
        public void ErrorContextNamesFileSheetRowAndColumnAndOverrideIDReplacesTheID()
        {
            var row = DataSources.Data(Source(), "Things").Last();

            // Row 4 is the sheet row: header 1, ore 2, blank 3, gas 4. So the numbering counts the
            // skipped blank row.
            Assert.Equal("core/things.xlsx, sheet 'Things', row 4 (ID 'gas'), column 'Weight'", row.ErrorContext("Weight"));
            row.OverrideID("air");
            Assert.Equal("air", row.ID());
        }
    }
}
