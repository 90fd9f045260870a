/*
 * The abstract importer keeps a template object whose public properties, in reflection order,
 * define the columns of an import sheet. GetTemplateFile turns that object into a DataTable with
 * one column per property and one example row. AddWorksheet then writes it as an XLSX sheet with a
 * header of property names and every value stored as text. CheckFormat compares an uploaded header
 * row against the same property order. The static Parse helpers each read one cell, trim its text,
 * and turn blank or unreadable cells into null or a type default.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using Talrenia.Common.EFCore;
namespace Talrenia.Common.Excel
{
    /// <summary>
    /// Clase base con utilidades para importar Excel
    /// </summary>
    public abstract partial class ImportBase
    {
        /// <summary>
        /// Interface para las clases de importación predefinidas
        /// </summary>
        public abstract Dictionary<string, string> Run(Stream file);
        /// <summary>
        /// Plantilla (al menos 1 registro) a utilizar para definir la importación
        /// </summary>
        public IColumnFormatTemplate Example { get; set; }

        /// <summary>
        /// Derived importers pass their template here; GetTemplateFile and CheckFormat both read
        /// its runtime type, so it must be set before either is called.
        /// </summary>
        protected ImportBase(IColumnFormatTemplate example)
        {
            Example = example;
        }
        /// <summary>
        /// Generación de plantillas, históricamente generadas en en DataTable se migraron a XLSX
        /// </summary>
        public virtual byte[] GetTemplateFile(string sheetName)
        {
            byte[] array = null;
            DataTable dataTable = new DataTable();
            // The template's runtime type is used, so properties declared on a derived template
            // class also become columns.
            PropertyInfo[] properties = Example.GetType().GetProperties();
            if (properties != null)
            {
                //Adecua el datatable para que contenga todas las producidas por la clase
                foreach (PropertyInfo prop in properties)
                {
                    Type type = prop.PropertyType;
                    // DataColumn does not accept Nullable<T>, so an int? property becomes an int
                    // column, and a missing value is stored as DBNull instead.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        dataTable.Columns.Add(prop.Name, Nullable.GetUnderlyingType(type));
                    }
                    else
                    {
                        dataTable.Columns.Add(prop.Name, prop.PropertyType);
                    }
                }
                //Añade la fila, ejemplo basado en la plantilla indicada
                DataRow dataRow = dataTable.NewRow();
                // Column i matches properties[i] because the columns were added in the same loop
                // order.
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    // A DataRow cannot hold null, so null property values are stored as
                    // DBNull.Value and later appear as empty cells.
                    dataRow[i] = properties[i].GetValue(Example) ?? DBNull.Value;
                }
                dataTable.Rows.Add(dataRow);
                dataTable.AcceptChanges();

                using (XSSFWorkbook wb = new XSSFWorkbook())
                {
                    AddWorksheet(wb, dataTable, sheetName);
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Passing false keeps the MemoryStream open after writing, so ToArray can
                        // still read the bytes.
                        wb.Write(stream, false);
                        array = stream.ToArray();
                    }
                }
            }
            return array;
        }
        /// <summary>
        /// Agrega una hoja (worksheet) a un workbook con formatos adecuados, se utiliza principalmente para la generación de plantillas
        /// </summary>
        public ISheet AddWorksheet(XSSFWorkbook wb, DataTable dt, string sheetName)
        {
            ISheet sheet = wb.CreateSheet(sheetName);
            IRow rowZero = sheet.CreateRow(0);
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                // Row 0 holds the column names; data rows start at row 1, which is the layout
                // CheckFormat expects for the header.
                rowZero.CreateCell(j).SetCellValue(dt.Columns[j].ColumnName);
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                IRow dataRow = sheet.CreateRow(i + 1);

                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // Every value is written as a string cell through ToString, so numbers and
                    // dates lose their cell type and follow the current culture's formatting.
                    // DBNull becomes an empty cell.
                    dataRow.CreateCell(j).SetCellValue(dt.Rows[i][j].ToString());
                }
            }
            return sheet;
        }
        /// <summary>
        /// Expects the header row. It compares cell i, trimmed and case-sensitive, to property i's
        /// name. A missing cell compares as an empty string and fails the check, while extra
        /// columns past the last property are ignored.
        /// </summary>
        public virtual bool CheckFormat(IRow row)
        {
            PropertyInfo[] properties = Example.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                if ((row.GetCell(i, MissingCellPolicy.RETURN_BLANK_AS_NULL)?.ToString() ?? "").Trim() != properties[i].Name)
                {
                    return false;
                }
            }
            return true;
        }
        public static string? ParseString(IRow row, int column)
        {
            string? value = null;
            var cell = row.GetCell(column, MissingCellPolicy.RETURN_BLANK_AS_NULL);
            if (cell != null)
            {
                value = (cell.ToString() ?? "").Trim();
                // Only the exact uppercase text NULL is treated as null; "null" or "Null" is
                // returned as it stands.
                if (value == "NULL" || value == "")
                {
                    value = null;
                }
            }
            return value;
        }

        public static decimal? ParseDecimal(IRow row, int column, bool nullable)
        {
            decimal? value;
            var cell = row.GetCell(column, MissingCellPolicy.RETURN_BLANK_AS_NULL);
            if (cell != null)
            {
                // Numeric cells and formulas with a numeric result go through the double's string form.
                // For example, 3.5 gives "3.5" and then 3.5m; 0.0000001 prints as "1E-07", so the
                // exponent is allowed.
                if (cell.CellType == CellType.Numeric || (cell.CellType == CellType.Formula && cell.CachedFormulaResultType == CellType.Numeric))
                {
                    if (decimal.TryParse(cell.NumericCellValue.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out decimal outDecimal))
                    {
                        value = outDecimal;
                    }
                    else
                    {
                        value = null;
                    }
                }
                else
                {
                    if (decimal.TryParse((cell.ToString() ?? "").Trim(), out decimal outDecimal))
                    {
                        value = outDecimal;
                    }
                    else
                    {
                        value = null;
                    }
                }
            }
            else
            {
                value = null;
            }
            // When nullable is false, blank and unparseable cells both come back as 0, so the
            // caller cannot tell them apart from a real zero.
            if (!nullable && value == null)
            {
                value = default(decimal);
            }
            return value;
        }

        public static TKey? ParseKey<TKey>(IRow row, int column)
            where TKey : struct, IEquatable<TKey>
        {
            var value = ParseString(row, column);
            // Blank or whitespace cells return null before KeyHelper is reached.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            return KeyHelper.ParseKeyValue<TKey>(value);
        }

        public static int? ParseInteger(IRow row, int column, bool nullable)
        {
            int? value;
            var cell = row.GetCell(column, MissingCellPolicy.RETURN_BLANK_AS_NULL);
            if (cell != null)
            {
                if (cell.CellType == CellType.Numeric || (cell.CellType == CellType.Formula && cell.CachedFormulaResultType == CellType.Numeric))
                {
                    // There is no rounding: 3.0 prints as "3" and parses, but 3.5 gives "3.5",
                    // fails int.TryParse and becomes null, or 0 when nullable is false.
                    if (int.TryParse(cell.NumericCellValue.ToString(), out var outInt))
                    {
                        value = outInt;
                    }
                    else
                    {
                        value = null;
                    }
                }
                else
                {
                    if (int.TryParse((cell.ToString() ?? "").Trim(), out var outInt))
                    {
                        value = outInt;
                    }
                    else
                    {
                        value = null;
                    }
                }
            }
            else
            {
                value = null;
            }
            if (!nullable && value == null)
            {
                value = 0;
            }
            return value;
        }
        public static DateTime? ParseDate(IRow row, int column, bool nullable)
        {
            DateTime? value;
            var cell = row.GetCell(column, MissingCellPolicy.RETURN_BLANK_AS_NULL);
            if (cell != null)
            {
                // The cell's display text is parsed, not its numeric value, so the result depends
                // on what ToString yields and on the current culture's date formats.
                if (DateTime.TryParse((cell.ToString() ?? "").Trim(), out DateTime dateTime))
                {
                    value = dateTime;
                }
                else
                {
                    value = null;
                }
            }
            else
            {
                value = null;
            }
            if (!nullable && value == null)
            {
                // When nullable is false, blank and unparseable cells both become
                // DateTime.MinValue.
                value = DateTime.MinValue;
            }
            return value;
        }

        public static bool ParseBool(IRow row, int column)
        {
            bool result = false;
            var cell = row.GetCell(column, MissingCellPolicy.RETURN_BLANK_AS_NULL);
            if (cell != null)
            {
                string str = (cell.ToString() ?? "").Trim();
                // YES, Y, TRUE and T match in any letter case, and 1 matches exactly. Everything
                // else, including blanks, "0" and "NO", gives false.
                if (string.Equals("YES", str, StringComparison.OrdinalIgnoreCase)
                    || string.Equals("Y", str, StringComparison.OrdinalIgnoreCase)
                    || string.Equals("TRUE", str, StringComparison.OrdinalIgnoreCase)
                    || string.Equals("T", str, StringComparison.OrdinalIgnoreCase)
                    || str == "1")
                {
                    result = true;
                }
            }
            return result;
        }
    }
}
