using System;
using System.Windows.Controls;
using RMLauncher.Pages.Login;

namespace RMLauncher.Dialog
{
    /// <summary>
    /// Holds the sign-in pages and moves between them on their events.
    /// </summary>
    public partial class LoginDialog : HandyControl.Controls.Window
    {
        /// <summary>
        /// Raised once, when any page reports success, just before the dialog closes.
        /// </summary>
        public event EventHandler? UserLoginSuccessful;

        public LoginDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts on the phone variant of the password page. ShowDialog blocks until Close.
        /// </summary>
        public void ShowAccountLogin()
        {
            ShowAccount(LoginType.Phone);
            ShowDialog();
        }

        /// <summary>
        /// Page events carry the LoginType the next page should use.
        /// </summary>
        public void ShowEnglishLogin()
        {
            var page = new EnglishLogin();
            page.LoginSuccessful    += Page_LoginSuccessful;
            page.ToggleAccountLogin += (_, type) => ShowAccount(type);
            page.ToggleRegister     += (_, type) => ShowRegister(type);
            FrameLogin.Navigate(page);
            ShowDialog();
        }

        /// <summary>
        /// Every switch builds a new page, so anything typed on the previous page is lost.
        /// </summary>
        private void ShowAccount(LoginType type)
        {
            var page = new AccountLogin();
            page.SetLoginType(type);
            page.LoginSuccessful += Page_LoginSuccessful;
            page.ToggleSMSLogin  += (_, _) => ShowSMS();
            page.ToggleWXLogin   += (_, _) => ShowWX();
            page.ToggleRegister  += (_, t) => ShowRegister(t);
            FrameLogin.Navigate(page);
        }

        private void ShowSMS()
        {
            var page = new SMSLogin();
            page.LoginSuccessful    += Page_LoginSuccessful;
            page.ToggleAccountLogin += (_, type) => ShowAccount(type);
            page.ToggleWXLogin      += (_, _) => ShowWX();
            page.ToggleRegister     += (_, type) => ShowRegister(type);
            FrameLogin.Navigate(page);
        }

        /// <summary>
        /// This page only reports success; it offers no event to move to another page.
        /// </summary>
        private void ShowWX()
        {
            var page = new WXLogin();
            page.LoginSuccessful += Page_LoginSuccessful;
            FrameLogin.Navigate(page);
        }

        private void ShowRegister(LoginType type)
        {
            var page = new RegisterAccount();
            page.SetRegisterType(type);
            page.LoginSuccessful    += Page_LoginSuccessful;
            page.ToggleAccountLogin += (_, t) => ShowAccount(t);
            FrameLogin.Navigate(page);
        }

        /// <summary>
        /// Every page ends here, so callers only need UserLoginSuccessful on the dialog.
        /// </summary>
        private void Page_LoginSuccessful(object? sender, EventArgs e)
        {
            UserLoginSuccessful?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }
}
