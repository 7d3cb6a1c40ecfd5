using System;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for ProxySettings.xaml
    /// </summary>
    public partial class ProxySettings : Window
    {
        public delegate void SaveSettings(ProxySettingsStruct value);
        public event SaveSettings SigSaveSettings = delegate { };
        public ProxySettings()
        {
            InitializeComponent();
        }

        public void SetParameters(ProxySettingsStruct _value)
        {
            this.Proxy_Enable.IsChecked = _value.Enable;
            this.Proxy_Address.Text = _value.Address;
            this.Proxy_Port.Text = _value.Port.ToString();
            this.Proxy_Username.Text = _value.Username;
            this.Proxy_Password.Password = _value.Password;
        }
        /// <summary>
        /// The Proxy port no. is just integer value hence blocking non numeric values
        /// Blocked <, >, ?, etc from TextBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Proxy_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed chunk that contains a non-digit is rejected whole.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            //Showing wrning message on missing value on address and port
            if (this.Proxy_Enable.IsChecked.Value == true)
            {
                // Address and port are required only when the proxy is enabled, so a disabled
                // proxy can be saved blank.
                if (string.IsNullOrEmpty(this.Proxy_Address.Text) || string.IsNullOrEmpty(this.Proxy_Port.Text))
                {
                    MessageBox.Show("Please filled the required details", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            //Assigning and checking the values from textbox
            string password = Proxy_Password.Password;
            ProxySettingsStruct proxyStruct;
            // An empty port falls back to 80; a port that is no whole number is refused.
            int port = 80;
            if (!string.IsNullOrEmpty(this.Proxy_Port.Text) && !int.TryParse(this.Proxy_Port.Text, out port))
            {
                MessageBox.Show("Please enter a valid port number", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            {
                proxyStruct = new ProxySettingsStruct(this.Proxy_Enable.IsChecked.Value, this.Proxy_Address.Text, port,
                this.Proxy_Username.Text, password);
            }
            // Subscribers get the values before the window closes.
            SigSaveSettings(proxyStruct);
            MessageBox.Show("Setting Saved", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

    }
}
