using RMLauncher.Langs;
using RMLauncher.Models;
using RMLauncher.Pages.Load;
using RMLauncher.Tools;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Login
{
    /// <summary>
    /// Sign-in with a phone number or e-mail and a password.
    /// </summary>
    public partial class AccountLogin : Page
    {
        /// <summary>
        /// LoginDialog listens to these events and swaps pages on them.
        /// </summary>
        public event EventHandler LoginSuccessful;
        public event EventHandler ToggleSMSLogin;
        public event EventHandler ToggleWXLogin;
        public event EventHandler<LoginType> ToggleRegister;
        /// <summary>
        /// Defaults to Phone, the enum's zero value, until SetLoginType is called.
        /// </summary>
        LoginType Type;

        public BindPhoneNumber BindPhoneNumber = new BindPhoneNumber();

        public AccountLogin()
        {
            InitializeComponent();
            // Bindings on this page resolve against BindPhoneNumber.
            DataContext = BindPhoneNumber;

            TextError.Text = "";
        }

        public void SetLoginType(LoginType type)
        {
            Type = type;
            // The phone-only panel is hidden for e-mail sign-in.
            PanelPhoneLogin.Visibility = Type == LoginType.Phone ? Visibility.Visible : Visibility.Collapsed;
            Type.SetAccountHints(TextBoxAccount);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void OnToggleSMSLogin_Click(object sender, RoutedEventArgs e)
        {
            ToggleSMSLogin?.Invoke(this, EventArgs.Empty);
        }

        private void OnToggleWXLogin_Click(object sender, RoutedEventArgs e)
        {
            ToggleWXLogin?.Invoke(this, EventArgs.Empty);
        }

        private void OnToggleRegister_Click(object sender, RoutedEventArgs e)
        {
            // The register page opens with the same account type as this page.
            ToggleRegister?.Invoke(this, Type);
        }

        private async void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            TextError.Text = "";

            var accountError = Type.CheckAccount(TextBoxAccount.Text);
            if (accountError != null)
            {
                TextError.Text = Lang.Text(accountError);
                return;
            }

            // Same six-character minimum as registration.
            if (TextBoxPassword.Password.Length < 6)
            {
                TextError.Text = Lang.Text("Lang.InvalidPasswordSix");
                return;
            }

            // Compared with false, so an indeterminate (null) box passes.
            if (CheckBoxDeal.IsChecked == false)
            {
                TextError.Text = Lang.Text("Lang.AgreeUserAgreement");
                return;
            }

            Loading.Show(LoadingFrame, Lang.Text("Lang.Logging"));

            var phone = TextBoxAccount.Text;
            // Only HashMd5's result is sent and signed; the typed password never goes in the
            // request.
            var password = ApiHelper.HashMd5(TextBoxPassword.Password);

            // The phone field also carries an e-mail address when Type is Email.
            var response = await ApiHelper.PostAsync<AccountLoginRequest, LoginResponse>("api/dt_editor/login/", new AccountLoginRequest()
            {
                phone = phone,
                password = password,
                encryption = ApiHelper.APIEncrypt(phone, password, "YOUR_ACCOUNT_LOGIN_SALT")
            });

            // Closed before the code check, so both the error and success paths clear the overlay.
            Loading.Close(LoadingFrame);

            if (response.code != 0)
            {
                // The server's msg is used as a Lang key.
                TextError.Text = Lang.Text(response.msg);
                return;
            }

            // The session is stored before the event, because the dialog closes as soon as it
            // fires.
            DtGlobal.Instance.UpdateUserLogin(response);
            LoginSuccessful?.Invoke(this, EventArgs.Empty);
        }
    }
}
