/*
 * A user control holding one licence key text box that callers fill and read through the two
 * methods; the Save button only raises SigSaveData and leaves the saving to its handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for LicenceKey.xaml
    /// </summary>
    public partial class LicenceKey : UserControl
    {
        /// <summary>
        /// The empty delegate keeps the event non-null even with no subscriber.
        /// </summary>
        public event EventHandler SigSaveData = delegate { };

        public LicenceKey()
        {
            InitializeComponent();
        }

        public string GetLicenceKey()
        {
            return Licence_key.Text;
        }

        public void SetLicenceOnlineKey(string key)
        {
            Licence_key.Text = key;
        }

        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            SigSaveData?.Invoke(this, EventArgs.Empty);
        }
    }
}
