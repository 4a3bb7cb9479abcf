using System.ComponentModel;

namespace PdfMergeSplit.Model
{
    /// <summary>
    /// One PDF in a page's file list. Holds no WPF type, so the PDF work can run without WPF.
    /// </summary>
    public class PdfFileDetail : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string FilePath { get; set; }

        /// <summary>
        /// The file name without its extension; split parts are named after it.
        /// </summary>
        public string FileName { get; set; }

        public int TotalPages { get; set; }


        private bool isChecked;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged("isChecked");
            }
        }


        private int progress;

        /// <summary>
        /// How much of the file's work is done, from 0 to 100.
        /// </summary>
        public int Progress
        {
            get => progress;
            set
            {
                progress = value;
                OnPropertyChanged("progress");
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property behind a field name: "progress" becomes
        /// "Progress".
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(char.ToUpper(name[0]) + name.Substring(1)));
        }
    }
}
