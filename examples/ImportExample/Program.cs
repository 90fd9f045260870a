/*
 * Command-line example that either writes the import template for ProductTemplate to a file or
 * reads a workbook with ProductImporter and prints one line per result entry. In "template" mode
 * the template bytes go straight to disk. In "import" mode, Run reads the first sheet and checks
 * its header row against the template. It then parses each data row's cells and returns a
 * dictionary keyed by row, which is printed in the order enumeration gives. The exit code is 1 for
 * bad usage and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Talrenia.Common.Excel;

// Exactly two arguments are accepted: a mode that must be "template" or "import", then a file
// path.
if (args.Length != 2 || (args[0] != "template" && args[0] != "import"))
{
    Console.Error.WriteLine("usage: ImportExample template|import FILE");
    return 1;
}
var importer = new ProductImporter();
if (args[0] == "template")
{
    // The argument names the sheet inside the generated workbook; the tests read the template back
    // by that sheet name.
    File.WriteAllBytes(args[1], importer.GetTemplateFile("Products"));
    return 0;
}
using (FileStream file = File.OpenRead(args[1]))
{
    foreach (var entry in importer.Run(file))
    {
        // Keys are either "header" for a rejected file or "row N" with the spreadsheet's own row
        // number.
        Console.WriteLine($"{entry.Key}: {entry.Value}");
    }
}
return 0;

/// <summary>
/// Plantilla de ejemplo: cada propiedad es una columna de la hoja
/// </summary>
public class ProductTemplate : IColumnFormatTemplate
{
    /// <summary>
    /// These initializers are the example values; the tests expect the template's second row to
    /// hold such values as text.
    /// </summary>
    public int? Id { get; set; } = 1;
    public string Name { get; set; } = "Widget";
    public decimal Price { get; set; } = 9.99m;
    public DateTime Released { get; set; } = new DateTime(2026, 1, 31);
    public bool Active { get; set; } = true;
}

/// <summary>
/// Importador de ejemplo: lee cada fila de datos con los Parse de ImportBase
/// </summary>
public class ProductImporter : ImportBase
{
    /// <summary>
    /// The template instance passed to the base defines the expected columns, one per public
    /// property, in declaration order.
    /// </summary>
    public ProductImporter() : base(new ProductTemplate()) { }

    public override Dictionary<string, string> Run(Stream file)
    {
        var result = new Dictionary<string, string>();
        using (var workbook = new XSSFWorkbook(file))
        {
            ISheet sheet = workbook.GetSheetAt(0);
            // A mismatched header stops the import, so the result holds only the "header" entry
            // and no rows are read.
            if (!CheckFormat(sheet.GetRow(0)))
            {
                result["header"] = "the header does not match the template";
                return result;
            }
            // Row index 0 is the header, and LastRowNum is the last row index, inclusive.
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row == null)
                {
                    continue;
                }
                // Only Id, Price and Released are checked; passing true makes blank or unreadable
                // cells come back as null instead of a default.
                int? id = ParseKey<int>(row, 0);
                decimal? price = ParseDecimal(row, 2, true);
                DateTime? released = ParseDate(row, 3, true);
                var wrong = new List<string>();
                if (id == null)
                {
                    wrong.Add("Id");
                }
                if (price == null)
                {
                    wrong.Add("Price");
                }
                if (released == null)
                {
                    wrong.Add("Released");
                }
                // Rows are numbered as the spreadsheet shows them, from 1.
                result[$"row {i + 1}"] = wrong.Count > 0
                    ? "wrong value in " + string.Join(", ", wrong)
                    : $"Id={id} Name={ParseString(row, 1)} Price={price} Released={released:yyyy-MM-dd} Active={ParseBool(row, 4)}";
            }
        }
        return result;
    }
}
