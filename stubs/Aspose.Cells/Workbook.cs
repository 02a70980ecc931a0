// Stand-in for Aspose.Cells (paid licence, not served here): only the members this project calls.
// The workbook is read by NPOI (xls and xlsx).
using System.IO;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
    /// <summary>
    /// An Excel workbook (xls or xlsx), read through NPOI when it is constructed.
    /// </summary>
    public class Workbook
    {
        /// <summary>
        /// Reads the workbook in the file at <paramref name="file"/>; throws if it cannot be read as a workbook.
        /// </summary>
        public Workbook(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Load(stream);
            }
        }

        /// <summary>
        /// Reads the workbook from <paramref name="stream"/>; throws if it cannot be read as a workbook.
        /// </summary>
        public Workbook(Stream stream)
        {
            Load(stream);
        }

        /// <summary>
        /// The worksheets of the workbook, in workbook order.
        /// </summary>
        public WorksheetCollection Worksheets { get; private set; }

        private void Load(Stream stream)
        {
            IWorkbook workbook = WorkbookFactory.Create(stream);
            Worksheets = new WorksheetCollection(workbook);
        }
    }

    /// <summary>
    /// The worksheets of a <see cref="Workbook"/>.
    /// </summary>
    public class WorksheetCollection
    {
        private readonly IWorkbook workbook;

        internal WorksheetCollection(IWorkbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// The worksheet at zero-based <paramref name="index"/>.
        /// </summary>
        public Worksheet this[int index]
        {
            get { return new Worksheet(workbook.GetSheetAt(index)); }
        }
    }

    /// <summary>
    /// One worksheet of a <see cref="Workbook"/>.
    /// </summary>
    public class Worksheet
    {
        internal Worksheet(ISheet sheet)
        {
            Cells = new Cells(sheet);
        }

        /// <summary>
        /// The cells of the worksheet.
        /// </summary>
        public Cells Cells { get; private set; }
    }
}
