/*
 * Modal-style progress window that shows either a percentage or an indeterminate bar. Subscribers
 * learn of its closing through SigCloseWaitingBar. Reset puts the bar back to 0% and clears
 * isExit, so the same window can be reused for another task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace GalbeLor.Client
{
    /// <summary>
    /// Interaction logic for WaitingBar.xaml
    /// </summary>
    public partial class WaitingBar : Window
    {
        public event EventHandler SigCloseWaitingBar = delegate { };
        public bool isExit { get; set; }
        public WaitingBar()
        {
            InitializeComponent();
            isExit = false;
        }

        /// <summary>
        /// Switches the bar back to determinate mode, because SetWaiting may have made it
        /// indeterminate.
        /// </summary>
        public void WaitPercentSlot(int percentage)
        {
            _progressbar.IsIndeterminate = false;
            _progressbar.Value = percentage;
            _progress_text.Text =  percentage.ToString() + "%" ;
        }

        /// <summary>
        /// SigCloseWaitingBar is raised once per close, from OnClosed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SigCloseWaitingBar(this, EventArgs.Empty);
            base.OnClosed(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        public void SetWindowTitle(string heading)
        {
            this.Title = heading;
        }

        /// <summary>
        /// Indeterminate mode has no percentage to show, so the text is blanked.
        /// </summary>
        public void SetWaiting()
        {
            _progressbar.IsIndeterminate = true;
            _progress_text.Text = "";
        }

        public void Reset()
        {
            _progressbar.IsIndeterminate = false;
            _progressbar.Value = 0;
            _progress_text.Text = "0%";
            isExit = false;
        }
    }
}
