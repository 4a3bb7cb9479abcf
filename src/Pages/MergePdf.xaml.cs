/*
 * Code-behind for the merge page; it builds the XAML-defined page and blocks typed input
 * containing anything but digits in the per-page index box, leaving other logic to the view model.
 */
using PdfMergeSplit.ViewModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PdfMergeSplit.Pages
{
    /// <summary>
    /// MergePdf.xaml 的交互逻辑
    /// </summary>
    public partial class MergePdf : Page
    {
        public MergePdf()
        {
            InitializeComponent();
        }

        private void TxtEachPageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
    }
}
