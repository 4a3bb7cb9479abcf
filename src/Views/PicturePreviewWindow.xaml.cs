using System.Windows;
using System.Windows.Media.Imaging;

namespace PdfMergeSplit.Views
{
    /// <summary>
    /// Shows one page image at full size, scrollable.
    /// </summary>
    public partial class PicturePreviewWindow : Window
    {
        public PicturePreviewWindow(BitmapImage image)
        {
            InitializeComponent();

            ImgPreview.Source = image;
        }
    }
}
