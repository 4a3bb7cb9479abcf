using System.Windows;

namespace PdfMergeSplit.Views
{
    /// <summary>
    /// Shows a message with an OK button that closes it.
    /// </summary>
    public partial class PromptInfoWindow : Window
    {
        public PromptInfoWindow(string message)
        {
            InitializeComponent();

            TxtMessage.Text = message;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
