using System.Windows;

namespace PdfMergeSplit
{
    public partial class App : Application
    {
    }
}
