/*
 * A user control with two text boxes, for the offline product key and licence key, and a status
 * line. The Verify button only raises SigVerifyOfflineLicense. A handler can read both keys
 * through the getters and report the result back through SetLicenceOfflineLicenceKeyStatus, which
 * recolours the status text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for LicenceKeyOffline.xaml
    /// </summary>
    public partial class LicenceKeyOffline : UserControl
    {
        /// <summary>
        /// The empty delegate keeps the event non-null, so raising it needs no subscriber.
        /// </summary>
        public event EventHandler SigVerifyOfflineLicense = delegate { };

        public LicenceKeyOffline()
        {
            InitializeComponent();
        }

        public string GetOfflineProductKey()
        {
            return Offline_product_key.Text;
        }

        public void SetLicenceOfflineProductKey(string key)
        {
            Offline_product_key.Text = key;
        }

        public string GetOfflineLicenceKey()
        {
            return Offline_licence_key.Text;
        }

        public void SetLicenceOfflineKey(string key)
        {
            Offline_licence_key.Text = key;
        }

        /// <summary>
        /// 1 shows the key as valid, anything else as invalid.
        /// </summary>
        public void SetLicenceOfflineLicenceKeyStatus(int status)
        {
            // Only exactly 1 counts as valid; 0, -1 or any other code shows the red invalid
            // message.
            if (status == 1)
            {
                Offline_licence_status.Text = "Licence key is valid";
                Offline_licence_status.Foreground = Brushes.Green;
            }
            else
            {
                Offline_licence_status.Text = "Invalid licence key";
                Offline_licence_status.Foreground = Brushes.Red;
            }
        }

        private void Btn_Verify_Click(object sender, RoutedEventArgs e)
        {
            SigVerifyOfflineLicense?.Invoke(this, EventArgs.Empty);
        }
    }
}
