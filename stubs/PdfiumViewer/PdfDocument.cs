// Stand-in for the PdfiumViewer library, which NuGet does not serve: only the members that
// PdfMergeSplit calls. It hands the rendering on to Docnet.Core, which has PDFium inside.
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        CorrectFromDpi = 1
    }

    /// <summary>
    /// A PDF file opened for rendering. Each render opens the file anew, so disposing the
    /// document while a page is being rendered is safe.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private readonly string path;

        private PdfDocument(string path)
        {
            this.path = path;

            using (var docReader = DocLib.Instance.GetDocReader(path, new PageDimensions(1)))
            {
                PageCount = docReader.GetPageCount();
            }
        }

        public static PdfDocument Load(string path)
        {
            return new PdfDocument(path);
        }

        public int PageCount { get; }

        /// <summary>
        /// Renders the zero-based page on white at the given resolution (a PDF unit is 1/72 inch).
        /// </summary>
        public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            using (var docReader = DocLib.Instance.GetDocReader(path, new PageDimensions(Math.Min(dpiX, dpiY) / 72.0)))
            using (var pageReader = docReader.GetPageReader(page))
            {
                int width = pageReader.GetPageWidth();
                int height = pageReader.GetPageHeight();
                byte[] pixels = pageReader.GetImage(new NaiveTransparencyRemover(255, 255, 255));

                var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                for (int row = 0; row < height; row++)
                {
                    Marshal.Copy(pixels, row * width * 4, data.Scan0 + row * data.Stride, width * 4);
                }
                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        public void Dispose()
        {
        }
    }
}
