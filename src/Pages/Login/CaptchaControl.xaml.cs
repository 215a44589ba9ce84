using HandyControl.Controls;
using RMLauncher.Langs;
using RMLauncher.Models;
using RMLauncher.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RMLauncher.Pages.Login
{
    /// <summary>
    /// Body of send_captcha. Its encryption signs the account and machineId.
    /// </summary>
    public class CaptchaRequest
    {
        public string? phone { get; set; }
        public LoginType type { get; set; }
        public string? machineId { get; set; }
        public string? encryption { get; set; }
    }

    /// <summary>
    /// Code box and send button. The account it sends to is the page's BindPhoneNumber, its DataContext.
    /// </summary>
    public partial class CaptchaControl : UserControl
    {
        /// <summary>
        /// Phone until SetCaptchaType is called, as RegisterAccount does.
        /// </summary>
        private LoginType Type = LoginType.Phone;

        public string Captcha => TextBoxCaptcha.Text;

        public CaptchaControl()
        {
            InitializeComponent();
        }

        public void SetCaptchaType(LoginType type)
        {
            Type = type;
        }

        private async void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            // The account comes from the DataContext, not from a box of its own. Without a
            // BindPhoneNumber it checks "" and warns.
            var account = (DataContext as BindPhoneNumber)?.PhoneNumber ?? "";
            var accountError = Type.CheckAccount(account);
            if (accountError != null)
            {
                Growl.Warning(Lang.Text(accountError));
                return;
            }

            // Disabled before the await so a second click cannot send a second code.
            ButtonSend.IsEnabled = false;
            var machineId = ComputerInfo.GetMachineId();
            var response = await ApiHelper.PostAsync<CaptchaRequest, Response>("api/dt_editor/send_captcha/", new CaptchaRequest()
            {
                phone = account,
                type = Type,
                machineId = machineId,
                encryption = ApiHelper.APIEncrypt(account, machineId, "YOUR_CAPTCHA_SALT")
            });

            if (response.code != 0)
            {
                Growl.Error(Lang.Text(response.msg));
                // Re-enabled only on failure. On success the countdown owns the button.
                ButtonSend.IsEnabled = true;
                return;
            }

            // The next code can be asked for after 60 seconds.
            var seconds = 60;
            ButtonSend.Content = $"{seconds}s";
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (s, args) =>
            {
                // Decrements before testing. It shows 60s, tick 1 shows 59s, tick 59 shows 1s, and
                // tick 60 reaches 0 and restores the button.
                if (--seconds > 0)
                {
                    ButtonSend.Content = $"{seconds}s";
                    return;
                }

                timer.Stop();
                // A resource reference, so the label follows a later language change.
                ButtonSend.SetResourceReference(ContentProperty, "Lang.GetVerificationCode");
                ButtonSend.IsEnabled = true;
            };
            timer.Start();
        }
    }
}
