/*
 * Shows a choice between signing in, registering and entering a licence key, and swaps the chosen
 * page into VerificationPanel. The three pages are created once in the constructor and kept, so
 * whatever was typed on them survives switching back and forth. The option handlers all follow one
 * pattern: show the panel, hide the options, navigate to the page, show Back and record in
 * IsSignUpVisible whether the sign-up page is up. Btn_Back_Click undoes that. The licence key is
 * read and written on LicenceKeyObj.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace GalbeLor.Client
{
    /// <summary>
    /// Interaction logic for CreditVerification.xaml
    /// </summary>
    public partial class CreditVerification : System.Windows.Controls.UserControl
    {
        public SignIn SignInObj;
        public SignUp SignUpObj;
        public LicenceKey LicenceKeyObj;
        public bool IsValid { get; set; }
        public bool IsSignUpVisible { get; set; }

        public CreditVerification()
        {
            InitializeComponent();
            SignInObj = new SignIn();
            SignUpObj = new SignUp();
            LicenceKeyObj = new LicenceKey();
            IsValid = false;
            IsSignUpVisible = false;
            // Each assignment replaces the last, so LicenceKeyObj is left as content. The panel is
            // hidden next, and every option handler picks its page with Navigate.
            VerificationPanel.Content = SignInObj;
            VerificationPanel.Content = SignUpObj;
            VerificationPanel.Content = LicenceKeyObj;
            VerificationPanel.Visibility = Visibility.Hidden;
            Btn_Back.Visibility = Visibility.Hidden;
            // The resource bitmap and its GDI handle are released once the image source is copied.
            using (System.Drawing.Bitmap loadcamera = Properties.Resources.loadcamera)
            {
                // GetHbitmap creates a separate GDI bitmap that the using block does not release.
                // CreateBitmapSourceFromHBitmap copies it, so the handle can be deleted right
                // after.
                IntPtr hBitmap = loadcamera.GetHbitmap();
                background_image.ImageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                         IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            Btn_Back.Visibility = Visibility.Hidden;
            VerificationPanel.Visibility = Visibility.Hidden;
            VerificationOption.Visibility = Visibility.Visible;

        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {

        }

        public string GetLicenceKey()
        {
            return LicenceKeyObj.GetLicenceKey();
        }

        public void SetLicenceKey(string key)
        {
            LicenceKeyObj.SetLicenceKey(key);
        }

        /// <summary>
        /// Reuses the click handlers so that code setting the page gets the same panel, Back button
        /// and IsSignUpVisible state as a real click. The event arguments carry nothing the
        /// handlers read.
        /// </summary>
        public void SetSignUpVisible()
        {
            Btn_Register_now_Click(this, new RoutedEventArgs());
        }

        public void SetSignInVisible()
        {
            Btn_Sign_in_Click(this, new RoutedEventArgs());
        }

        private void Btn_Register_now_Click(object sender, RoutedEventArgs e)
        {
            VerificationPanel.Visibility = Visibility.Visible;
            VerificationOption.Visibility = Visibility.Hidden;
            VerificationPanel.Navigate(SignUpObj);
            Btn_Back.Visibility = Visibility.Visible;
            IsSignUpVisible = true;
        }

        private void Btn_License_key_Click(object sender, RoutedEventArgs e)
        {
            VerificationPanel.Visibility = Visibility.Visible;
            VerificationOption.Visibility = Visibility.Hidden;
            VerificationPanel.Navigate(LicenceKeyObj);
            Btn_Back.Visibility = Visibility.Visible;
            IsSignUpVisible = false;
        }

        private void Btn_Sign_in_Click(object sender, RoutedEventArgs e)
        {
            VerificationPanel.Visibility = Visibility.Visible;
            VerificationOption.Visibility = Visibility.Hidden;
            VerificationPanel.Navigate(SignInObj);
            Btn_Back.Visibility = Visibility.Visible;
            IsSignUpVisible = false;
        }
    }
}
