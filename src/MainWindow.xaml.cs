using System.Windows;

namespace PdfMergeSplit
{
    /// <summary>
    /// The one window: hosts the merge and split pages, and owns their dialogs.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
