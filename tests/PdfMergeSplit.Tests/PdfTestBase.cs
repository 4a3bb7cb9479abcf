using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Linq;

namespace PdfMergeSplit.Tests
{
    /// <summary>
    /// Makes small source PDFs in a temporary folder, whose pages are told apart by their sizes.
    /// </summary>
    public abstract class PdfTestBase : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected PdfTestBase()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Writes a PDF with one page of each size; a rotated Rectangle gives a rotated page.
        /// </summary>
        protected string MakePdf(string name, params Rectangle[] sizes)
        {
            var path = Path.Combine(Folder, name + ".pdf");
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var document = new Document(sizes[0]);
                var writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                foreach (var size in sizes)
                {
                    document.SetPageSize(size);
                    document.NewPage();
                    writer.PageEmpty = false;
                }
                document.Close();
            }
            return path;
        }

        /// <summary>
        /// Each page's size as it shows, as "width x height".
        /// </summary>
        protected static string[] Sizes(string path)
        {
            using (var reader = new PdfReader(path))
            {
                return Enumerable.Range(1, reader.NumberOfPages).Select(i =>
                {
                    var size = reader.GetPageSizeWithRotation(i);
                    return size.Width + "x" + size.Height;
                }).ToArray();
            }
        }
    }
}
