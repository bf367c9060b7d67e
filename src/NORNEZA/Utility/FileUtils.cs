/*
 * Opens the workbook with NPOI's WorkbookFactory, which detects .xls or .xlsx, and copies each
 * requested sheet into a string-only DataTable. Its columns F1, F2 and so on follow sheet columns
 * A, B and so on. No row is treated as a header.
 */
using System.Data;
using NPOI.SS.UserModel;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 文件读取
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// 读取 Excel 工作簿（.xls 或 .xlsx）：sheets 的键为工作表序号，值为第一行数据的行号（从 0 起）；
        /// 每个工作表成为一个 DataTable，单元格按显示的文本读取，全空的行略去
        /// </summary>
        public static DataSet ReadExcelByOledb(string filePath, Dictionary<int, int> sheets)
        {
            var dataSet = new DataSet();
            var formatter = new DataFormatter();
            using var stream = File.OpenRead(filePath);
            using var workbook = WorkbookFactory.Create(stream);
            foreach (var sheetRow in sheets)
            {
                // GetSheetAt throws when the index is beyond the workbook's sheets.
                var sheet = workbook.GetSheetAt(sheetRow.Key);
                var rows = new List<string[]>();
                // The loop includes LastRowNum, which is the zero-based index of the last row.
                for (int i = sheetRow.Value; i <= sheet.LastRowNum; i++)
                {
                    var row = sheet.GetRow(i);
                    // Rows that were never created come back null, and rows with no cells report
                    // LastCellNum as -1. Both are skipped.
                    if (row == null || row.LastCellNum <= 0)
                        continue;
                    // LastCellNum is one past the last cell, so cells 0 to LastCellNum-1 keep
                    // their column positions. Missing cells become empty strings, and formulas are
                    // not evaluated.
                    var values = Enumerable.Range(0, row.LastCellNum).Select(c => formatter.FormatCellValue(row.GetCell(c)).Trim()).ToArray();
                    if (values.Any(e => e.Length > 0))
                        rows.Add(values);
                }
                var table = dataSet.Tables.Add(sheet.SheetName);
                // The width is that of the longest kept row. A sheet with no kept rows gives a
                // table with no columns.
                int columns = rows.Count == 0 ? 0 : rows.Max(e => e.Length);
                for (int c = 0; c < columns; c++)
                    table.Columns.Add("F" + (c + 1));
                // Short rows are padded with empty strings. For example, kept rows of 3 and 5
                // cells give columns F1 to F5, and the first row gets two trailing empty values.
                foreach (var values in rows)
                    table.Rows.Add(values.Concat(Enumerable.Repeat(string.Empty, columns - values.Length)).ToArray());
            }
            return dataSet;
        }
    }
}
