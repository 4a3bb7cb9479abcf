using System.Windows.Media.Imaging;

namespace PdfMergeSplit.Model
{
    /// <summary>
    /// One page thumbnail of the split page.
    /// </summary>
    public class PdfPageInfo
    {
        /// <summary>
        /// The page number, starting at 1.
        /// </summary>
        public int PageIndex { get; set; }

        public BitmapImage PageImage { get; set; }
    }
}
