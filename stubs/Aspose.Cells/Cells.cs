// Stand-in for Aspose.Cells (paid licence, not served here): only the members this project calls.
// The cells are read by NPOI.
using System.Data;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
    /// <summary>
    /// The cells of one worksheet.
    /// </summary>
    public class Cells
    {
        private readonly ISheet sheet;
        private readonly DataFormatter formatter = new DataFormatter();

        internal Cells(ISheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>
        /// Zero-based index of the last row that holds a value; -1 when the sheet holds none.
        /// </summary>
        public int MaxDataRow
        {
            get
            {
                for (int r = sheet.LastRowNum; r >= 0; r--)
                {
                    IRow row = sheet.GetRow(r);
                    if (row == null)
                        continue;
                    foreach (ICell cell in row.Cells)
                    {
                        if (cell.CellType != CellType.Blank)
                            return r;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Zero-based index of the last column that holds a cell in any row; -1 when there is none.
        /// </summary>
        public int MaxColumn
        {
            get
            {
                int max = -1;
                for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row != null && row.LastCellNum - 1 > max)
                        max = row.LastCellNum - 1;
                }
                return max;
            }
        }

        /// <summary>
        /// Copies the block of <paramref name="totalRows"/> rows and <paramref name="totalColumns"/> columns that
        /// starts at (<paramref name="firstRow"/>, <paramref name="firstColumn"/>) into a DataTable of string
        /// columns, each cell as it is displayed (a formula as the value saved with it). When <paramref name="exportColumnName"/> is
        /// true, the first row of the block names the columns and the other rows are the data; otherwise the
        /// columns get default names. A missing cell is left DBNull.
        /// </summary>
        public DataTable ExportDataTableAsString(int firstRow, int firstColumn, int totalRows, int totalColumns, bool exportColumnName)
        {
            DataTable table = new DataTable();
            for (int c = 0; c < totalColumns; c++)
            {
                string name = exportColumnName ? CellText(firstRow, firstColumn + c) : null;
                table.Columns.Add(name, typeof(string));
            }

            for (int r = exportColumnName ? firstRow + 1 : firstRow; r < firstRow + totalRows; r++)
            {
                DataRow dataRow = table.NewRow();
                for (int c = 0; c < totalColumns; c++)
                {
                    string text = CellText(r, firstColumn + c);
                    if (text != null)
                        dataRow[c] = text;
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>
        /// The displayed text of a cell, or null when the cell does not exist.
        /// </summary>
        private string CellText(int rowIndex, int columnIndex)
        {
            ICell cell = sheet.GetRow(rowIndex)?.GetCell(columnIndex);
            if (cell == null)
                return null;
            if (cell.CellType != CellType.Formula)
                return formatter.FormatCellValue(cell);

            // A formula gives the value saved with it in the file (NPOI's formula evaluator fails under Mono).
            switch (cell.CachedFormulaResultType)
            {
                case CellType.Numeric:
                    return formatter.FormatRawCellContents(cell.NumericCellValue, cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString());
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Error:
                    return FormulaError.ForInt(cell.ErrorCellValue).String;
                default:
                    return "";
            }
        }
    }
}
