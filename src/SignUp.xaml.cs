/*
 * Shows a sign-up form, validates what the user typed and, if every check passes, raises
 * SigSignUpEvent with a JSON payload while storing a query-string form of some fields in
 * parameters. The constructor fills the country combo from .NET culture data. The visibility
 * handler empties the form. The registration handler runs its checks in a fixed order and stops at
 * the first failure with a message box. Handlers of SigSignUpEvent get the JSON as the argument
 * and can read parameters from the control, because it is set just before the event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for SignUp.xaml
    /// </summary>
    public partial class SignUp : UserControl
    {
        /// <summary>
        /// Sorted, de-duplicated English country names with a placeholder at index 0; validation
        /// treats SelectedIndex 0 as no country chosen.
        /// </summary>
        public List<string> CountriesList;
        public String parameters = String.Empty;
        public delegate void SignUpEvent(string value);
        public event SignUpEvent SigSignUpEvent = delegate { };

        public SignUp()
        {
            InitializeComponent();
            CountriesList = new List<string>();
            //Get List of Countries
            foreach (CultureInfo cul in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // Several specific cultures map to the same region (for example en-US and es-US
                // both give United States), so the Contains check below keeps one entry per
                // English name.
                RegionInfo reg = new RegionInfo(cul.Name);

                if (!CountriesList.Contains(reg.EnglishName))
                {
                    CountriesList.Add(reg.EnglishName);
                }
            }

            // Sorting happens before the placeholder is inserted, so the placeholder stays first
            // whatever its alphabetical position.
            List<String> _countryList = CountriesList.OrderBy(x => x).ToList();
            _countryList.Insert(0, "Select Country");
            CountriesList = _countryList;
            SignUp_combo_countries.ItemsSource = CountriesList;
            SignUp_combo_countries.SelectedIndex = 0;
        }
        
        /// <summary>
        /// The sign-up form can be viewd again and it will reset it content
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility change, hiding as well as showing, so leaving the form also
            // wipes what was typed, passwords included.
            SignUp_first_name.Text = string.Empty;
            SignUp_last_name.Text = string.Empty;
            SignUp_email.Text = string.Empty;
            SignUp_confirm_email.Text = string.Empty;
            SignUp_combo_countries.SelectedIndex = 0;
            SignUp_password.Password = string.Empty;
            SignUp_confirm_password.Password = string.Empty;
            SignUp_post_code.Text = string.Empty;
            SignUp_billing_address.Text = string.Empty;
            SignUp_phone.Text = string.Empty;
            SignUp_company_name.Text = string.Empty;
        }
        
        /// <summary>
        /// Validate the sign up data, to send to the Evlelor server
        /// </summary>
        private void Btn_Registration_Click(object sender, RoutedEventArgs e)
        {
            string tmp_email = SignUp_email.Text.Trim();
            // Only these fields are required; phone, company name and billing address may be left
            // empty.
            if (string.IsNullOrEmpty(SignUp_first_name.Text) || string.IsNullOrEmpty(SignUp_last_name.Text)
                    || string.IsNullOrEmpty(SignUp_post_code.Text) || string.IsNullOrEmpty(tmp_email)
                    || string.IsNullOrEmpty(SignUp_confirm_email.Text) || string.IsNullOrEmpty(SignUp_password.Password)
                    || string.IsNullOrEmpty(SignUp_confirm_password.Password) || SignUp_combo_countries.SelectedIndex == 0)
            {
                MessageBox.Show("Fill the required fields", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            //Email regular expression
            string strRegex = @"^[0-9a-zA-Z]+([0-9a-zA-Z]*[-._+])*[0-9a-zA-Z]+@[0-9a-zA-Z]+([-.][0-9a-zA-Z]+)*([0-9a-zA-Z]*[.])[a-zA-Z]{2,6}$";
            Regex re = new Regex(strRegex, RegexOptions.IgnoreCase);
            if (!re.Match(tmp_email).Success)
            {
                MessageBox.Show("Invalid email address", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            //Check the email address
            if (String.Compare(tmp_email, SignUp_confirm_email.Text.Trim()) != 0)
            {
                MessageBox.Show("Email address doesn't match", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            //Check the password
            if (SignUp_password.Password.Trim().Length < 8)
            {
                MessageBox.Show("Password should be 8 character long", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // This comparison uses the untrimmed passwords, unlike the length check above.
            if (String.Compare(SignUp_password.Password, SignUp_confirm_password.Password) != 0)
            {
                MessageBox.Show("Password doesn't match\n");
                return;
            }
            
            //Check the Agreement condition
            if (Check_Agreement.IsChecked == false)
            {
                MessageBox.Show("Accept the terms and conditions to continue", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            // The email is lowercased both for user_name in the JSON and for the email value in
            // parameters.
            string tmp_JsonString = string.Empty;
            string first_name = SignUp_first_name.Text.Trim();
            string last_name = SignUp_last_name.Text.Trim();
            string company_name = SignUp_company_name.Text.Trim();
            string tmp_post_code = SignUp_post_code.Text.Trim();
            string tmp_phone = SignUp_phone.Text.Trim();
            
            //JSON string to include all the user input values; JsonConvert.ToString quotes and escapes each one
            tmp_JsonString =  "{\"signup\":{\"first_name\":" + JsonConvert.ToString(first_name) + ",\"last_name\":" + JsonConvert.ToString(last_name) + ",\"phone_number\":" + JsonConvert.ToString(tmp_phone) + ",\"company_name\":" + JsonConvert.ToString(company_name) + ",\"billing_address\":" + JsonConvert.ToString(SignUp_billing_address.Text.Trim()) + ",\"post_code\":" + JsonConvert.ToString(tmp_post_code) + ",\"country\":" + JsonConvert.ToString(SignUp_combo_countries.SelectedItem.ToString().Trim())
            		+ ",\"user_name\":" + JsonConvert.ToString(tmp_email.ToLower()) + ",\"pass\":" + JsonConvert.ToString(SignUp_password.Password.Trim()) + ",\"mac\":\"" + "" + "\"}}";
            
            // A query-string fragment beginning with "&", built from the trimmed values; it is not
            // part of the event argument, so handlers read it from this field.
            parameters =    "&fname=" + first_name + "&lname=" + last_name + "&postcode=" + tmp_post_code + "&email=" + tmp_email.ToLower() + "&company=" + company_name + "&phone=" + tmp_phone;
            // parameters is assigned first so it is already current when handlers run.
            SigSignUpEvent?.Invoke(tmp_JsonString);            
        }

        /// <summary>
        /// Used for Terms and Condition Link
        /// </summary>
        private void Terms_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link with the shell's default handler for the URI.
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true,
                Verb = "open"
            });
            // Marking the event handled stops the Hyperlink from attempting its own navigation.
            e.Handled = true;
        }
        private void SignUp_password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The placeholder label stands in for a watermark and is shown only while the box is
            // empty; the confirm box below works the same way.
            if (SignUp_password.Password.Length > 0)
                SignUp_password_place.Visibility = Visibility.Hidden;
            else
                SignUp_password_place.Visibility = Visibility.Visible;
        }

        private void SignUp_confirm_password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (SignUp_confirm_password.Password.Length > 0)
                SignUp_confirm_password_place.Visibility = Visibility.Hidden;
            else
                SignUp_confirm_password_place.Visibility = Visibility.Visible;
        }
    }
}
