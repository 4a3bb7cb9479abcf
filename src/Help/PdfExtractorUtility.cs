using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfMergeSplit.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PdfMergeSplit.Help
{
    /// <summary>
    /// The PDF work of the merge and split pages. It holds no WPF type, so it runs without WPF.
    /// </summary>
    public static class PdfExtractorUtility
    {
        /// <summary>
        /// The size of the file's first page as it shows, with its rotation.
        /// </summary>
        public static Rectangle GetPdfRectangle(string filePath)
        {
            using (var reader = new PdfReader(filePath))
            {
                return reader.GetPageSizeWithRotation(1);
            }
        }

        /// <summary>
        /// Writes every page of the files, in list order, into one new PDF. With no rectangle the
        /// pages are copied as they are; with one, each page is scaled to fit a sheet of that size,
        /// centred. Each file's Progress rises to 100 as its pages are written.
        /// </summary>
        public static Task MergePDFFilesToMultiple(List<PdfFileDetail> pdfs, string outFilePath, Rectangle rectangle)
        {
            return Task.Run(() =>
            {
                using (var stream = new FileStream(outFilePath, FileMode.Create))
                {
                    var document = new Document(rectangle == null ? PageSize.A4 : new Rectangle(rectangle.Width, rectangle.Height), 0, 0, 0, 0);
                    var writer = rectangle == null ? new PdfCopy(document, stream) : PdfWriter.GetInstance(document, stream);
                    document.Open();

                    foreach (var pdf in pdfs)
                    {
                        using (var reader = new PdfReader(pdf.FilePath))
                        {
                            for (int i = 1; i <= reader.NumberOfPages; i++)
                            {
                                if (writer is PdfCopy copy)
                                {
                                    copy.AddPage(copy.GetImportedPage(reader, i));
                                }
                                else
                                {
                                    document.NewPage();
                                    DrawPage(writer, reader, i, document.PageSize);
                                }

                                pdf.Progress = i * 100 / reader.NumberOfPages;
                            }

                            writer.FreeReader(reader);
                        }
                    }

                    document.Close();
                }
            });
        }

        /// <summary>
        /// Writes a new PDF each of whose sheets holds the given number of consecutive pages of the
        /// file, in reading order, on a grid of ceil(sqrt(pages)) columns. A sheet has the size of
        /// the first page; a count below 1 is taken as 1.
        /// </summary>
        public static Task MergePDFMultiplePagesToSingle(PdfFileDetail pdf, string outFilePath, int pages)
        {
            return Task.Run(() =>
            {
                pages = Math.Max(pages, 1);
                int columns = (int)Math.Ceiling(Math.Sqrt(pages));
                int rows = (pages + columns - 1) / columns;

                using (var reader = new PdfReader(pdf.FilePath))
                using (var stream = new FileStream(outFilePath, FileMode.Create))
                {
                    var sheet = reader.GetPageSizeWithRotation(1);
                    float cellWidth = sheet.Width / columns;
                    float cellHeight = sheet.Height / rows;

                    var document = new Document(new Rectangle(sheet.Width, sheet.Height), 0, 0, 0, 0);
                    var writer = PdfWriter.GetInstance(document, stream);
                    document.Open();

                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        int cell = (i - 1) % pages;
                        if (cell == 0)
                        {
                            document.NewPage();
                        }

                        float left = cell % columns * cellWidth;
                        float top = sheet.Height - cell / columns * cellHeight;
                        DrawPage(writer, reader, i, new Rectangle(left, top - cellHeight, left + cellWidth, top));

                        pdf.Progress = i * 100 / reader.NumberOfPages;
                    }

                    document.Close();
                }
            });
        }

        /// <summary>
        /// Draws the page as it shows, with its rotation, scaled to fit the area keeping its
        /// proportions, and centred in it.
        /// </summary>
        private static void DrawPage(PdfWriter writer, PdfReader reader, int pageNumber, Rectangle area)
        {
            var page = writer.GetImportedPage(reader, pageNumber);
            int rotation = reader.GetPageRotation(pageNumber);
            float width = page.Width;
            float height = page.Height;
            bool turned = rotation % 180 != 0;
            float shownWidth = turned ? height : width;
            float shownHeight = turned ? width : height;

            float scale = Math.Min(area.Width / shownWidth, area.Height / shownHeight);
            float x = area.Left + (area.Width - shownWidth * scale) / 2;
            float y = area.Bottom + (area.Height - shownHeight * scale) / 2;

            // PDF rotation turns the page clockwise as it shows.
            switch (rotation)
            {
                case 90:
                    writer.DirectContent.AddTemplate(page, 0, -scale, scale, 0, x, y + width * scale);
                    break;
                case 180:
                    writer.DirectContent.AddTemplate(page, -scale, 0, 0, -scale, x + width * scale, y + height * scale);
                    break;
                case 270:
                    writer.DirectContent.AddTemplate(page, 0, scale, -scale, 0, x + height * scale, y);
                    break;
                default:
                    writer.DirectContent.AddTemplate(page, scale, 0, 0, scale, x, y);
                    break;
            }
        }

        /// <summary>
        /// Writes pages startPage to endPage (1-based, both included) of the source, as they are,
        /// into a new PDF.
        /// </summary>
        public static void ExtractPages(string sourcePdfPath, string outputPdfPath, int startPage, int endPage)
        {
            using (var reader = new PdfReader(sourcePdfPath))
            {
                CopyPages(reader, outputPdfPath, startPage, endPage);
            }
        }

        /// <summary>
        /// Writes each page of the file into a PDF of its own in outPath, named "{FileName}_{page} .pdf"
        /// as the other split modes name their parts; pdf.Progress rises to 100.
        /// </summary>
        public static Task SplitPDFByPage(string filePath, string outPath, PdfFileDetail pdf)
        {
            return Task.Run(() =>
            {
                using (var reader = new PdfReader(filePath))
                {
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        CopyPages(reader, Path.Combine(outPath, string.Format("{0}_{1} .pdf", pdf.FileName, i)), i, i);

                        pdf.Progress = i * 100 / reader.NumberOfPages;
                    }
                }
            });
        }

        /// <summary>
        /// Copies pages startPage to endPage (1-based, both included) of an open file, as they are,
        /// into a new PDF.
        /// </summary>
        private static void CopyPages(PdfReader reader, string outputPdfPath, int startPage, int endPage)
        {
            using (var stream = new FileStream(outputPdfPath, FileMode.Create))
            {
                var document = new Document();
                var copy = new PdfCopy(document, stream);
                document.Open();

                for (int i = startPage; i <= endPage; i++)
                {
                    copy.AddPage(copy.GetImportedPage(reader, i));
                }

                document.Close();
            }
        }
    }
}
