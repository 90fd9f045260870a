/*
 * Tests for ImportBase that use ItemTemplate and ItemImporter as a small concrete template and
 * importer. The Row helper builds single rows from plain values. TemplateSheet reopens the bytes
 * from GetTemplateFile as a workbook, and Cells turns cells into comparable strings. Together
 * these cover the generated template, AddWorksheet, the header check, each cell reader on text,
 * numeric, formula, blank and bad cells, key parsing, and a full Run over a filled-in template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Talrenia.Common.Excel;
using Xunit;

namespace Talrenia.Common.Tests
{
    /// <summary>
    /// Six properties give six header columns in declaration order; Note has no initializer, so its
    /// example cell is expected to be empty.
    /// </summary>
    public class ItemTemplate : IColumnFormatTemplate
    {
        public int? Id { get; set; } = 7;
        public string Name { get; set; } = "Bolt";
        public decimal Price { get; set; } = 2.5m;
        public DateTime Due { get; set; } = new DateTime(2026, 3, 1);
        public bool Active { get; set; } = true;
        public string? Note { get; set; }
    }

    /// <summary>
    /// The result key is the row index as text, and each value joins five parsed columns with '|';
    /// Note is not read.
    /// </summary>
    public class ItemImporter : ImportBase
    {
        public ItemImporter() : base(new ItemTemplate()) { }

        public override Dictionary<string, string> Run(Stream file)
        {
            var result = new Dictionary<string, string>();
            // Only the first sheet is read.
            ISheet sheet = new XSSFWorkbook(file).GetSheetAt(0);
            if (!CheckFormat(sheet.GetRow(0)))
            {
                result["header"] = "mismatch";
                return result;
            }
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                result[i.ToString()] = $"{ParseKey<int>(row, 0)}|{ParseString(row, 1)}|{ParseDecimal(row, 2, true)}|{ParseDate(row, 3, true):yyyy-MM-dd}|{ParseBool(row, 4)}";
            }
            return result;
        }
    }

    public class ImportBaseTests
    {
        /// <summary>
        /// Expected header: the template's property names in declaration order.
        /// </summary>
        private static readonly string[] Header = { "Id", "Name", "Price", "Due", "Active", "Note" };

        // One row on a new sheet: a string is a text cell, a double a numeric cell, null no cell.
        private static IRow Row(params object?[] values)
        {
            // Every call uses a new workbook, so rows from separate calls share nothing.
            IRow row = new XSSFWorkbook().CreateSheet("s").CreateRow(0);
            for (int i = 0; i < values.Length; i++)
            {
                // A null value, or any type other than string or double, creates no cell, which
                // leaves that column missing.
                if (values[i] is string text)
                {
                    row.CreateCell(i).SetCellValue(text);
                }
                else if (values[i] is double number)
                {
                    row.CreateCell(i).SetCellValue(number);
                }
            }
            return row;
        }

        /// <summary>
        /// Round trip: template bytes are reopened as a workbook and the sheet is looked up by the
        /// name passed in.
        /// </summary>
        private static ISheet TemplateSheet() =>
            new XSSFWorkbook(new MemoryStream(new ItemImporter().GetTemplateFile("Items"))).GetSheet("Items");

        [Fact]
        public void TemplateHoldsHeaderAndExampleAsText()
        {
            ISheet sheet = TemplateSheet();
            Assert.Equal(Header, Cells(sheet.GetRow(0), 6));
            // Every example value is expected as text, including the int in column 0. The date
            // uses DateTime.ToString in the current culture, and the null Note becomes "".
            Assert.Equal(new[] { "7", "Bolt", "2.5", new DateTime(2026, 3, 1).ToString(), "True", "" }, Cells(sheet.GetRow(1), 6));
            Assert.Equal(CellType.String, sheet.GetRow(1).GetCell(0).CellType);
        }

        [Fact]
        public void AddWorksheetWritesColumnsAndRows()
        {
            var table = new DataTable();
            table.Columns.Add("Code", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            table.Rows.Add("A", 1);
            table.Rows.Add("B", DBNull.Value);
            ISheet sheet = new ItemImporter().AddWorksheet(new XSSFWorkbook(), table, "Data");
            Assert.Equal("Data", sheet.SheetName);
            Assert.Equal(new[] { "Code", "Qty" }, Cells(sheet.GetRow(0), 2));
            Assert.Equal(new[] { "A", "1" }, Cells(sheet.GetRow(1), 2));
            Assert.Equal(new[] { "B", "" }, Cells(sheet.GetRow(2), 2));
        }

        [Fact]
        public void CheckFormatAcceptsTheTemplateHeader()
        {
            Assert.True(new ItemImporter().CheckFormat(TemplateSheet().GetRow(0)));
        }

        /// <summary>
        /// " Name " passes, so spaces around a name are ignored, and an extra trailing column is
        /// allowed. "name" fails because case counts, a missing column fails, and swapped columns
        /// fail.
        /// </summary>
        [Theory]
        [InlineData(true, "Id", " Name ", "Price", "Due", "Active", "Note", "Extra")]
        [InlineData(false, "Id", "name", "Price", "Due", "Active", "Note")]
        [InlineData(false, "Id", "Name", "Price", "Due", "Active")]
        [InlineData(false, "Name", "Id", "Price", "Due", "Active", "Note")]
        public void CheckFormatComparesEachColumnInOrder(bool expected, params string[] header)
        {
            Assert.Equal(expected, new ItemImporter().CheckFormat(Row(header)));
        }

        [Fact]
        public void CellReadersReadTheExampleRow()
        {
            // The example row stores everything as text, so each reader parses text here: "2.5"
            // becomes 2.5m and "7" becomes 7.
            IRow row = TemplateSheet().GetRow(1);
            Assert.Equal("Bolt", ImportBase.ParseString(row, 1));
            Assert.Equal(2.5m, ImportBase.ParseDecimal(row, 2, true));
            Assert.Equal(7, ImportBase.ParseInteger(row, 0, true));
            Assert.Equal(new DateTime(2026, 3, 1), ImportBase.ParseDate(row, 3, true));
            Assert.True(ImportBase.ParseBool(row, 4));
        }

        [Fact]
        public void CellReadersReadNumericCells()
        {
            // 3.5 reads as a decimal, but ParseInteger returns null for it rather than truncating,
            // while 3.0 gives 3.
            IRow row = Row(3.5, 3.0);
            Assert.Equal(3.5m, ImportBase.ParseDecimal(row, 0, true));
            Assert.Equal(3, ImportBase.ParseInteger(row, 1, true));
            Assert.Null(ImportBase.ParseInteger(row, 0, true));
            // Formula cells: a numeric result is read, a text or error result gives null.
            row.CreateCell(2).SetCellFormula("1+2");
            // SetCellValue on a formula cell sets its cached result, which the readers use.
            row.GetCell(2).SetCellValue(3.0);
            row.CreateCell(3).SetCellFormula("\"a\"&\"b\"");
            row.GetCell(3).SetCellValue("ab");
            row.CreateCell(4).SetCellFormula("1/0");
            row.GetCell(4).SetCellErrorValue(FormulaError.DIV0.Code);
            Assert.Equal(3m, ImportBase.ParseDecimal(row, 2, true));
            Assert.Equal(3, ImportBase.ParseInteger(row, 2, true));
            // Columns 3 and 4 stay Formula cells, and a text or error result gives null from both
            // readers.
            foreach (int column in new[] { 3, 4 })
            {
                Assert.Equal(CellType.Formula, row.GetCell(column).CellType);
                Assert.Null(ImportBase.ParseDecimal(row, column, true));
                Assert.Null(ImportBase.ParseInteger(row, column, true));
            }
        }

        [Fact]
        public void ParseDecimalReadsNumericCellsPrintedWithAnExponent()
        {
            // The default text for these doubles uses an exponent, yet the exact decimals are
            // expected.
            IRow row = Row(0.0000001, 1E+20);
            Assert.Equal(0.0000001m, ImportBase.ParseDecimal(row, 0, true));
            Assert.Equal(100000000000000000000m, ImportBase.ParseDecimal(row, 1, true));
        }

        [Fact]
        public void CellReadersTurnBlankAndUnreadableIntoNullOrDefault()
        {
            // Column 0 has no cell, 1 is whitespace, 2 is non-numeric, 3 is the text "NULL" and 4
            // is padded text.
            IRow row = Row(null, "  ", "abc", "NULL", " x ");
            // Passing true gives null, and passing false gives 0, 0 or DateTime.MinValue.
            foreach (int column in new[] { 0, 1, 2 })
            {
                Assert.Null(ImportBase.ParseDecimal(row, column, true));
                Assert.Null(ImportBase.ParseInteger(row, column, true));
                Assert.Null(ImportBase.ParseDate(row, column, true));
                Assert.Equal(0m, ImportBase.ParseDecimal(row, column, false));
                Assert.Equal(0, ImportBase.ParseInteger(row, column, false));
                Assert.Equal(DateTime.MinValue, ImportBase.ParseDate(row, column, false));
            }
            // For ParseString, a missing cell, whitespace only and "NULL" all give null; other
            // text comes back trimmed.
            Assert.Null(ImportBase.ParseString(row, 0));
            Assert.Null(ImportBase.ParseString(row, 1));
            Assert.Null(ImportBase.ParseString(row, 3));
            Assert.Equal("x", ImportBase.ParseString(row, 4));
        }

        [Fact]
        public void ParseBoolKnowsItsTrueTexts()
        {
            // Only the first five texts count as true; "on", "NO", "0", empty text and a missing
            // cell are all false.
            IRow row = Row("yes", "Y", "true", "t", "1", "0", "NO", "", "on", null);
            for (int i = 0; i < 5; i++)
            {
                Assert.True(ImportBase.ParseBool(row, i));
            }
            for (int i = 5; i < 10; i++)
            {
                Assert.False(ImportBase.ParseBool(row, i));
            }
        }

        [Fact]
        public void ParseKeyReadsKeysAndNullForBlankOrUnreadable()
        {
            var guid = Guid.NewGuid();
            // " 42 " parses as int 42 once trimmed, but not as a Guid. "4x2" gives null, and the
            // numeric cell 42.0 reads as long 42.
            IRow row = Row(" 42 ", guid.ToString(), null, "4x2", 42.0);
            Assert.Equal(42, ImportBase.ParseKey<int>(row, 0));
            Assert.Equal(guid, ImportBase.ParseKey<Guid>(row, 1));
            Assert.Null(ImportBase.ParseKey<int>(row, 2));
            Assert.Null(ImportBase.ParseKey<int>(row, 3));
            Assert.Null(ImportBase.ParseKey<Guid>(row, 0));
            Assert.Equal(42L, ImportBase.ParseKey<long>(row, 4));
        }

        [Fact]
        public void RunImportsAFilledInTemplate()
        {
            var importer = new ItemImporter();
            // The template's example row comes back as the one data row, keyed "1", with the date
            // formatted as yyyy-MM-dd.
            var result = importer.Run(new MemoryStream(importer.GetTemplateFile("Items")));
            Assert.Equal(new Dictionary<string, string> { ["1"] = "7|Bolt|2.5|2026-03-01|True" }, result);
        }

        private static string[] Cells(IRow row, int count)
        {
            var cells = new string[count];
            for (int i = 0; i < count; i++)
            {
                cells[i] = row.GetCell(i)?.ToString() ?? "<none>";
            }
            return cells;
        }
    }
}
