/*
 * Lets the user register an account. It checks the account, the password pair and the agreement
 * box, then posts a register request with a hashed password and the machine id while a loading
 * overlay covers LoadingFrame. SetRegisterType has to be called first, because it sets the
 * LoginType that chooses the captcha kind, the account hints and the account check. On success the
 * response updates the global login state and LoginSuccessful fires. On failure the server message
 * is shown in TextError.
 */
using RMLauncher.Langs;
using RMLauncher.Models;
using RMLauncher.Pages.Load;
using RMLauncher.Tools;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Login
{
    public partial class RegisterAccount : Page
    {

        public event EventHandler LoginSuccessful;
        public event EventHandler<LoginType> ToggleAccountLogin;
        /// <summary>
        /// Set by SetRegisterType. It is read by the account check and passed along by the toggle
        /// event.
        /// </summary>
        LoginType Type;

        public BindPhoneNumber BindPhoneNumber = new BindPhoneNumber();

        public RegisterAccount()
        {
            InitializeComponent();
            DataContext = BindPhoneNumber;

            TextError.Text = "";

        }


        public void SetRegisterType(LoginType type)
        {
            Type = type;
            CaptchaControl.SetCaptchaType(Type);
            Type.SetAccountHints(TextBoxAccount);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void ButtonToggleAccountLogin_Click(object sender, RoutedEventArgs e)
        {
            ToggleAccountLogin?.Invoke(this, Type);
        }

        private async void ButtonRegister_Click(object sender, RoutedEventArgs e)
        {
            TextError.Text = "";

            // CheckAccount returns a language key describing the error, or null when the account
            // is acceptable. The key is translated for display.
            var accountError = Type.CheckAccount(TextBoxAccount.Text);
            if (accountError != null)
            {
                TextError.Text = Lang.Text(accountError);
                return;
            }

            // The checks run in order and stop at the first failure, so only one error shows at a
            // time. For example, a five-character password reports the length error even if the
            // confirmation also differs.
            if (TextBoxPassword.Password.Length < 6)
            {
                TextError.Text = Lang.Text("Lang.InvalidPasswordSix");
                return;
            }

            if (TextBoxPassword.Password != TextBoxPasswordConfirm.Password)
            {
                TextError.Text = Lang.Text("Lang.TwoPasswordsNotMatch");
                return;
            }

            // IsChecked is a nullable bool, so only an explicit false blocks here. An
            // indeterminate (null) state passes.
            if (CheckBoxDeal.IsChecked == false)
            {
                TextError.Text = Lang.Text("Lang.AgreeUserAgreement");
                return;
            }

            Loading.Show(LoadingFrame, Lang.Text("Lang.Registering"));

            var phone = TextBoxAccount.Text;
            // The password is sent as an MD5 hash. The same hash, together with the phone and a
            // salt, also feeds the encryption field.
            var password = ApiHelper.HashMd5(TextBoxPassword.Password);

            var machineId = ComputerInfo.GetMachineId();
            var captcha = CaptchaControl.Captcha;

            var response = await ApiHelper.PostAsync<RegisterAccountRequest, LoginResponse>("api/dt_editor/register/", new RegisterAccountRequest()
            {
                phone = phone,
                password = password,
                machineId = machineId,
                captcha = captcha,
                encryption = ApiHelper.APIEncrypt(phone, password, "YOUR_REGISTER_SALT")
            });

            // The overlay closes before the response is checked, so it disappears on both success
            // and error.
            Loading.Close(LoadingFrame);

            if (response.code != 0)
            {
                TextError.Text = Lang.Text(response.msg);
                return;
            }

            DtGlobal.Instance.UpdateUserLogin(response);
            LoginSuccessful?.Invoke(this, EventArgs.Empty);
        }
    }
}
