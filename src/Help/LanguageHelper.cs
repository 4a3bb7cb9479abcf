using System.Windows;

namespace PdfMergeSplit.Help
{
    public static class LanguageHelper
    {
        /// <summary>
        /// The string resource of that key from the application's resources (Strings.xaml).
        /// </summary>
        public static string GetValue(string key)
        {
            return Application.Current.Resources[key] as string;
        }
    }
}
