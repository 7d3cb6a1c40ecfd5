/*
 * Progress window: WaitPercentSlot shows a clamped percentage on the bar and in the text,
 * SetWaiting switches to an indeterminate bar with blank text, and Reset returns it to 0%. Closing
 * the window raises SigCloseWaitingBar from OnClosed, and isExit is only ever set to false here.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalbeLor
{
    public partial class WaitingBar : Window
    {
        /// <summary>
        /// Starts with an empty delegate, so raising it never meets a null handler list.
        /// </summary>
        public event EventHandler SigCloseWaitingBar = delegate { };
        public bool isExit { get; set; }
        public WaitingBar()
        {
            InitializeComponent();
            this.isExit = false;
        }
        /// <summary>
        /// Values outside the range are clamped, e.g. 130 shows 100% and -5 shows 0%. Indeterminate
        /// mode is switched off so that the value is displayed.
        /// </summary>
        public void WaitPercentSlot(int percentage)
        {
            if (percentage < 0)
            {
                percentage = 0;
            }
            if (percentage > 100)
            {
                percentage = 100;
            }
            this._progressbar.IsIndeterminate = false;
            this._progressbar.Value = percentage;
            this._progress_text.Text = percentage.ToString() + "%";
        }
        protected override void OnClosed(EventArgs e)
        {
            SigCloseWaitingBar?.Invoke(this, EventArgs.Empty);
            base.OnClosed(e);
        }
        /// <summary>
        /// Closing is never cancelled. SigCloseWaitingBar is raised once, by OnClosed.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }
        public void SetWindowTitle(string heading)
        {
            this.Title = heading;
        }
        public void SetWaiting()
        {
            this._progressbar.IsIndeterminate = true;
            this._progress_text.Text = "";
        }
        public void Reset()
        {
            this._progressbar.IsIndeterminate = false;
            this._progressbar.Value = 0;
            this._progress_text.Text = "0%";
            this.isExit = false;
        }
    }
}
