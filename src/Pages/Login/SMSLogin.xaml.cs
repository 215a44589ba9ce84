/*
 * Handles login with a phone number and a verification code. SMSLoginRequest is the body posted to
 * the SMS login endpoint, and its initializers fill in the machine id, OS, CPU, GPU and app
 * version each time an instance is created. The SMSLogin page checks the phone number, a
 * four-character code and the agreement box. It then posts the request behind a loading overlay,
 * stores the returned login globally and raises LoginSuccessful. Its other events only ask the
 * host to switch to account login, WX login or registration, always passing LoginType.Phone where
 * a type is needed.
 */
using RMLauncher.Langs;
using RMLauncher.Models;
using RMLauncher.Pages.Load;
using RMLauncher.Tools;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Login
{
    /// <summary>
    /// This page leaves wxId, nickname and headUrl unset. WXLogin fills them when it binds a phone
    /// to a WX account.
    /// </summary>
    public class SMSLoginRequest
    {
        // JSON

        public string phone { get; set; }
        /// <summary>
        /// These initializers call the ComputerInfo lookups each time a request object is
        /// constructed. The pages still assign machineId themselves from their own lookup.
        /// </summary>
        public string machineId { get; set; } = ComputerInfo.GetMachineId();
        public string captcha { get; set; }
        public string wxId { get; set; }
        public string nickname { get; set; }
        public string headUrl { get; set; }
        public string os { get; set; } = ComputerInfo.GetOperatingSystem();
        public string cpu { get; set; } = ComputerInfo.GetCpuModel();
        public string gpu { get; set; } = ComputerInfo.GetGpuModel();
        public string version { get; set; } = DtGlobal.Instance.Version;
        public string encryption { get; set; }
    }

    public partial class SMSLogin : Page
    {
        public event EventHandler LoginSuccessful;
        public event EventHandler<LoginType> ToggleAccountLogin;
        public event EventHandler ToggleWXLogin;
        public event EventHandler<LoginType> ToggleRegister;

        public BindPhoneNumber BindPhoneNumber = new BindPhoneNumber();

        public SMSLogin()
        {
            InitializeComponent();
            DataContext = BindPhoneNumber;

            TextError.Text = "";
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void OnToggleAccountLogin_Click(object sender, RoutedEventArgs e)
        {
            ToggleAccountLogin?.Invoke(this, LoginType.Phone);
        }

        private void OnToggleWXLogin_Click(object sender, RoutedEventArgs e)
        {
            ToggleWXLogin?.Invoke(this, EventArgs.Empty);
        }

        private void OnToggleRegister_Click(object sender, RoutedEventArgs e)
        {
            ToggleRegister?.Invoke(this, LoginType.Phone);
        }


        private async void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            TextError.Text = "";

            // Only whether CheckAccount returns null matters here. Its specific error key is
            // replaced with a fixed phone-number message.
            if (LoginType.Phone.CheckAccount(TextBoxAccount.Text) != null)
            {
                TextError.Text = Lang.Text("Lang.PleaseEnterValidPhoneNumber");
                return;
            }

            // Exactly four characters are accepted. For example, "123" or "12345" is rejected
            // before any request is sent.
            if (CaptchaControl.Captcha.Length != 4)
            {
                TextError.Text = Lang.Text("Lang.VerificationCodeError");
                return;
            }


            if (CheckBoxDeal.IsChecked == false)
            {
                TextError.Text = Lang.Text("Lang.AgreeUserAgreement");
                return;
            }

            Loading.Show(LoadingFrame, Lang.Text("Lang.Logging"));

            var phone = TextBoxAccount.Text;
            var machineId = ComputerInfo.GetMachineId();
            var captcha = CaptchaControl.Captcha;

            // The encryption value combines the phone, machine id and code with a salt, which are
            // the same values sent in the plain fields.
            var response = await ApiHelper.PostAsync<SMSLoginRequest, LoginResponse>("api/dt_editor/login_sms/", new SMSLoginRequest()
            {
                phone = phone,
                machineId = machineId,
                captcha = captcha,
                encryption = ApiHelper.APIEncrypt(phone, machineId, captcha, "YOUR_SMS_LOGIN_SALT")
            });

            Loading.Close(LoadingFrame);

            if (response.code != 0)
            {
                // The server's msg goes through Lang.Text, the same lookup used for the local
                // language keys above.
                TextError.Text = Lang.Text(response.msg);

                return;
            }

            DtGlobal.Instance.UpdateUserLogin(response);
            LoginSuccessful?.Invoke(this, EventArgs.Empty);
        }
    }
}
