using System;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using ObmeLix.Common;
using ObmeLix.Setting;
using Xunit;

namespace ObmeLix.Tests
{
    public class OfficeCompareTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obmelix-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static TLLibOfficeCompare Office(bool enable)
        {
            // Each handler's constructor splits its own list, so all three are set; ".XLSX" is
            // stored as "xlsx".
            var system = new SystemSettingData { MSOfficeEnable = enable, MSOfficeWordExts = "doc,docx", MSOfficeExcelExts = "xls,.XLSX", MSOfficePowerPointExts = "ppt,pptx" };
            return new TLLibOfficeCompare(new UserSettingData(), system);
        }

        private string Book(string name, double qty)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Parts");
            var head = sheet.CreateRow(0);
            head.CreateCell(0).SetCellValue("name");
            head.CreateCell(1).SetCellValue("qty");
            var row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue("bolt");
            row.CreateCell(1).SetCellValue(qty);
            string path = Path.Combine(folder, name);
            using (var file = File.Create(path))
                book.Write(file);
            return path;
        }

        [Fact]
        public void ExcelCellChangeIsTheOnlyDiff()
        {
            TLDiffText[] diffs = Office(true).Compare(Book("a.xlsx", 10), Book("b.xlsx", 12));

            // Sheet name, then the cells of each row separated by four spaces, one row a line;
            // both texts are rebuilt from the pieces, old = equal + deleted, new = equal + added.
            // The closing newline leaves an empty last line, which the diff ends with "\n".
            string nl = Environment.NewLine;
            Func<string, string> text = qty => "Parts" + nl + "name    qty    " + nl + "bolt    " + qty + "    " + nl + "\n";
            Assert.Equal(text("10"), string.Concat(diffs.Where(d => d.Status != DiffStatus.eAdd).Select(d => d.Text)));
            Assert.Equal(text("12"), string.Concat(diffs.Where(d => d.Status != DiffStatus.eDelete).Select(d => d.Text)));
            // Only the changed digit of the qty cell differs.
            Assert.Equal(new[] { "0", "2" }, diffs.Where(d => d.Status != DiffStatus.eEqual).Select(d => d.Text).OrderBy(t => t));
            // An upper-case extension, which the list accepts, is read in the same format.
            Assert.Equal(diffs.Select(d => d.Text), Office(true).Compare(Book("c.XLSX", 10), Book("d.xlsx", 12)).Select(d => d.Text));
        }

        [Fact]
        public void OnlyExcelPairsAreCompared()
        {
            TLLibOfficeCompare office = Office(true);
            string book = Book("a.xlsx", 1);

            Assert.True(office.IsCompare(".xlsx"));
            // Word and PowerPoint files are opened, never compared as text.
            Assert.False(office.IsCompare(".docx"));
            Assert.True(office.IsOpen(".docx"));
            Assert.Null(office.Compare(book, Path.Combine(folder, "b.docx")));
            Assert.False(Office(false).IsCompare(".xlsx"));

            // Without Excel the side-by-side view is not opened and the error is kept.
            Error.Init();
            Assert.False(office.Open(book, book));
            Assert.Contains("not registered", Error.GetMessageText());
        }
    }
}
