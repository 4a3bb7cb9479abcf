/*
 * Keeps a page-list selection and a page-range text box in step for splitting a PDF, and previews
 * a page on double-click. Picking pages in the list rewrites the text as compact ranges such as
 * "1-3,5", and typing or deleting in the text reselects the matching list items. The
 * IsMouseDownSelection flag decides which side leads: it is cleared before a text edit and set
 * again after the list has been rebuilt from the text. This stops the rebuild's own selection
 * changes from overwriting the text being edited.
 */
using PdfiumViewer;
using PdfMergeSplit.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PdfMergeSplit.Model;
using PdfMergeSplit.Extension;
using PdfMergeSplit.Views;

namespace PdfMergeSplit.Pages
{
    /// <summary>
    /// SplitPdf.xaml 的交互逻辑
    /// </summary>
    public partial class SplitPdf : Page
    {
        /// <summary>
        /// True while the list selection drives the text; false from a keystroke until the list has
        /// been reselected from the text.
        /// </summary>
        private bool IsMouseDownSelection = true;
        public SplitPdf()
        {
            InitializeComponent();
        }

        private void LstPdfImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the text is rebuilding the selection, so the half-built selection
            // never replaces the user's text.
            if (this.IsMouseDownSelection)
            {
                if (LstPdfImage.SelectedItems.Count > 0)
                {
                    // SelectedItems keeps the order in which pages were picked, so sort by page
                    // number first; ToPageRanges needs ascending input.
                    List<int> orderIndex = LstPdfImage.SelectedItems.Cast<PdfPageInfo>().OrderBy(x => x.PageIndex).Select(y => y.PageIndex).ToList();
                    TxtPageIndex.Text = ToPageRanges(String.Join(",", orderIndex));
                    // Puts the caret after the last character of the new text.
                    TxtPageIndex.SelectionStart = TxtPageIndex.Text.Length;
                }
                else
                    TxtPageIndex.Text = string.Empty;
            }
        }
        /// <summary>
        /// Expects a non-empty list of ascending page numbers, separated by spaces or commas. Every
        /// entry must be numeric, because an empty entry from doubled separators makes int.Parse
        /// throw. For "1,2,3,5", the run 1..3 ends when the jump to 5 exceeds 1, so "1-3" is added.
        /// The final single 5 is added after the loop, giving "1-3,5". Repeated numbers differ by
        /// 0, so they stay inside the current run.
        /// </summary>
        public static string ToPageRanges(string input)
        {
            System.Collections.ArrayList ranges = new System.Collections.ArrayList();
            string[] numbers = input.Split(new char[]
            {
                ' ',
                ',',
                '，'
            });
            int number = 1;
            int last;
            int first = last = int.Parse(numbers[0]);
            foreach (string s in numbers)
            {
                number = int.Parse(s);
                // A gap larger than 1 closes the current run. A lone page is written as one number
                // and a longer run as "first-last".
                if (number - last > 1)
                {
                    if (first == last)
                    {
                        ranges.Add(first);
                    }
                    else
                    {
                        ranges.Add(String.Format("{0}-{1}", first, last));
                    }
                    first = last = number;
                }
                else
                {
                    last = number;
                }
            }
            // Flushes the last open run, which the loop never closes itself.
            if (first == last)
            {
                ranges.Add(first);
            }
            else if (number == first || number == last)
            {
                ranges.Add(String.Format("{0}-{1}", first, last));
            }
            return string.Join(",", ranges.ToArray());
        }

        private void Uc_TbxContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs only for a text edit, which is marked by a keystroke clearing the flag. Changes
            // made by the list's own handler leave the flag true and are skipped.
            if (VM.IsPageSplit == true && this.IsMouseDownSelection == false)
            {
                //取消listbox已选中的item
                foreach (var item in this.LstPdfImage.Items)
                {
                    ListBoxItem lbi = this.LstPdfImage.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    lbi.IsSelected = false;
                }
                //设置listbox已选中的item
                TextBox tbx = sender as TextBox;
                if (!string.IsNullOrWhiteSpace(tbx.Text))
                {
                    string[] conSplit = tbx.Text.Trim().Split(
                    new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var index in conSplit)
                    {
                        string[] pageSplit = index.Split(
                            new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        if (pageSplit.Count() == 1)
                        {
                            if (int.TryParse(pageSplit[0], out int pageIndex))
                            {
                                // A single page past the end is clamped to the last page, so "50"
                                // in a 10-page list selects page 10. Text pages are 1-based and
                                // list indexes are 0-based.
                                int selIndex = pageIndex > this.LstPdfImage.Items.Count ? this.LstPdfImage.Items.Count : pageIndex;
                                ListBoxItem lbi = this.LstPdfImage.ItemContainerGenerator.ContainerFromIndex(selIndex - 1) as ListBoxItem;
                                // ContainerFromIndex returns null for items with no generated
                                // container, and those are skipped.
                                if (lbi != null)
                                    lbi.IsSelected = true;
                            }
                        }
                        else if (pageSplit.Count() == 2)
                        {
                            if (int.TryParse(pageSplit[0], out int startIndex) && int.TryParse(pageSplit[1], out int endIndex))
                            {
                                // Pages in a range that lie beyond the list are skipped rather
                                // than clamped. A range written backwards, such as "5-3", selects
                                // nothing.
                                for (int selIndex = startIndex; selIndex <= endIndex; selIndex++)
                                {
                                    if (selIndex <= this.LstPdfImage.Items.Count)
                                    {
                                        ListBoxItem lbi = this.LstPdfImage.ItemContainerGenerator.ContainerFromIndex(selIndex - 1) as ListBoxItem;
                                        if (lbi != null)
                                            lbi.IsSelected = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Hands control back to the list once the reselection is finished.
                this.IsMouseDownSelection = true;
            }
        }

        private void TxtPointPageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts only digits and commas.
            Regex re = new Regex("[^0-9,]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void Uc_TbxContent_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing marks the next text change as user-driven, so the list follows the text.
            this.IsMouseDownSelection = false;
            Regex re = new Regex("[^0-9,-]+");
            e.Handled = re.IsMatch(e.Text);
        }

        /// <summary>
        /// Back and Delete do not raise PreviewTextInput, so the flag is cleared here and the
        /// selection is rebuilt directly. The event argument is unused, which is why null is
        /// passed.
        /// </summary>
        private void Uc_TbxContent_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                this.IsMouseDownSelection = false;
                Uc_TbxContent_TextChanged(sender, null);
            }
        }

        private void LstPdfImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (VM.CurrentDocument != null)
            {
                // The handler is attached to each list item, so the sender is the clicked
                // ListBoxItem.
                PdfPageInfo pageInfo = (sender as ListBoxItem).DataContext as PdfPageInfo;
                try
                {
                    // Render takes a zero-based page index, at 96 DPI. The preview holds a copy of
                    // the bitmap, which is disposed when the preview closes.
                    using (var img = VM.CurrentDocument.Render(pageInfo.PageIndex - 1, 96, 96, PdfRenderFlags.CorrectFromDpi))
                    {
                        if (img != null)
                            new PicturePreviewWindow(img.ToOriginalBitmapImage())
                            {
                                Owner = Application.Current.MainWindow,
                                Width = Application.Current.MainWindow.Width,
                                Height = Application.Current.MainWindow.Height
                            }.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
