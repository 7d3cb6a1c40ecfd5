/*
 * Switches a WPF control between an option screen and a panel that shows one of four pages:
 * sign-in, sign-up, online licence key or offline licence key. The constructor creates the four
 * page objects once and reuses them, so anything typed into a page is still there after navigating
 * away and back. The public Set*Visible methods call the click handlers directly, which lets code
 * drive the same transitions as the buttons. The key getters and setters only forward to the
 * licence pages. IsSignUpVisible records whether the sign-up page was the last one navigated to.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalbeLor
{
    public partial class CreditVerification : UserControl
    {
        /// <summary>
        /// These page instances live as long as the control; each navigation reuses them instead of
        /// creating new ones.
        /// </summary>
        public SignIn SignInObj;
        public SignUp SignUpObj;
        public LicenceKey LicenceKeyObj;
        public LicenceKeyOffline LicenceKeyOfflineObj;

        /// <summary>
        /// Starts false and is not assigned anywhere else in this class.
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// Becomes true only through Btn_Register_now_Click, including the demo path. The other
        /// navigations reset it to false, and Back leaves it unchanged.
        /// </summary>
        public bool IsSignUpVisible { get; set; }

        public CreditVerification()
        {
            InitializeComponent();

            SignInObj = new SignIn();
            SignUpObj = new SignUp();
            LicenceKeyObj = new LicenceKey();
            LicenceKeyOfflineObj = new LicenceKeyOffline();
            IsValid = false;
            IsSignUpVisible = false;
            // The online licence page is set as the initial content, but the panel starts
            // collapsed, so the option screen shows first.
            VerificationPanel.Content = LicenceKeyObj;
            VerificationPanel.Visibility = Visibility.Collapsed;
            Btn_Back.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Btn_Back_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Back only swaps visibility. The panel keeps its last page, and IsSignUpVisible is
            // not reset.
            Btn_Back.Visibility = Visibility.Collapsed;
            VerificationPanel.Visibility = Visibility.Collapsed;
            VerificationOption.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Btn_Close_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// GetLicenceKey
        /// </summary>
        /// <returns></returns>
        public string GetLicenceKey()
        {
            // Returns whatever the online licence page reports; this control does no checking of
            // its own.
            return LicenceKeyObj.GetLicenceKey();
        }

        /// <summary>
        /// GetOfflineLicenceKey
        /// </summary>
        /// <returns></returns>
        public string GetOfflineLicenceKey()
        {
            return LicenceKeyOfflineObj.GetOfflineLicenceKey();
        }

        /// <summary>
        /// GetOfflineProductKey
        /// </summary>
        /// <returns></returns>
        public string GetOfflineProductKey()
        {
            return LicenceKeyOfflineObj.GetOfflineProductKey();
        }

        /// <summary>
        /// SetOnlineLicenceKey
        /// </summary>
        /// <param name="key"></param>
        public void SetOnlineLicenceKey(string key)
        {
            // Forwards to the online page, so the key shows there the next time that page is
            // navigated to.
            LicenceKeyObj.SetLicenceOnlineKey(key);
        }

        /// <summary>
        /// SetOfflineProductKey
        /// </summary>
        /// <param name="key"></param>
        public void SetOfflineProductKey(string key)
        {
            LicenceKeyOfflineObj.SetLicenceOfflineProductKey(key);
        }

        /// <summary>
        /// SetOfflineLicenceKeyStatus
        /// </summary>
        /// <param name="status"></param>
        public void SetOfflineLicenceKeyStatus(int status)
        {
            // The status integer is passed through unchanged; its meaning is defined by the
            // offline page.
            LicenceKeyOfflineObj.SetLicenceOfflineLicenceKeyStatus(status);
        }

        /// <summary>
        /// SetOfflineLicenceKey
        /// </summary>
        /// <param name="key"></param>
        public void SetOfflineLicenceKey(string key)
        {
            LicenceKeyOfflineObj.SetLicenceOfflineKey(key);
        }

        /// <summary>
        /// SetSignUpVisible
        /// </summary>
        public void SetSignUpVisible()
        {
            // The handlers ignore their sender and arguments, so passing this and a fresh
            // RoutedEventArgs is enough to reuse them.
            Btn_Register_now_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// SetSignInVisible
        /// </summary>
        public void SetSignInVisible()
        {
            Btn_Sign_in_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// SetDemoVisible
        /// </summary>
        public void SetDemoVisible()
        {
            // The demo view is the option screen, reached through the Back handler.
            Btn_Back_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// SetOfflineVisible
        /// </summary>
        public void SetOfflineVisible()
        {
            Btn_Offline_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// SetOnlineVisible
        /// </summary>
        public void SetOnlineVisible()
        {
            Btn_License_key_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Btn_Register_now_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Register_now_Click(object sender, RoutedEventArgs e)
        {
            VerificationPanel.Visibility = Visibility.Visible;
            VerificationOption.Visibility = Visibility.Collapsed;

            // Shows the option screen's replacement: the panel becomes visible and the option list
            // collapses before the page is loaded.
            VerificationPanel.Navigate(SignUpObj);
            Btn_Back.Visibility = Visibility.Visible;
            // This is the only place that sets the flag to true.
            IsSignUpVisible = true;
        }

        /// <summary>
        /// Btn_License_key_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_License_key_Click(object sender, RoutedEventArgs e)
        {
            VerificationPanel.Visibility = Visibility.Visible;
            VerificationOption.Visibility = Visibility.Collapsed;
            // Navigates back to the same LicenceKeyObj instance that the constructor placed in the
            // panel.
            VerificationPanel.Navigate(LicenceKeyObj);
            Btn_Back.Visibility = Visibility.Visible;
            IsSignUpVisible = false;
        }

        /// <summary>
        /// Btn_Sign_in_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Sign_in_Click(object sender, RoutedEventArgs e)
        {
            VerificationPanel.Visibility = Visibility.Visible;
            VerificationOption.Visibility = Visibility.Collapsed;
            VerificationPanel.Navigate(SignInObj);
            Btn_Back.Visibility = Visibility.Visible;
            IsSignUpVisible = false;
        }

        /// <summary>
        /// Btn_Offline_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Offline_Click(object sender, RoutedEventArgs e)
        {
            VerificationPanel.Visibility = Visibility.Visible;
            VerificationOption.Visibility = Visibility.Collapsed;
            // Loads the offline page; its product key and status stay whatever was last set
            // through the forwarding methods.
            VerificationPanel.Navigate(LicenceKeyOfflineObj);
            Btn_Back.Visibility = Visibility.Visible;
            IsSignUpVisible = false;
        }

        /// <summary>
        /// Btn_DemoLicense_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_DemoLicense_Click(object sender, RoutedEventArgs e)
        {
            // The demo licence button shares the sign-up path, so it also sets IsSignUpVisible to
            // true.
            Btn_Register_now_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// OfflineLicenseActivation_MouseLeftButtonUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OfflineLicenseActivation_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Swaps the two activation sections; this does not touch the panel or the option
            // screen. Hidden keeps each section's layout space, unlike Collapsed.
            OfflineLicenseActivation.Visibility = Visibility.Hidden;
            OnlineLicenseActivation.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Btn_Back_offline_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Back_offline_Click(object sender, RoutedEventArgs e)
        {
            // Reverses the swap above, making the offline section visible again.
            OfflineLicenseActivation.Visibility = Visibility.Visible;
            OnlineLicenseActivation.Visibility = Visibility.Hidden;
        }
    }
}
