/*
 * Backs the merge screen: PDFs picked in a dialog or dropped on the window go through the
 * inherited GetFileDetailsInfo into PdfFileDetails, whose rows the move and delete commands
 * reorder or trim. MergePdf works only on the checked rows, in their current list order, and the
 * mode flags pick one of two paths: combining them all into one new timestamped file, or writing
 * one output per file with the entered number of pages per sheet. A merge is refused while
 * LoadVisibility is Visible, and IsEnableStart is cleared while it runs and set again when it ends
 * or fails.
 */
using GalaSoft.MvvmLight.Command;
using iTextSharp.text;
using Microsoft.Win32;
using Newtonsoft.Json;
using PdfMergeSplit.Extension;
using PdfMergeSplit.Help;
using PdfMergeSplit.Model;
using PdfMergeSplit.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PdfMergeSplit.ViewModel
{
    /// <summary>
    /// MergePdf reads IsMultipleIntoOne before IsMultiplePagesIntoPage and IsA4PageSize before
    /// IsFirstPageSize, so when both of a pair are set the first one wins, and with neither mode
    /// set the merge command does nothing.
    /// </summary>
    public class MergePdfViewModel : BaseModel
    {
        private string selectedPages;

        /// <summary>
        /// Pages per sheet for the many-pages mode, kept as text; a blank value becomes "1" at
        /// merge time and text that is not a whole number stops the merge with a prompt.
        /// </summary>
        public string SelectedPages
        {
            get => selectedPages;
            set
            {
                selectedPages = value;
                OnPropertyChanged("selectedPages");
            }
        }


        private bool isFirstPageSize;

        public bool IsFirstPageSize
        {
            get => isFirstPageSize;
            set
            {
                isFirstPageSize = value;
                OnPropertyChanged("isFirstPageSize");
            }
        }


        private bool isA4PageSize;

        public bool IsA4PageSize
        {
            get => isA4PageSize;
            set
            {
                isA4PageSize = value;
                OnPropertyChanged("isA4PageSize");
            }
        }


        private bool isMultipleIntoOne;

        public bool IsMultipleIntoOne
        {
            get => isMultipleIntoOne;
            set
            {
                isMultipleIntoOne = value;
                OnPropertyChanged("isMultipleIntoOne");
            }
        }

        private bool isMultiplePagesIntoPage;

        public bool IsMultiplePagesIntoPage
        {
            get => isMultiplePagesIntoPage;
            set
            {
                isMultiplePagesIntoPage = value;
                OnPropertyChanged("isMultiplePagesIntoPage");
            }
        }



        public RelayCommand MergePdfCommand { get; private set; }

        public RelayCommand<DataGridRow> MoveUpCommand { get; private set; }

        public RelayCommand<DataGridRow> MoveDownCommand { get; private set; }

        /// <summary>
        /// The move commands take the grid row itself so its index can be read from the grid.
        /// </summary>
        public MergePdfViewModel()
        {
            MergePdfCommand = new RelayCommand(MergePdf);

            MoveUpCommand = new RelayCommand<DataGridRow>(MoveUp);
            MoveDownCommand = new RelayCommand<DataGridRow>(MoveDown);
        }




        /// <summary>
        /// Several files may be picked at once; a cancelled dialog returns false and nothing is
        /// loaded.
        /// </summary>
        public override async void LoadPdf()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "(*.pdf)|*.pdf";

            if (openFileDialog.ShowDialog().Value)
            {
                await GetFileDetailsInfo(openFileDialog.FileNames);
            }
        }





        public override void DragEnter(DragEventArgs e)
        {
            // Only file drops get the Link effect; any other data is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
            else
                e.Effects = DragDropEffects.None;
        }

        public override async void Drop(DragEventArgs e)
        {

            string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);

            // Keeps only existing paths ending in .pdf in any case, so "A.PDF" is kept while a
            // dropped folder or another file type is skipped.
            string[] pdfFileNames = fileNames.Where(x => File.Exists(x) && Path.GetExtension(x).ToLower() == ".pdf").ToArray();


            await GetFileDetailsInfo(pdfFileNames);
        }




        public override void DeleteRowPdf(PdfFileDetail pdfFileDetail)
        {
            PdfFileDetails.Remove(pdfFileDetail);
        }



        /// <summary>
        /// Relies on the grid row index matching the position in PdfFileDetails; the row is removed
        /// and reinserted one place higher, e.g. index 2 goes to 1, and the top row stays put.
        /// </summary>
        private void MoveUp(DataGridRow dataGridRow)
        {
            if (dataGridRow != null)
            {
                var rowIndex = dataGridRow.GetIndex();

                if (rowIndex == 0)
                    return;

                var fileDetail = PdfFileDetails[rowIndex];


                PdfFileDetails.RemoveAt(rowIndex);

                PdfFileDetails.Insert(rowIndex - 1, fileDetail);
            }
        }


        /// <summary>
        /// Mirror of MoveUp: index 1 of three rows goes to 2, and the last row stays put.
        /// </summary>
        private void MoveDown(DataGridRow dataGridRow)
        {
            if (dataGridRow != null)
            {
                var rowIndex = dataGridRow.GetIndex();

                if (rowIndex == PdfFileDetails.Count - 1)
                    return;

                var fileDetail = PdfFileDetails[rowIndex];


                PdfFileDetails.RemoveAt(rowIndex);

                PdfFileDetails.Insert(rowIndex + 1, fileDetail);
            }
        }



        /// <summary>
        /// The close timer is started before ShowDialog because ShowDialog does not return until
        /// the window is closed.
        /// </summary>
        private void OpenSuccessInfoWindow()
        {
            var successInfoWindow = new SuccessInfoWindow();

            successInfoWindow.StartCloseTimer();

            successInfoWindow.Owner = Application.Current.MainWindow;

            successInfoWindow.ShowDialog();
        }




        private async void MergePdf()
        {
            if (LoadVisibility == Visibility.Visible)
                return;

            // Taken in list order, so the rows' order after MoveUp and MoveDown is the order the
            // files are merged in.
            var checkedPdfs = PdfFileDetails.Where(x => x.IsChecked).ToList();


            try
            {
                if (IsMultipleIntoOne)
                {
                    if (checkedPdfs.Count < 2)
                    {
                        var promptInfoWindow = new PromptInfoWindow(LanguageHelper.GetValue("LeastTwoFiles"));

                        promptInfoWindow.Owner = Application.Current.MainWindow;

                        promptInfoWindow.ShowDialog();

                        return;
                    }

                    IsEnableStart = false;

                    checkedPdfs.ForEach(x => x.Progress = 0);

                    // Stays null when neither page-size flag is set, and is passed on as null.
                    iTextSharp.text.Rectangle rectangle = null;

                    if (IsA4PageSize)
                    {
                        rectangle = PageSize.A4;
                    }
                    else if (IsFirstPageSize)
                    {
                        // Uses the page rectangle of the first checked file, which the move
                        // commands can change.
                        rectangle = PdfExtractorUtility.GetPdfRectangle(checkedPdfs.First().FilePath);
                    }

                    // The name is the localized "Merged" text, an underscore and the current time
                    // to the second, with a space between date and time.
                    var filePath = Path.Combine(OutPath, LanguageHelper.GetValue("Merged") + "_" + DateTime.Now.ToString("yyyyMMdd HHmmss") + ".pdf");


                    await PdfExtractorUtility.MergePDFFilesToMultiple(checkedPdfs, filePath, rectangle);


                    OpenSuccessInfoWindow();

                    IsEnableStart = true;


                    // Opens Explorer with the new merged file selected.
                    Process.Start("Explorer.exe", @"/select," + filePath);
                }
                else if (IsMultiplePagesIntoPage)
                {
                    if (string.IsNullOrWhiteSpace(SelectedPages))
                    {
                        SelectedPages = "1";
                    }

                    // A count that is not a whole number, such as pasted text, would write
                    // nothing, so it is told instead of a success.
                    if (!int.TryParse(SelectedPages, out _))
                    {
                        new PromptInfoWindow(LanguageHelper.GetValue("WholeNumber")) { Owner = Application.Current.MainWindow }.ShowDialog();

                        return;
                    }

                    IsEnableStart = false;


                    checkedPdfs.ForEach(x => x.Progress = 0);

                    foreach (var pdfFileDetail in checkedPdfs)
                    {
                        // Each output keeps its source file name behind the localized "Merged"
                        // prefix, written into OutPath.
                        var filePath = Path.Combine(OutPath, LanguageHelper.GetValue("Merged") + "_" + Path.GetFileName(pdfFileDetail.FilePath));

                        int pages;

                        // The count parses here, as checked above.
                        if (int.TryParse(SelectedPages, out pages))
                        {
                            await PdfExtractorUtility.MergePDFMultiplePagesToSingle(pdfFileDetail, filePath, pages);
                        }
                    }

                    OpenSuccessInfoWindow();

                    IsEnableStart = true;

                    // Opens the output folder itself, since this mode writes several files.
                    Process.Start(OutPath);
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be read or written, such as an output still open in a
                // viewer, stops the merge with its message.
                new PromptInfoWindow(ex.Message) { Owner = Application.Current.MainWindow }.ShowDialog();

                // Re-enables the start button after a failure, which the success path does after
                // its dialog.
                IsEnableStart = true;
            }
        }




    }
}
