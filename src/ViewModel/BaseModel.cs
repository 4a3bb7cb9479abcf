using GalaSoft.MvvmLight.Command;
using iTextSharp.text.pdf;
using PdfMergeSplit.Model;
using PdfMergeSplit.Views;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace PdfMergeSplit.ViewModel
{
    /// <summary>
    /// Base of the page view models: the file list, the loading overlay, the output folder and the
    /// commands that the pages bind to.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property behind a field name: "selectedPages" becomes
        /// "SelectedPages".
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(char.ToUpper(name[0]) + name.Substring(1)));
        }


        public ObservableCollection<PdfFileDetail> PdfFileDetails { get; } = new ObservableCollection<PdfFileDetail>();


        private Visibility loadVisibility = Visibility.Collapsed;

        /// <summary>
        /// Visible while files load; the page shows a loading overlay then.
        /// </summary>
        public Visibility LoadVisibility
        {
            get => loadVisibility;
            set
            {
                loadVisibility = value;
                OnPropertyChanged("loadVisibility");
            }
        }


        private bool isEnableStart = true;

        public bool IsEnableStart
        {
            get => isEnableStart;
            set
            {
                isEnableStart = value;
                OnPropertyChanged("isEnableStart");
            }
        }


        private string outPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        /// <summary>
        /// The folder that results are written to; the Desktop at first.
        /// </summary>
        public string OutPath
        {
            get => outPath;
            set
            {
                outPath = value;
                OnPropertyChanged("outPath");
            }
        }


        public RelayCommand LoadPdfCommand { get; private set; }

        public RelayCommand<DragEventArgs> DragEnterCommand { get; private set; }

        public RelayCommand<DragEventArgs> DropCommand { get; private set; }

        public RelayCommand<PdfFileDetail> DeleteRowPdfCommand { get; private set; }

        protected BaseModel()
        {
            LoadPdfCommand = new RelayCommand(LoadPdf);
            DragEnterCommand = new RelayCommand<DragEventArgs>(DragEnter);
            DropCommand = new RelayCommand<DragEventArgs>(Drop);
            DeleteRowPdfCommand = new RelayCommand<PdfFileDetail>(DeleteRowPdf);
        }

        public abstract void LoadPdf();

        public abstract void DragEnter(DragEventArgs e);

        public abstract void Drop(DragEventArgs e);

        public abstract void DeleteRowPdf(PdfFileDetail pdfFileDetail);


        /// <summary>
        /// Reads each file's page count off the UI thread and adds it, checked, to PdfFileDetails.
        /// A file that cannot be read is left out with a prompt, and the result is then false.
        /// </summary>
        public async Task<bool> GetFileDetailsInfo(string[] fileNames)
        {
            LoadVisibility = Visibility.Visible;

            bool allLoaded = true;

            foreach (var fileName in fileNames)
            {
                try
                {
                    int totalPages = await Task.Run(() =>
                    {
                        using (var reader = new PdfReader(fileName))
                        {
                            return reader.NumberOfPages;
                        }
                    });

                    PdfFileDetails.Add(new PdfFileDetail
                    {
                        FilePath = fileName,
                        FileName = Path.GetFileNameWithoutExtension(fileName),
                        TotalPages = totalPages,
                        IsChecked = true
                    });
                }
                catch (Exception ex)
                {
                    allLoaded = false;

                    new PromptInfoWindow(ex.Message) { Owner = Application.Current.MainWindow }.ShowDialog();
                }
            }

            LoadVisibility = Visibility.Collapsed;

            return allLoaded;
        }
    }
}
