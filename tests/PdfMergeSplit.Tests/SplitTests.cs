/*
 * Checks the split helpers of PdfExtractorUtility on generated PDFs whose pages differ in size.
 * Because of this, every output page can be traced back to its source page by Sizes alone.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfMergeSplit.Help;
using PdfMergeSplit.Model;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace PdfMergeSplit.Tests
{
    public class SplitTests : PdfTestBase
    {
        [Fact]
        public void ExtractPagesKeepsTheRangeAsItIs()
        {
            var source = MakePdf("five", new Rectangle(100, 200), new Rectangle(110, 210), new Rectangle(120, 220).Rotate(), new Rectangle(130, 230), new Rectangle(140, 240));
            var output = Path.Combine(Folder, "five_2-4 .pdf");

            PdfExtractorUtility.ExtractPages(source, output, 2, 4);

            // Pages 2 to 4 come through in order. The third source page is turned, so it still
            // shows as 220x120 and keeps its rotation of 90.
            Assert.Equal(new[] { "110x210", "220x120", "130x230" }, Sizes(output));
            using (var reader = new PdfReader(output))
            {
                Assert.Equal(90, reader.GetPageRotation(2));
            }
        }

        [Fact]
        public async Task SplitByPageWritesEveryPageToItsOwnFile()
        {
            var pdf = new PdfFileDetail { FilePath = MakePdf("Report", new Rectangle(100, 200), new Rectangle(110, 210), new Rectangle(120, 220)), FileName = "Report" };

            await PdfExtractorUtility.SplitPDFByPage(pdf.FilePath, Folder, pdf);

            // Each part is named from FileName and its page number, with a space before the
            // extension.
            Assert.Equal(new[] { "100x200" }, Sizes(Path.Combine(Folder, "Report_1 .pdf")));
            Assert.Equal(new[] { "110x210" }, Sizes(Path.Combine(Folder, "Report_2 .pdf")));
            Assert.Equal(new[] { "120x220" }, Sizes(Path.Combine(Folder, "Report_3 .pdf")));
            Assert.Equal(100, pdf.Progress);
        }
    }
}
