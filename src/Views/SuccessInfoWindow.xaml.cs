using System;
using System.Windows;
using System.Windows.Threading;

namespace PdfMergeSplit.Views
{
    /// <summary>
    /// Says that the work is done.
    /// </summary>
    public partial class SuccessInfoWindow : Window
    {
        public SuccessInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes the window close by itself after two seconds.
        /// </summary>
        public void StartCloseTimer()
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Close();
            };
            timer.Start();
        }
    }
}
