/*
 * Backs the split screen, which works on one PDF at a time: a file from the dialog, or the first
 * PDF dropped, is loaded through GetFileDetailsInfo and, on success, rendered page by page into
 * PdfPageInfos as thumbnails on a background task. Renderings and document disposals are chained
 * one after another on renderTask and stopped through tokenSource, so loading a new file or
 * deleting the row cancels the old rendering and disposes CurrentDocument only once that rendering
 * has ended. SplitPdf takes the first checked row and writes its parts to OutPath by fixed split
 * points, by listed pages and ranges, or one file per page, then opens that folder.
 */
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using Newtonsoft.Json;
using PdfiumViewer;
using PdfMergeSplit.Extension;
using PdfMergeSplit.Help;
using PdfMergeSplit.Model;
using PdfMergeSplit.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PdfMergeSplit.ViewModel
{
    public class SplitPdfViewModel : BaseModel
    {
        /// <summary>
        /// One entry per rendered page with its 1-based page number; entries are added only on the
        /// UI thread through the dispatcher.
        /// </summary>
        private ObservableCollection<PdfPageInfo> pdfPageInfos = new ObservableCollection<PdfPageInfo>();

        public ObservableCollection<PdfPageInfo> PdfPageInfos
        {
            get { return pdfPageInfos; }
            set { pdfPageInfos = value; }
        }

        /// <summary>
        /// Drop sets this before the file is loaded, LoadPdf only after a successful load.
        /// </summary>
        public string FilePath { get; set; }


        private string selectedPages;

        public string SelectedPages
        {
            get => selectedPages;
            set
            {
                selectedPages = value;
                OnPropertyChanged("selectedPages");
            }
        }


        /// <summary>
        /// Comma-separated last pages of each part for the point split, e.g. "3,7"; the last part
        /// always runs to the end of the document.
        /// </summary>
        private string fixPointPages;

        public string FixPointPages
        {
            get { return fixPointPages; }
            set
            {
                fixPointPages = value;
                OnPropertyChanged("fixPointPages");
            }
        }

        private bool isPointSplit;

        public bool IsPointSplit
        {
            get { return isPointSplit; }
            set
            {
                isPointSplit = value;
                OnPropertyChanged("isPointSplit");
            }
        }

        private bool isPageSplit;

        public bool IsPageSplit
        {
            get { return isPageSplit; }
            set
            {
                isPageSplit = value;
                OnPropertyChanged("isPageSplit");
            }
        }

        /// <summary>
        /// Starts signalled; each rendering waits on it before loading its document.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(true);

        public RelayCommand SplitPdfCommand { get; private set; }



        public SplitPdfViewModel()
        {
            SplitPdfCommand = new RelayCommand(SplitPdf);
        }



        public override void DragEnter(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
            else
                e.Effects = DragDropEffects.None;
        }

        public override async void Drop(DragEventArgs e)
        {

            // Keeps dropped paths by their .pdf extension in any case; when none match, the drop
            // is ignored.
            string[] fileNames = ((string[])e.Data.GetData(DataFormats.FileDrop)).Where(x => Path.GetExtension(x).ToLower() == ".pdf").ToArray();

            if (fileNames.Length == 0)
                return;

            FilePath = fileNames.First();


            // Only the first dropped PDF is used; any others are ignored. A file that fails to load
            // is not rendered.
            if (await GetFileDetailsInfo(new string[] { fileNames.First() }))
            {
                await ConvertToImages(fileNames.First());
            }
        }




        public override void DeleteRowPdf(PdfFileDetail pdfFileDetail)
        {
            // Removing the row also clears the thumbnails at once, before rendering has stopped;
            // rows added later by the dispatcher are blocked by the token check inside the Invoke.
            PdfFileDetails.Remove(pdfFileDetail);

            PdfPageInfos.Clear();

            // Stops thumbnail rendering before the document is disposed; the loop checks the token
            // only between pages, so the document is disposed once a page being rendered finishes.
            tokenSource.Cancel();

            // Storing the chained disposal back in renderTask makes the next ConvertToImages wait
            // for it too.
            renderTask = renderTask.ContinueWith(t =>
            {
                if (CurrentDocument != null)
                {
                    CurrentDocument.Dispose();
                }
            }, TaskScheduler.Default);

        }



        /// <summary>
        /// Only one file can be picked, since the split screen shows a single document.
        /// </summary>
        public override async void LoadPdf()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "(*.pdf)|*.pdf";


            if (openFileDialog.ShowDialog().Value)
            {
                PdfPageInfos.Clear();

                if (await GetFileDetailsInfo(new string[] { openFileDialog.FileName }))
                {
                    FilePath = openFileDialog.FileName;

                    await ConvertToImages(openFileDialog.FileName);
                }
            }
        }


        public PdfiumViewer.PdfDocument CurrentDocument;

        private CancellationTokenSource tokenSource;

        /// <summary>
        /// The last rendering or disposal; the next one starts only when it has ended, so no
        /// document is disposed while a page of it is being rendered.
        /// </summary>
        private Task renderTask = Task.CompletedTask;

        /// <summary>
        /// Returns the whole chained task, so a caller awaiting it resumes only after every page is
        /// rendered or the rendering is cancelled.
        /// </summary>
        public Task ConvertToImages(string fileName)
        {
            // Each call stops the previous file's rendering and clears its thumbnails, then makes
            // a new source, which DeleteRowPdf cancels.
            tokenSource?.Cancel();

            PdfPageInfos.Clear();

            tokenSource = new CancellationTokenSource();

            CancellationToken token = tokenSource.Token;

            // ContinueWith without options runs after the previous task however it ended, and a
            // fault in that task is not rethrown here, so one failed load does not block later
            // ones.
            return renderTask = renderTask.ContinueWith(t =>
            {

                resetEvent.WaitOne();

                // The previous rendering has ended, so its document is no longer in use.
                CurrentDocument?.Dispose();


                // Loaded on the thread-pool thread, so a large file does not hold up the UI while
                // it opens.
                var pdfDocument = PdfiumViewer.PdfDocument.Load(fileName);

                CurrentDocument = pdfDocument;


                // Thumbnails are rendered at 96 dpi both across and down.
                int dpi = 96;

                for (int i = 0; i < pdfDocument.PageCount; i++)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Dispatcher.Invoke is synchronous, so ToBitmapImage has finished with the
                    // bitmap before the using block disposes it.
                    using (var image = pdfDocument.Render(i, dpi, dpi, PdfRenderFlags.CorrectFromDpi))
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            // A rendering cancelled meanwhile adds no more pages.
                            if (token.IsCancellationRequested)
                            {
                                return;
                            }

                            PdfPageInfos.Add(new PdfPageInfo
                            {
                                PageIndex = (i + 1),
                                PageImage = image.ToBitmapImage()
                            });
                        });
                    }
                }
            }, TaskScheduler.Default);
        }



        /// <summary>
        /// Only the first checked row is split, even when several are checked.
        /// </summary>
        private async void SplitPdf()
        {
            if (LoadVisibility == Visibility.Visible)
                return;

            var checkedPdfs = PdfFileDetails.Where(x => x.IsChecked).ToList();

            if (checkedPdfs.Count > 0)
            {
                IsEnableStart = false;

                var pdf = checkedPdfs.First();

                pdf.Progress = 0;

                try
                {
                    if (IsPointSplit)
                    {
                        await Task.Run(() =>
                        {
                            if (!string.IsNullOrWhiteSpace(FixPointPages))
                            {
                                // Pages are 1-based; each part starts one page after the previous
                                // split point.
                                int beginIndex = 1;

                                string[] pages = FixPointPages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                int j = 1;

                                int fixPoint;

                                // A single split point is turned into two parts: "4" on a 10-page
                                // file becomes "4,10", giving pages 1-4 and 5-10, while "12" on
                                // that file becomes "10", giving one part 1-10.
                                if (pages.Count() == 1 && int.TryParse(pages[0], out fixPoint))
                                {
                                    if (fixPoint < pdf.TotalPages)
                                    {
                                        pages = string.Format("{0},{1}", fixPoint, pdf.TotalPages).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    }
                                    else
                                    {
                                        pages = pdf.TotalPages.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    }
                                }

                                foreach (var page in pages)
                                {
                                    int endIndex;

                                    if (int.TryParse(page, out endIndex))
                                    {
                                        // The part is named after the source, an underscore, its
                                        // first page, a space and the source extension.
                                        var filePath = Path.Combine(OutPath, string.Format("{0}_{1} {2}", pdf.FileName, beginIndex, Path.GetExtension(pdf.FilePath)));

                                        // The last entry, or one past the page count, ends at the
                                        // last page: "3,7" on 10 pages writes 1-3 and 4-10.
                                        PdfExtractorUtility.ExtractPages(pdf.FilePath, filePath, beginIndex, page == pages.Last() || endIndex > pdf.TotalPages ? pdf.TotalPages : endIndex);

                                        beginIndex = endIndex + 1;

                                        // Progress is the share of entries done, e.g. with two
                                        // entries 50 and then 100.
                                        pdf.Progress = (int)((j / (double)pages.Count()) * 100);

                                        j++;
                                    }
                                }
                            }
                        });
                    }
                    else if (IsPageSplit)
                    {
                        await Task.Run(() =>
                        {
                            if (!string.IsNullOrWhiteSpace(SelectedPages))
                            {
                                // Each comma-separated entry is one output file, e.g. "2,5-8"
                                // writes page 2 alone and pages 5 to 8.
                                string[] pages = SelectedPages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                int j = 1;

                                foreach (var page in pages)
                                {
                                    var values = page.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

                                    // The whole entry text, such as "5-8", goes into the file name
                                    // before a space and the source extension.
                                    var filePath = Path.Combine(OutPath, pdf.FileName + "_" + page + " " + Path.GetExtension(pdf.FilePath));

                                    if (values.Count() == 1)
                                    {
                                        int index;

                                        // A single page past the end is clamped to the last page,
                                        // so "15" on a 10-page file writes page 10.
                                        if (int.TryParse(values[0], out index))
                                        {
                                            PdfExtractorUtility.ExtractPages(pdf.FilePath, filePath,
                                           index > pdf.TotalPages ? pdf.TotalPages : index,
                                           index > pdf.TotalPages ? pdf.TotalPages : index);
                                        }
                                    }
                                    else if (values.Count() == 2)
                                    {
                                        int beginIndex;

                                        int endIndex;

                                        // A range needs its first number lower than its second, so
                                        // "5-5" and "8-5" write nothing; entries with three parts
                                        // or non-numbers are skipped as well.
                                        if (int.TryParse(values[0], out beginIndex) && int.TryParse(values[1], out endIndex) && beginIndex < endIndex)
                                        {
                                            PdfExtractorUtility.ExtractPages(pdf.FilePath, filePath,
                                            beginIndex > pdf.TotalPages ? pdf.TotalPages : beginIndex,
                                            endIndex > pdf.TotalPages ? pdf.TotalPages : endIndex);
                                        }
                                    }

                                    // Skipped entries still advance the progress, so it reaches
                                    // 100 after the last entry.
                                    pdf.Progress = (int)((j / (double)pages.Count()) * 100);

                                    j++;
                                }
                            }
                        });

                    }
                    else
                    {
                        // Neither mode flag set: every page goes to its own file in OutPath.
                        await PdfExtractorUtility.SplitPDFByPage(pdf.FilePath, OutPath, pdf);
                    }


                    // Opens the output folder once all parts are written.
                    Process.Start(OutPath);
                }
                catch (Exception ex)
                {
                    // A part that cannot be written, such as one that starts at page 0, stops the
                    // split with its message, and the output folder is not shown.
                    new PromptInfoWindow(ex.Message) { Owner = Application.Current.MainWindow }.ShowDialog();
                }

                // Runs after both success and failure, so the start button is always enabled
                // again.
                IsEnableStart = true;
            }
        }



    }
}
