/*
 * Validates an email and password locally and raises SigSignInEvent with a JSON sign-in payload;
 * it sends nothing itself. Pressing Enter in the password box takes the same path, the password
 * placeholder shows only while the box is empty, and a label opens a password-reset page in the
 * browser.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for SignIn.xaml
    /// </summary>
    public partial class SignIn : UserControl
    {
        public delegate void SignInEvent(String value);
        public event SignInEvent SigSignInEvent = delegate { };

        public SignIn()
        {
            InitializeComponent();
        }

        private void Btn_signin_Click(object sender, RoutedEventArgs e)
        {
            // Both values are trimmed, so the password's outer spaces are dropped before the
            // length check and the payload.
            string username = SignIn_email.Text.Trim();
            string password = SignIn_password.Password.Trim();

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Please fill the required fields", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string emailPattern = @"^[0-9a-zA-Z]+([0-9a-zA-Z]*[-._+])*[0-9a-zA-Z]+@[0-9a-zA-Z]+([-.][0-9a-zA-Z]+)*([0-9a-zA-Z]*[.])[a-zA-Z]{2,6}$";
            Match match = Regex.Match(username, emailPattern, RegexOptions.IgnoreCase);

            if (!match.Success)
            {
                MessageBox.Show("Invalid email address", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (password.Length < 8)
            {
                MessageBox.Show("Password should be 8 character long", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // JsonConvert.ToString quotes and escapes each value, so quotes or backslashes typed
            // in cannot change the JSON structure.
            string signindata = "{\"signin\":{\"username\":" + JsonConvert.ToString(username) + ",\"pass\":" + JsonConvert.ToString(password) + "}}";

            SigSignInEvent?.Invoke(signindata);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both showing and hiding; only the email field is cleared.
            SignIn_email.Text = string.Empty;
        }

        private void SignIn_password_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Btn_signin_Click(this, new RoutedEventArgs());
            }
        }

        private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute opens the page with the system's default handler.
            Process.Start(new ProcessStartInfo { FileName = "https://portal.example/#/forgetpassword", UseShellExecute = true, Verb = "open" });
        }

        private void SignIn_password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.SignIn_password.Password.Length > 0)
            {
                this.SignIn_password_place.Visibility = Visibility.Hidden;
            }
            else
            {
                this.SignIn_password_place.Visibility = Visibility.Visible;
            }
        }
    }
}
