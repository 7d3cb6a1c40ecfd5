using System;
using System.Windows;
using System.Windows.Media;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for MessageAlert.xaml
    /// </summary>
    public partial class MessageAlert : Window
    {
        public MessageAlert()
        {
            InitializeComponent();
        }

        /// <summary>
        /// _buttons takes MessageBoxButton's values: 4 (YesNo) shows Yes and No, anything else OK.
        /// </summary>
        public void SetParamterts(string _title, string _message, int _buttons, bool _error)
        {
            this.Title = _title;
            this.Message.Text = _message;
            if (_error)
            {
                this.Message.Foreground = Brushes.Red;
            }
            bool yesNo = _buttons == (int)MessageBoxButton.YesNo;
            this.Btn_Ok.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
            this.Btn_Yes.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            this.Btn_No.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Btn_Yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Btn_No_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Closing without an answer counts as No, so the caller always reads a value.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult == null)
            {
                this.DialogResult = false;
            }
            base.OnClosing(e);
        }
    }
}
