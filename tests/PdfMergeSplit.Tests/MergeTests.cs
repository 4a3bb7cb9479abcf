/*
 * Checks both merge modes of PdfExtractorUtility on small generated PDFs. It reads back each
 * output's page sizes, and for scaled pages it also reads the transform matrix written into the
 * page content.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfMergeSplit.Help;
using PdfMergeSplit.Model;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PdfMergeSplit.Tests
{
    public class MergeTests : PdfTestBase
    {
        /// <summary>
        /// Three pages across two files. The second file's only page is turned a quarter, so it
        /// shows as 220x120.
        /// </summary>
        private List<PdfFileDetail> TwoFiles()
        {
            return new List<PdfFileDetail>
            {
                new PdfFileDetail { FilePath = MakePdf("a", new Rectangle(100, 200), new Rectangle(110, 210)) },
                new PdfFileDetail { FilePath = MakePdf("b", new Rectangle(120, 220).Rotate()) }
            };
        }

        [Fact]
        public async Task MergeIntoOneKeepsEveryPageInOrder()
        {
            var pdfs = TwoFiles();
            var output = Path.Combine(Folder, "merged.pdf");

            await PdfExtractorUtility.MergePDFFilesToMultiple(pdfs, output, null);

            // With no rectangle the pages are copied unchanged, so the turned page keeps its shown
            // size of 220x120.
            Assert.Equal(new[] { "100x200", "110x210", "220x120" }, Sizes(output));
            Assert.All(pdfs, pdf => Assert.Equal(100, pdf.Progress));
        }

        [Fact]
        public async Task MergeIntoOneFitsEveryPageCentredOnSheetsOfTheChosenSize()
        {
            var pdfs = TwoFiles();
            var a4 = Path.Combine(Folder, "a4.pdf");
            var first = Path.Combine(Folder, "first.pdf");

            await PdfExtractorUtility.MergePDFFilesToMultiple(pdfs, a4, PageSize.A4);
            // The second file's page, read with its rotation, gives a 220x120 sheet for every
            // page.
            await PdfExtractorUtility.MergePDFFilesToMultiple(pdfs, first, PdfExtractorUtility.GetPdfRectangle(pdfs[1].FilePath));

            Assert.Equal(new[] { "595x842", "595x842", "595x842" }, Sizes(a4));
            Assert.Equal(new[] { "220x120", "220x120", "220x120" }, Sizes(first));
            // 100x200 scaled by 842/200 and moved right to the middle; the page turned a quarter
            // clockwise is drawn turned, its lower left corner at the top left.
            Assert.Contains("4.21 0 0 4.21 87 0 cm", Content(a4, 1));
            Assert.Contains("0 -2.7 2.7 0 0 583.27 cm", Content(a4, 3));
        }

        [Fact]
        public async Task SeveralPagesGoOntoSheetsOfTheFirstPageSize()
        {
            var pdf = new PdfFileDetail { FilePath = MakePdf("five", new Rectangle(100, 200), new Rectangle(110, 210), new Rectangle(120, 220), new Rectangle(130, 230), new Rectangle(140, 240)) };
            var output = Path.Combine(Folder, "sheets.pdf");

            await PdfExtractorUtility.MergePDFMultiplePagesToSingle(pdf, output, 2);

            // A count of 2 gives 2 columns and 1 row. The five pages fill cells 0,1 / 0,1 / 0,
            // which makes three sheets.
            Assert.Equal(new[] { "100x200", "100x200", "100x200" }, Sizes(output));
            Assert.Equal(100, pdf.Progress);
            // Two columns of 50x200: each page is scaled to its cell's width and centred in it.
            Assert.Contains("0.5 0 0 0.5 0 50 cm", Content(output, 1));
            // Page two (110x210) takes the scale min(50/110, 200/210) = 0.45455 and lands in the
            // right cell at x 50. Its y is (200 - 210 × 0.45455) / 2 = 52.27.
            Assert.Contains("0.45455 0 0 0.45455 50 52.27 cm", Content(output, 1));
        }

        [Fact]
        public async Task SeveralPagesTakeACountBelowOneAsOne()
        {
            var pdf = new PdfFileDetail { FilePath = MakePdf("two", new Rectangle(100, 200), new Rectangle(110, 210)) };
            var output = Path.Combine(Folder, "sheets.pdf");

            await PdfExtractorUtility.MergePDFMultiplePagesToSingle(pdf, output, 0);

            // Zero becomes one, which gives a 1x1 grid. Each page then gets its own sheet, sized
            // like the first page.
            Assert.Equal(new[] { "100x200", "100x200" }, Sizes(output));
        }

        /// <summary>
        /// Returns the page's raw content stream as text, where a drawn page shows as its cm matrix
        /// operator.
        /// </summary>
        private static string Content(string path, int page)
        {
            using (var reader = new PdfReader(path))
            {
                return Encoding.ASCII.GetString(reader.GetPageContent(page));
            }
        }
    }
}
